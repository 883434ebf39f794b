/*
 * Builds a full-screen photo viewer page with a title bar, one large image, a description strip
 * and a horizontal thumbnail strip. Either constructor passes a photo list to RenderGallery.
 * RenderGallery copies each item into its own thumbnail, applies the theme and lays out the page.
 * SetCurrentPhoto is the single place that changes which photo is shown, and swipes, thumbnail
 * taps, AddPhoto and RemovePhoto all go through it. ThumbnailImages, thumbStack's children and,
 * when a source photo roll was given, that roll are kept in the same order, so one index addresses
 * the same photo in all three.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    public class talrarelPhotoGalleryPage : talrarelBaseContentPage
    {

        /// <summary>
        /// Horizontal scroller that hosts thumbStack. RenderGallery hides it when there is at most
        /// one photo.
        /// </summary>
        readonly ScrollView thumbnails = new ScrollView()
        {
            Padding = 0,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.Gray,
            Orientation = ScrollOrientation.Horizontal
        };
        readonly talrarelStackLayout thumbStack = new talrarelStackLayout()
        {
            Orientation = StackOrientation.Horizontal,
            BackgroundColor = Color.Transparent,
            Spacing = 0,
            Padding = 0
        };
        /// <summary>
        /// Strip under the main image holding photoInfoLabel. SetCurrentPhoto hides it whenever the
        /// current photo has a blank description.
        /// </summary>
        readonly talrarelStackLayout photoInfoStack = new talrarelStackLayout()
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.Gray,
            Padding = 10,
            Orientation = StackOrientation.Horizontal
        };
        public talrarelLabel photoInfoLabel = new talrarelLabel()
        {
            LabelType = LabelTypes.SmallText,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.Transparent,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center
        };
        readonly Image MainImage = new Image();
        /// <summary>
        /// Thumbnails owned by this page, copied from the input items rather than shared with them.
        /// A thumbnail's position in this list is the photo index used everywhere else on the page.
        /// </summary>
        readonly List<talrarelPhotoRoll.PhotoRollItem> ThumbnailImages = new List<talrarelPhotoRoll.PhotoRollItem>();
        /// <summary>
        /// Set only by the constructor that takes a talrarelPhotoRoll and null otherwise. When set,
        /// AddPhoto and RemovePhoto mirror their changes into it.
        /// </summary>
        private readonly talrarelPhotoRoll referencePhotoRoll;
        public talrarelStackLayout TitleSection = new talrarelStackLayout() { Padding = 10, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand };
        readonly talrarelLabel PageTitle = new talrarelLabel() { LabelType = LabelTypes.PageTitle, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Start };
        public talrarelToolbar ActionBar = new talrarelToolbar() { VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.EndAndExpand, IconBackgroundColor = Color.Transparent, Padding = 0 };
        private bool enableDoubleTapZoom = true;
        /// <summary>
        /// Reads and writes the thumbnail strip's visibility directly. RenderGallery, AddPhoto and
        /// RemovePhoto also set it from the photo count, so a value assigned here can be
        /// overwritten by those calls.
        /// </summary>
        public bool IsThumbnailViewVisible
        {
            get
            {
                return thumbnails.IsVisible;
            }
            set
            {
                thumbnails.IsVisible = value;
            }
        }
        public bool EnableDoubleTapZoom
        {
            get { return enableDoubleTapZoom; }
            // Stores the flag and forwards it to the interactive view. iv is created inside
            // RenderGallery, which both constructors call, so it exists by the time a caller can
            // reach this setter.
            set
            {
                enableDoubleTapZoom = value;
                iv.EnableDoubleTapZoom = value;
            }
        }
        private int currentPhotoIndex;
        public int CurrentPhotoIndex
        {
            get
            {
                return currentPhotoIndex;
            }
        }

        InteractiveContentView iv;

        /// <summary>
        /// -1 means no fixed photo height was given, so OnSizeAllocated sizes the image to fit the
        /// leftover space. RenderGallery replaces it only when it receives a photoHeight greater
        /// than 0.
        /// </summary>
        double PhotoHeight = -1;

        /// <summary>
        /// On every layout pass, re-derives the main image height unless a fixed height was
        /// requested. Hidden sections count as zero. For example, with a page height of 800,
        /// thumbnails 60, title 50 and a visible info strip 40, the image gets 800 - (60 + 50 + 40)
        /// = 650.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (PhotoHeight == -1)
                MainImage.HeightRequest = height - ((thumbnails.IsVisible ? thumbnails.Height : 0) + (TitleSection.IsVisible ? TitleSection.Height : 0) + (photoInfoStack.IsVisible ? photoInfoStack.Height : 0));
            else
                MainImage.HeightRequest = PhotoHeight;
        }

        /// <summary>
        /// Shows the photos of an existing photo roll and keeps a reference to it, so later adds
        /// and removes are applied to that roll as well. A photoHeight of 0 or less means the
        /// height is computed from the page size.
        /// </summary>
        public talrarelPhotoGalleryPage(talrarelPhotoRoll PhotoRoll, double photoHeight = 0, int currentIndex = 0) : base(0, "", "")
        {
            referencePhotoRoll = PhotoRoll;
            RenderGallery(referencePhotoRoll.Photos, photoHeight, currentIndex);
        }

        /// <summary>
        /// Shows a plain list of items with no backing roll, so AddPhoto and RemovePhoto change
        /// only this page.
        /// </summary>
        public talrarelPhotoGalleryPage(List<talrarelPhotoRoll.PhotoRollItem> PhotoInformation, double photoHeight = 0, int currentIndex = 0) : base(0, "", "")
        {
            RenderGallery(PhotoInformation, photoHeight, currentIndex);
        }

        /// <summary>
        /// Does all page construction: title bar, theme, image container, layout and thumbnails. It
        /// ends by calling SetCurrentPhoto with the requested index. An index outside the list
        /// leaves the main image empty, because SetCurrentPhoto ignores out-of-range values.
        /// </summary>
        void RenderGallery(List<talrarelPhotoRoll.PhotoRollItem> PhotoInformation, double photoHeight = 0, int currentIndex = 0)
        {
            currentPhotoIndex = currentIndex;

            Padding = 0;

            MainImage.HorizontalOptions = LayoutOptions.Center;
            MainImage.VerticalOptions = LayoutOptions.Center;

            if (photoHeight > 0)
            {
                MainImage.HeightRequest = photoHeight;
                PhotoHeight = photoHeight;
            }
            // Subscribed before any source is assigned, so the first photo shown also gets the
            // scale-in animation.
            MainImage.PropertyChanged += MainImage_PropertyChanged;
            ActionBar.PropertyChanged += ActionBar_PropertyChanged;
            NavigationPage.SetHasNavigationBar(this, false);
            talrarelIcon CloseButton = new talrarelIcon("FontAwesome_Pro_Regular.otf") { Icon = IconSet.md_Keyboard_Arrow_Left, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, IconSize = 40, AccessibilityID = "acc_id_icon_close" };
            // The back arrow and a tap on the title both pop this page with animation.
            CloseButton.IconClicked += (a, c) => { Navigation.PopAsync(true); };
            TapGestureRecognizer titleTap = new TapGestureRecognizer();
            titleTap.Tapped += (a, c) => { Navigation.PopAsync(true); };
            PageTitle.GestureRecognizers.Add(titleTap);
            TitleSection.Orientation = StackOrientation.Horizontal;
            TitleSection.Margin = new Thickness(0, 10, 0, 0);
            TitleSection.Children.Add(CloseButton);
            TitleSection.Children.Add(PageTitle);
            TitleSection.Children.Add(ActionBar);
            // Default action icon size follows the title font size. The theme below may override
            // it.
            ActionBar.IconSize = PageTitle.FontSize;
            photoInfoStack.Children.Add(photoInfoLabel);

            // Theme values are strings. Blank ones are skipped and keep the defaults set above.
            // The numeric ones go through Double.Parse with the invariant culture, which throws if
            // the text is not a number.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ActionIconColor))
                {
                    ActionBar.IconColor = Util.GetColor(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ActionIconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ActionIconSize))
                {
                    ActionBar.IconSize = Double.Parse(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ActionIconSize, System.Globalization.CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.BackgroundColor))
                {
                    this.BackgroundColor = Util.GetColor(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.BackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.PhotoAspect))
                {
                    MainImage.Aspect = Util.GetEnum<Aspect>(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.PhotoAspect);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.TitleBarBackgroundColor))
                {
                    TitleSection.BackgroundColor = Util.GetColor(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.TitleBarBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.TitleBarTextColor))
                {
                    PageTitle.TextColor = Util.GetColor(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.TitleBarTextColor);
                    CloseButton.IconColor = PageTitle.TextColor;
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ImageInfoBackgroundColor))
                {
                    photoInfoStack.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ImageInfoBackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailAreaBackgroundColor))
                {
                    thumbnails.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailAreaBackgroundColor);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailAreaPadding))
                {
                    thumbnails.Padding = Util.GetThickness(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailAreaPadding);
                }
            }

            // Runs after the theme block so the close icon, action icons and title pick up any
            // themed title bar color instead of showing their own background.
            CloseButton.BackgroundColor = TitleSection.BackgroundColor;
            ActionBar.IconBackgroundColor = TitleSection.BackgroundColor;
            PageTitle.BackgroundColor = TitleSection.BackgroundColor;

            // Wraps the main image so it receives swipe gestures and double-tap zoom.
            iv = new InteractiveContentView
            {
                Content = MainImage
            };

            // A left swipe moves to the next photo and a right swipe to the previous one. At
            // either end the index is out of range and SetCurrentPhoto ignores it, so browsing
            // stops at the ends instead of wrapping.
            iv.LeftSwipe += (a, c) =>
            {
                SetCurrentPhoto(CurrentPhotoIndex + 1);
            };

            iv.RightSwipe += (a, c) =>
            {
                SetCurrentPhoto(CurrentPhotoIndex - 1);
            };

            // Stacks the title bar, image, description strip and thumbnails top to bottom with no
            // spacing, which is the same set of heights OnSizeAllocated subtracts.
            StackLayout photoPageLayout = new StackLayout();
            photoPageLayout.Children.Add(TitleSection);
            photoPageLayout.Children.Add(iv);
            photoPageLayout.Children.Add(photoInfoStack);
            photoPageLayout.Children.Add(thumbnails);
            photoPageLayout.Spacing = 0;
            // Reads the theme background even when theming is off, falling back to white only if
            // the value is blank.
            photoPageLayout.BackgroundColor = string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.BackgroundColor) ? Color.White : Util.GetColor(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.BackgroundColor);
            Content = photoPageLayout;

            // Placeholder text. SetCurrentPhoto at the end of this method replaces it with the
            // real position when the index is valid.
            PageTitle.Text = "Photo " + 1.ToString() + " of " + PhotoInformation.Count.ToString();
            for (var x = 0; x < PhotoInformation.Count; x++)
            {
                var pi = PhotoInformation[x];
                // Each thumbnail is a new item that copies only the source and description, so the
                // caller's items and their images are never placed in this page's layout.
                talrarelPhotoRoll.PhotoRollItem newPhoto = new talrarelPhotoRoll.PhotoRollItem();
                newPhoto.Photo.Source = pi.Photo.Source;
                newPhoto.PhotoDescription = pi.PhotoDescription;
                newPhoto.Photo.BorderThickness = 1;
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailHeight))
                {
                    newPhoto.Photo.HeightRequest = Double.Parse(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailHeight, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    newPhoto.Photo.HeightRequest = 50;
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailWidth))
                {
                    newPhoto.Photo.WidthRequest = Double.Parse(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailWidth, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    newPhoto.Photo.WidthRequest = 50;
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailImageShape))
                {
                    newPhoto.Photo.Shape = Util.GetShape(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailImageShape);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailAspect))
                {
                    newPhoto.Photo.Aspect = Util.GetEnum<Aspect>(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailAspect);
                }
                ThumbnailImages.Add(newPhoto);
                // The tag stores the thumbnail's index as text. The click handler reads the tag at
                // tap time instead of capturing x, so RemovePhoto can renumber the tags and taps
                // still select the right photo.
                newPhoto.Photo.Tag = x.ToString();
                newPhoto.Photo.Clicked += (a, c) =>
                {
                    SetCurrentPhoto(Int32.Parse(newPhoto.Photo.Tag));
                };
                thumbStack.Children.Add(newPhoto.Photo);
            }
            thumbnails.Content = thumbStack;
            // A single photo, or none, needs no strip to choose from, so the strip is shown only
            // for two or more.
            if (ThumbnailImages.Count <= 1)
            {
                thumbnails.IsVisible = false;
            }
            else
            {
                thumbnails.IsVisible = true;
            }
            SetCurrentPhoto(CurrentPhotoIndex);
        }

        /// <summary>
        /// Shows the action toolbar only while it holds at least one item. The property name is
        /// compared in lower case, so any casing of "ToolbarItems" matches.
        /// </summary>
        void ActionBar_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.ToLower() == "toolbaritems")
            {
                if (ActionBar.ToolbarItems.Count > 0)
                {
                    ActionBar.IsVisible = true;
                }
                else
                {
                    ActionBar.IsVisible = false;
                }
            }
        }


        /// <summary>
        /// Each time a non-null source is set, the image snaps to scale 0 and grows back to full
        /// size over 250 ms. Setting the source to null, as RemovePhoto does, skips the animation.
        /// </summary>
        async void MainImage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.ToLower() == "source" && MainImage.Source != null)
            {
                MainImage.Scale = 0;
                await MainImage.ScaleTo(1, 250, Easing.CubicInOut);
            }
        }

        /// <summary>
        /// Removes a photo by index, or the current photo when given -1. It shrinks the thumbnail,
        /// removes it from every list, renumbers the later tags and then shows a neighbouring
        /// photo. Out-of-range indexes return without changing anything.
        /// </summary>
        public async void RemovePhoto(int PhotoIndex = -1)
        {
            if (PhotoIndex == -1)
            {
                PhotoIndex = CurrentPhotoIndex;
            }
            if (PhotoIndex < 0 || PhotoIndex > ThumbnailImages.Count - 1)
            {
                return;
            }

            int nextPhoto;
            // The next photo is chosen before removal. Removing a photo other than the last keeps
            // the same index, which after removal points at the following photo. Removing the last
            // photo steps back one. For example, with 3 photos, removing index 2 shows index 1.
            // Removing the only photo gives -1, which leaves the image empty.
            if (PhotoIndex < ThumbnailImages.Count - 1)
            {
                nextPhoto = PhotoIndex;
            }
            else
            {
                nextPhoto = PhotoIndex - 1;
            }

            var item = ThumbnailImages[PhotoIndex];
            // The list can change while the animation is awaited, so the item's index is looked up
            // again afterwards. If the item is already gone, the method stops.
            await item.Photo.ScaleTo(.1, 250, Easing.Linear);
            PhotoIndex = ThumbnailImages.IndexOf(item);
            if (PhotoIndex < 0)
            {
                return;
            }

            // The same index is removed from the list, the backing roll and the strip's children,
            // which relies on all three being in the same order.
            ThumbnailImages.RemoveAt(PhotoIndex);
            if (referencePhotoRoll != null)
            {
                referencePhotoRoll.RemovePhotoWOAnimation(PhotoIndex);
            }            
            thumbStack.Children.RemoveAt(PhotoIndex);

            // Only thumbnails after the removed one shift down, so only their tags are rewritten
            // to match their new positions.
            for (var x = PhotoIndex; x < ThumbnailImages.Count; x++)
            {
                ThumbnailImages[x].Photo.Tag = x.ToString();
            }

            // Only the photo currently on screen gets the shrink-out animation. Clearing the
            // source afterwards means the next source change always triggers the scale-in.
            if (PhotoIndex == CurrentPhotoIndex)
            {
                await MainImage.ScaleTo(0, 250, Easing.Linear);
            }
            MainImage.Source = null;

            SetCurrentPhoto(nextPhoto);
            if (ThumbnailImages.Count <= 1)
            {
                thumbnails.IsVisible = false;
            }
        }

        /// <summary>
        /// Copies the item into a new thumbnail styled like those in RenderGallery and appends it
        /// at the end. It also appends the original item to the backing roll, if there is one, then
        /// jumps to the new photo.
        /// </summary>
        public void AddPhoto(talrarelPhotoRoll.PhotoRollItem photoRollItem)
        {

            talrarelPhotoRoll.PhotoRollItem newPhoto = new talrarelPhotoRoll.PhotoRollItem();
            newPhoto.Photo.Source = photoRollItem.Photo.Source;
            newPhoto.PhotoDescription = photoRollItem.PhotoDescription;
            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailHeight))
            {
                newPhoto.Photo.HeightRequest = Double.Parse(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailHeight, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                newPhoto.Photo.HeightRequest = 50;
            }
            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailWidth))
            {
                newPhoto.Photo.WidthRequest = Double.Parse(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailWidth, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                newPhoto.Photo.WidthRequest = 50;
            }
            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailImageShape))
            {
                newPhoto.Photo.Shape = Util.GetShape(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailImageShape);
            }

            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailAspect))
            {
                newPhoto.Photo.Aspect = Util.GetEnum<Aspect>(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailAspect);
            }
            
            ThumbnailImages.Add(newPhoto);
            // The tag is the new last index, which matches its position because it was just
            // appended.
            newPhoto.Photo.Tag = (ThumbnailImages.Count - 1).ToString();
            newPhoto.Photo.Clicked += (a, c) =>
            {
                SetCurrentPhoto(Int32.Parse(newPhoto.Photo.Tag));
            };
            if (referencePhotoRoll != null)
            {
                referencePhotoRoll.AddPhoto(photoRollItem);
            }
            thumbStack.Children.Add(newPhoto.Photo);
            // Only ever turns the strip on here. Adding to an empty gallery leaves the strip's
            // current visibility unchanged.
            if (ThumbnailImages.Count > 1)
            {
                thumbnails.IsVisible = true;
            }
            // Always shows the new last photo, which updates the title count and the highlight.
            SetCurrentPhoto((ThumbnailImages.Count - 1));
        }

        /// <summary>
        /// Central place for changing the displayed photo. It sets the main image source, index and
        /// title, clears the highlight from every thumbnail, highlights the chosen one and shows or
        /// hides the description. Indexes below 0 or past the end return with nothing changed,
        /// which is what stops swipes at the ends.
        /// </summary>
        public void SetCurrentPhoto(int PhotoIndex)
        {
            if (PhotoIndex < 0 || PhotoIndex > ThumbnailImages.Count - 1)
            {
                return;
            }
            MainImage.Source = ThumbnailImages[PhotoIndex].Photo.Source;
            currentPhotoIndex = PhotoIndex;
            // Title is 1-based. For example, index 0 of 5 photos reads "Photo 1 of 5".
            PageTitle.Text = "Photo " + (PhotoIndex + 1).ToString() + " of " + ThumbnailImages.Count.ToString();
            foreach (var photo in ThumbnailImages)
            {
                photo.Photo.BackgroundColor = Color.Transparent;
                photo.Photo.BorderColor = Color.Transparent;
                photo.Photo.BorderThickness = 0;
            }

            // The selection highlight is applied only when the theme sets a selected color. The
            // border thickness needs its own theme value and is parsed with Int32.Parse, which
            // throws on text that is not a whole number.
            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailSelectedColor))
            {
                ThumbnailImages[PhotoIndex].Photo.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailSelectedColor);
                ThumbnailImages[PhotoIndex].Photo.BorderColor = Theme.GetColor(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailSelectedColor);
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailSelectedBorderThickness))
                {
                    ThumbnailImages[PhotoIndex].Photo.BorderThickness = Int32.Parse(Theme.talrarelStyle.PhotoGalleryPage.DefaultValues.ThumbnailSelectedBorderThickness);
                }
            }
                // A blank description hides the strip entirely rather than showing an empty bar,
                // and OnSizeAllocated then gives that space back to the image.
                if (!string.IsNullOrWhiteSpace(ThumbnailImages[PhotoIndex].PhotoDescription))
                {
                    photoInfoStack.IsVisible = true;
                    photoInfoLabel.Text = ThumbnailImages[PhotoIndex].PhotoDescription;
                }
                else
                {
                    photoInfoLabel.Text = "";
                    photoInfoStack.IsVisible = false;
                }
        }
    }
}
