using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.BaseApp;
namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Custom TalraRel Navigation Page Class
    /// </summary>
    public class talrarelNavigationPage : NavigationPage
    {

        /// <summary>
        /// Parent Master Detail
        /// </summary>
        internal static talrarelMasterDetail ParentMasterDetail { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public talrarelNavigationPage()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="page"></param>
        public talrarelNavigationPage(talrarelBaseContentPage page) : base(page)
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="page"></param>
        /// <param name="hasNavigationBar"></param>
        public talrarelNavigationPage(talrarelBaseContentPage page, bool hasNavigationBar) : base(page)
        {
            // This passes a null parent, which also resets the shared static ParentMasterDetail to
            // null.
            Initialize(null, page, hasNavigationBar);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="page"></param>
        /// <param name="hasNavigationBar"></param>
        /// <param name="showMenuIcon"></param>
        public talrarelNavigationPage(talrarelMasterDetail parent, talrarelBaseContentPage page, bool hasNavigationBar = true, bool showMenuIcon = false) : base(page)
        {
            Initialize(parent, page, hasNavigationBar, showMenuIcon);
        }



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="page"></param>
        /// <param name="hasNavigationBar"></param>
        public talrarelNavigationPage(talrarelMasterDetail parent, TabbedPage page, bool hasNavigationBar) : base(page)
        {
            // For a TabbedPage no page-level flags are set; only the parent and the navigation bar
            // flag are.
            Initialize(parent, hasNavigationBar);
        }

        /// <param name="parent"></param>
        /// <param name="hasNavigationBar"></param>
        void Initialize(talrarelMasterDetail parent, bool hasNavigationBar)
        {
            // ParentMasterDetail is static, so every new navigation page overwrites it for all
            // instances.
            ParentMasterDetail = parent;
            if (string.IsNullOrWhiteSpace(this.Title))
            {
                // Falls back to this navigation page's own class name, for example
                // "talrarelNavigationPage", not the wrapped page's name.
                Title = this.GetType().Name;
            }
            NavigationPage.SetHasNavigationBar(this, hasNavigationBar);

        }
        /// <param name="parent"></param>
        /// <param name="page"></param>
        /// <param name="hasNavigationBar"></param>
        /// <param name="showMenuIcon"></param>
        void Initialize(talrarelMasterDetail parent, talrarelBaseContentPage page, bool hasNavigationBar, bool showMenuIcon = false)
        {
            // Detail pages get the menu icon. Other pages get the fixed title bar icon instead.
            page.IsDetailPage = showMenuIcon;
            page.ParentMasterDetail = parent;
            ParentMasterDetail = parent;
            if (!showMenuIcon)
                page.TitleBarNavIcon = IconSet.talrarel_Caldanex;
            if (string.IsNullOrWhiteSpace(this.Title))
            {
                Title = this.GetType().Name;
            }
            NavigationPage.SetHasNavigationBar(this, hasNavigationBar);
        }


        /// <param name="page"></param>
        /// <param name="hasNavigationBar"></param>
        public static void SetHasNavigationBar(talrarelBaseContentPage page, bool hasNavigationBar)
        {
            // Sets the page's own title bar flag and the Xamarin.Forms navigation bar flag
            // together, so the two stay in step.
            page.IsVisibleTitleBar = hasNavigationBar;
            NavigationPage.SetHasNavigationBar(page, hasNavigationBar);
        }

        /// <summary>
        /// Navigation Bar Elevation
        /// </summary>
        public static float Elevation { get; set; } = talrarelConfigurations.DefaultElevation;



    }
}
