/*
 * Builds an alert overlay for a talrarelBaseContentPage: a full-size stack layout holding a
 * rounded frame, with an icon-and-message row above a row of negative and positive buttons. The
 * constructor assembles the whole tree in one pass. Callers then reach it through Content and size
 * it through WidthRequest and HeightRequest, which forward to the outer layout. Every way of
 * closing goes through the parent page's HideMenu: either button calls it, and for non-modal
 * alerts a tap on the outer layout does too. Each button runs its caller-supplied action only
 * after HideMenu.
 */
using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Views
{
    using Models;
    using Utils;
    using Controls;

    internal class talrarelActionAlertPage: View
    {
        #region Internal Controls
        /// <summary>
        /// Outer layout returned by Content; its size requests are the ones WidthRequest and
        /// HeightRequest read and write.
        /// </summary>
        readonly talrarelStackLayout layoutMain;
        readonly talrarelStackLayout layoutContent;
        readonly talrarelFrame layoutAlertBox;
        readonly talrarelIcon iconAlert;
        /// <summary>
        /// Page whose HideMenu closes the alert; the tap handler and both button handlers all call
        /// it.
        /// </summary>
        readonly talrarelBaseContentPage pageParent;
        readonly talrarelLabel lblAlertMessage;
        readonly talrarelButton negativeButton;
        readonly talrarelButton positiveButton;
        #endregion

        #region UI Methods.
        /// <summary>
        /// Overriding the Content because we don't want to create another layout on top of MainGrid.
        /// </summary>
        public View Content => layoutMain;
        
        /// <summary>
        /// Forwards to layoutMain rather than keeping a size on this view, so setting a size on the
        /// alert sizes the outer layout that Content exposes.
        /// </summary>
        public double WidthRequest { get { return layoutMain.WidthRequest; } set { layoutMain.WidthRequest = value; } }
        public double HeightRequest { get { return layoutMain.HeightRequest; } set { layoutMain.HeightRequest = value; } }
        #endregion

        #region Constructors.
        /// <summary>
        /// The captions serve as button text and also go into the accessibility IDs. A null
        /// positive action still leaves the positive button shown, and pressing it then only hides
        /// the alert.
        /// </summary>
        internal talrarelActionAlertPage(talrarelBaseContentPage page, string message, ActionAlertTypes alertType, Action actionOnPositiveButton, Action actionOnNegativeButton, string positiveButtonCaption, string negativeButtonCaption, bool isModal = false)
        {
            pageParent = page;
            layoutMain = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Theme.GetColor("10%" + Theme.talrarelStyle.Variables.Colors.BarBackground)
            };

            #region If this is not a modal message, allows the user to close it by clicking anywhere outside of the content box.
            // A modal alert gets no tap handler on the outer layout, so only the buttons close it.
            if (!isModal)
            {
                TapGestureRecognizer gestureCloseAlert = new TapGestureRecognizer();
                gestureCloseAlert.Tapped += (s, e) =>
                {
                    pageParent.HideMenu();
                };
                layoutMain.GestureRecognizers.Add(gestureCloseAlert);
            }
            #endregion

            #region Details box
            layoutAlertBox = new talrarelFrame
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor),
                CornerRadius = 5
            };
            #endregion

            #region Content
            layoutContent = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Padding = 0
            };
            #endregion


            #region Static Setup
            // Only the frame goes directly into the outer layout; the frame receives its content
            // stack at the end of the constructor.
            layoutMain.Children.Add(layoutAlertBox);

            talrarelStackLayout layoutMessages = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = Util.GetThickness(Theme.talrarelStyle.Button.DefaultValues.Margin),
                Spacing = 5,
                BackgroundColor = Color.Transparent
            };

            talrarelStackLayout layoutButtons = new talrarelStackLayout
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Spacing = 1,
                Padding = 0
            };

            // Added in this order, so the message row comes before the button row in the content
            // stack.
            layoutContent.Children.Add(layoutMessages);
            layoutContent.Children.Add(layoutButtons);

            #region Alert Icon
            iconAlert = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IconSize = 40,
                Padding = 0,
                IconPadding = 0
            };

            layoutMessages.Children.Add(iconAlert);

            // Chooses the glyph and theme color for each alert type. Question and Information
            // share the Info color. Any value outside these five cases leaves the icon with no
            // glyph or color set here.
            switch (alertType)
            {
                case ActionAlertTypes.Question:
                    iconAlert.Icon = IconSet.md_Help;
                    iconAlert.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Info);
                    break;

                case ActionAlertTypes.Information:
                    iconAlert.Icon = IconSet.md_Info;
                    iconAlert.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Info);
                    break;

                case ActionAlertTypes.Error:
                    iconAlert.Icon = IconSet.md_Error;
                    iconAlert.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Danger);
                    break;

                case ActionAlertTypes.Warning:
                    iconAlert.Icon = IconSet.md_Warning;
                    iconAlert.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Warning);
                    break;

                case ActionAlertTypes.Success:
                    iconAlert.Icon = IconSet.md_Check_Circle;
                    iconAlert.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Success);
                    break;
            }
            #endregion
            #endregion

            #region Msg
            lblAlertMessage = new talrarelLabel
            {
                Text = message,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LabelType = LabelTypes.ItemTitle,
                VerticalTextAlignment = TextAlignment.Center,
                AccessibilityID = "acc_id_lbl_alert_msg"
            };

            layoutMessages.Children.Add(lblAlertMessage);
            #endregion

            #region No Button
            // Visible only when a negative action is given, so passing null yields a single-button
            // alert. The ID embeds the caption as is, e.g. caption "No" gives "acc_id_btn_No".
            negativeButton = new talrarelButton
            {
                Text = negativeButtonCaption,
                HorizontalOptions = LayoutOptions.End,
                IsVisible = (actionOnNegativeButton != null) ? true : false,
                IsPrimary = false,
                AccessibilityID = "acc_id_btn_" + negativeButtonCaption
            };

            // HideMenu runs first, so the action runs after the alert has been dismissed; the null
            // check matters only if the hidden button is somehow clicked.
            negativeButton.Clicked += (o, e) =>
                {
                    pageParent.HideMenu();

                    if (actionOnNegativeButton != null)
                    {
                        actionOnNegativeButton.Invoke();
                    }
                };

            layoutButtons.Children.Add(negativeButton);
            #endregion

            #region Yes Button
            // Always visible, unlike the negative button. Added second, it follows the negative
            // button in the horizontal button row.
            positiveButton = new talrarelButton
            {
                Text = positiveButtonCaption,
                IsPrimary = true,
                HorizontalOptions = LayoutOptions.End,
                AccessibilityID = "acc_id_btn_" + positiveButtonCaption
            };

            positiveButton.Clicked += (o, e) =>
                {
                    pageParent.HideMenu();

                    if (actionOnPositiveButton != null)
                    {
                        actionOnPositiveButton.Invoke();
                    }
                };

            layoutButtons.Children.Add(positiveButton);
            #endregion

            // Attaches the fully built content stack to the frame as the final step.
            layoutAlertBox.Content = layoutContent;
        }
        #endregion
    }
}
