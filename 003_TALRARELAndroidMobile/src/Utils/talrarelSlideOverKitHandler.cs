using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TALRAREL.Mobile.Droid.Utils
{
    /// <summary>
    /// Puts the slide menu of a page (<see cref="talrarelBaseContentPage.SlideMenu"/>) over the page renderer
    /// and gives the page its ShowMenuAction / HideMenuAction. The menu is laid out in the page renderer's own
    /// coordinates, so a page inside a master-detail page needs no offset.
    /// </summary>
    public class talrarelSlideOverKitHandler
    {
        #region Private member
        talrarelBaseContentPageRenderer pageRenderer;
        talrarelBaseContentPage page;
        talrarelSlideMenuView menu;
        IVisualElementRenderer menuRenderer;
        IDragGesture dragGesture;
        bool isShown;
        #endregion

        #region Public methods
        /// <summary>
        /// Creates the renderer of the page's slide menu and adds it, hidden, to the page renderer.
        /// </summary>
        /// <param name="renderer">Page renderer.</param>
        /// <param name="page">Page.</param>
        /// <param name="isMasterDetailPage">Whether the page sits in a master-detail page.</param>
        public void Init(talrarelBaseContentPageRenderer renderer, talrarelBaseContentPage page, bool isMasterDetailPage)
        {
            pageRenderer = renderer;
            this.page = page;
            menu = page.SlideMenu;
            if (menu == null)
                return;

            // The menu gets its own native renderer in the page's context, and SetRenderer lets
            // Forms find that renderer from the menu element.
            menuRenderer = Platform.CreateRendererWithContext(menu, renderer.Context);
            Platform.SetRenderer(menu, menuRenderer);
            // Only the slide menu renderer has a drag gesture; without one the page gets no show
            // or hide actions and the menu is never added.
            dragGesture = (menuRenderer as talrarelSlideMenuViewRenderer)?.DragGesture;
            if (dragGesture == null)
                return;

            // Drag updates only move the view; its size stays as LayoutMenu last set it.
            dragGesture.RequestLayout = (l, t, r, b, density) =>
            {
                menuRenderer.View.SetX((float)l);
                menuRenderer.View.SetY((float)t);
            };
            page.ShowMenuAction = () => MoveMenu(true);
            page.HideMenuAction = () => MoveMenu(false);
            // Relayout on every page layout or resize, so the menu keeps to its current show or
            // hide position.
            renderer.OnLayoutEvent = (changed, l, t, r, b) => LayoutMenu();
            renderer.OnSizeChangedEvent = (w, h, oldw, oldh) => LayoutMenu();

            LayoutMenu();
            renderer.AddView(menuRenderer.View);
        }
        #endregion

        #region Private methods
        void LayoutMenu()
        {
            if (dragGesture == null || menuRenderer == null)
                return;
            dragGesture.UpdateLayoutSize(menu);
            var rect = isShown ? dragGesture.GetShowPosition() : dragGesture.GetHidePosition();
            double density = pageRenderer.Resources.DisplayMetrics.Density;
            // Forms layout uses device-independent units, the native view pixels: a rect 600 px
            // wide at density 2 gives 300 units.
            menu.Layout(new Rectangle(0, 0, (rect.right - rect.left) / density, (rect.bottom - rect.top) / density));
            menuRenderer.UpdateLayout();
            menuRenderer.View.Layout(0, 0, (int)(rect.right - rect.left), (int)(rect.bottom - rect.top));
            menuRenderer.View.SetX((float)rect.left);
            menuRenderer.View.SetY((float)rect.top);
        }

        void MoveMenu(bool show)
        {
            if (menuRenderer == null)
                return;
            isShown = show;
            if (show)
            {
                dragGesture.LayoutShowStatus();
                return;
            }
            dragGesture.LayoutHideStatus();
            // Hiding tears the menu down and clears the page actions, so this handler is spent;
            // showing again needs a new handler and Init.
            menuRenderer.View.RemoveFromParent();
            menuRenderer.Dispose();
            menuRenderer = null;
            page.ShowMenuAction = null;
            page.HideMenuAction = null;
        }
        #endregion
    }
}
