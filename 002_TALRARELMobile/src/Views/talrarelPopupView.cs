/*
 * Builds a full-size overlay tinted from the bar background colour that centers caller-supplied
 * content in a rounded frame, and lets a view name the popup it anchors. Unless the popup is
 * modal, tapping the overlay calls the parent page's HideMenu. When the attached Target property
 * changes on an element, the code walks up the element's parents to the nearest
 * IPopupContainerPage. If that page's PopupViews holds a popup under the target's string, the
 * element becomes that popup's TargetControl.
 */
using Xamarin.Forms;

using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Controls;


namespace TALRAREL.Mobile.Views
{
    class talrarelPopupView : View
    {
        private talrarelStackLayout               layoutMain;
        private talrarelFrame                     layoutBox;
        private talrarelBaseContentPage pageParent;

        /// <summary>
        /// Content returns the outer overlay, not the popupContent passed in, so the page places
        /// the tinted layer and the frame together; the size properties below also act on the
        /// overlay.
        /// </summary>
        public View Content { get { return layoutMain; } }
        public double WidthRequest
        {
            get { return layoutMain.WidthRequest; }
            set { layoutMain.WidthRequest = value; }
        }
        public double HeightRequest
        {
            get { return layoutMain.HeightRequest; }
            set { layoutMain.HeightRequest = value; }
        }

        internal talrarelPopupView(talrarelBaseContentPage page, View popupContent, bool isModal = false)
        {
            pageParent = page;
            layoutMain = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Theme.GetColor(
                    "10%" + Theme.talrarelStyle.Variables.Colors.BarBackground)
            };


            // Modal popups get no tap handler, so a tap on the overlay outside the frame does
            // nothing here.
            if( isModal == false)
            {
                var menuBack_tap = new TapGestureRecognizer();
                menuBack_tap.Tapped += (s, e) =>
                {
                    pageParent.HideMenu();
                };
                layoutMain.GestureRecognizers.Add(menuBack_tap);
            }

            layoutBox = new talrarelFrame
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Theme.GetColor(
                    Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor),
                CornerRadius = 5
            };

            // Content stretches to fill the frame, while the frame stays centered within the
            // overlay.
            popupContent.HorizontalOptions = LayoutOptions.FillAndExpand;
            popupContent.VerticalOptions = LayoutOptions.FillAndExpand;

            layoutMain.Children.Add(layoutBox);
            layoutBox.Content = popupContent;

        }
    }

    public class talrarelPopupViewAttached
    {
        /// <summary>
        /// The property's value type is string and its default is null; OnTargetChanged runs each
        /// time the value changes.
        /// </summary>
        public static readonly BindableProperty TargetProperty =
                    BindableProperty.CreateAttached("Target",
                    typeof(string),
                    typeof(VisualElement),
                    propertyChanged: OnTargetChanged,
                    defaultValue: null);
        const int menuOffSet = 5;

        public static void SetTarget(BindableObject bindable, object target)
        {
            bindable.SetValue(TargetProperty, target);
        }

        public static object GetTarget(BindableObject bindable)
        {
            return bindable.GetValue(TargetProperty);
        }

        public static void OnTargetChanged(BindableObject bindable,
                                     object oldValue, object newValue)
        {
            VisualElement view = bindable as VisualElement;

            Element el = view.Parent;

            // The loop stops at the first ancestor that implements IPopupContainerPage; el ends as
            // null when none exists, and nothing is assigned.
            while (el != null && !(el is Interfaces.IPopupContainerPage))
            {
                el = el.Parent;
            }

            if (el is Interfaces.IPopupContainerPage)
            {
                var page = el as Interfaces.IPopupContainerPage;

                // Popups are looked up by the target's string form; an unknown key or a null entry
                // leaves all popups unchanged.
                if (page.PopupViews.ContainsKey(newValue.ToString()))
                {
                    talrarelSlidePopupView popup = page.PopupViews[newValue.ToString()];

                    if(popup != null)
                    {
                        popup.TargetControl = view;
                    }

                }
            }
        }

    }
}
