/*
 * Builds a photo strip control: an action area with camera and gallery icons sits beside a
 * horizontally scrolling row of photo tiles, followed by a divider and a count label. Tapping an
 * action icon checks platform permissions through Xamarin.Essentials, gets a picture from
 * talrarelCamera and passes it to AddPhoto. AddPhoto wraps the image and a corner icon in a
 * RelativeLayout and places that container in RollStack. The Photos list and the RollStack
 * children are kept index-aligned, and each item's index is stored as a string Tag that the click
 * handlers parse back; removals renumber the tags after the removed slot. When MaxPhotos is above
 * zero, empty slots are filled with placeholder tiles that added photos replace in order, and
 * every add or remove ends with RefreshActionArea and RefreshCount so the action area and counter
 * match the current count.
 */
using System;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using TALRAREL.Mobile.BaseApp;
using System.Linq;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Vertical stack whose children are, in order, a horizontal row (action area plus scrolling
    /// roll), a divider and the counter label; a MaxPhotos of zero means no limit.
    /// </summary>
    public class talrarelPhotoRoll : talrarelStackLayout
    {
        /// <summary>
        /// Event data for PhotoClicked and PhotoIconClicked; photoIndex is internal, so only this
        /// assembly sets the index and handlers can only read it through PhotoIndex.
        /// </summary>
        public class PhotoRollEventArgs : EventArgs
        {
            internal int photoIndex;

            /// <summary>
            /// Position of the tapped photo in Photos, parsed from the tile's Tag at the moment of
            /// the click.
            /// </summary>
            public int PhotoIndex
            {
                get
                {
                    return photoIndex;
                }
            }

            public PhotoRollEventArgs()
            {

            }
        }

        /// <summary>
        /// One tile of the roll: the image, its corner icon and the RelativeLayout that holds both;
        /// the container, not the image, is what goes into RollStack.
        /// </summary>
        public class PhotoRollItem
        {
            public string PhotoDescription;
            /// <summary>
            /// Path reported by talrarelCamera for camera and gallery pictures; empty by default
            /// when added through AddPhoto(ImageSource...).
            /// </summary>
            public string ImageFilePath;
            /// <summary>
            /// Set to Camera or Gallery by the action icon handlers; stays None for items added in
            /// code unless a source is passed.
            /// </summary>
            public PhotoSourceTypes PhotoSourceType = PhotoSourceTypes.None;
            /// <summary>
            /// Created here so a nested object initializer, as in AddPhoto(ImageSource...), sets
            /// Source on this existing instance instead of replacing it.
            /// </summary>
            public talrarelImage Photo = new talrarelImage();
            internal RelativeLayout itemContainer = new RelativeLayout();
            /// <summary>
            /// Corner icon drawn over the photo; tapping it removes the tile. AddPhoto overwrites
            /// Icon with the roll's PhotoIcon value, so a theme ItemIcon set in the constructor
            /// does not survive being added.
            /// </summary>
            internal talrarelIcon PhotoIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {

                IconSize = 20,
                IconColor = Color.Red,
                Icon = IconSet.md_Delete
            };

            /// <summary>
            /// Applies theme defaults only when ApplyTheme is on, and each value only if it is not
            /// blank; otherwise the field defaults stay.
            /// </summary>
            public PhotoRollItem()
            {
                if (talrarelConfigurations.ApplyTheme)
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemBackgroundColor))
                    {
                        Photo.BackgroundColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.ItemBackgroundColor);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemHeight))
                    {
                        // Parsed with the invariant culture, so "80.5" reads the same under any
                        // device locale; a non-numeric theme value makes double.Parse throw inside
                        // this constructor. The container copies the size so tile and layout share
                        // one footprint.
                        Photo.HeightRequest = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ItemHeight, System.Globalization.CultureInfo.InvariantCulture);
                        itemContainer.HeightRequest = Photo.HeightRequest;
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemWidth))
                    {
                        Photo.WidthRequest = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ItemWidth, System.Globalization.CultureInfo.InvariantCulture);
                        itemContainer.WidthRequest = Photo.WidthRequest;
                    }
                    PhotoIcon.Padding = 1;
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemIcon))
                    {
                        PhotoIcon.Icon = Utils.Util.GetEnum<IconSet>(Theme.talrarelStyle.Roll.DefaultValues.ItemIcon);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemIconBackgroundColor))
                    {
                        PhotoIcon.IconBackgroundColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.ItemIconBackgroundColor);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemIconColor))
                    {
                        PhotoIcon.IconColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.ItemIconColor);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemIconSize))
                    {
                        PhotoIcon.IconSize = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ItemIconSize, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemIconShape))
                    {
                        PhotoIcon.IconShape = Utils.Util.GetShape(Theme.talrarelStyle.Roll.DefaultValues.ItemIconShape);
                    }
                }
            }
        }

        /// <summary>
        /// Left-hand area holding the camera and gallery icons; 100 by 100 and light gray unless
        /// theme values override it, and its visibility is set only by RefreshActionArea.
        /// </summary>
        readonly talrarelStackLayout ActionStack = new talrarelStackLayout() { HeightRequest = 100, WidthRequest = 100, BackgroundColor = Color.LightGray, Spacing = 0, Padding = 0, HorizontalOptions = LayoutOptions.StartAndExpand,VerticalOptions=LayoutOptions.StartAndExpand };

        readonly talrarelIcon GalleryIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf")
        {
            IconBackgroundColor = Color.Transparent,
            IconSize = 25,
            Icon = IconSet.md_Photo_Library,
            IconColor = Color.CornflowerBlue,
            Padding = 0,
            IconPadding = 0
        };
        

        readonly talrarelIcon CameraIcon = new talrarelIcon("FontAwesome_Pro_Regular.otf")
        {
            IconBackgroundColor = Color.Transparent,
            IconSize = 25,
            Icon = IconSet.md_Photo_Camera,
            IconColor = Color.CornflowerBlue,
            Padding = 0,
            IconPadding = 0
        };

        /// <summary>
        /// Items in display order; item i matches child i of RollStack, which the Tag values and
        /// RemovePhotoWOAnimation rely on. Adding straight to this list skips the tags, the layout
        /// and the limit, so items go in through AddPhoto.
        /// </summary>
        public List<PhotoRollItem> Photos { get; } = new List<PhotoRollItem>();

        /// <summary>
        /// Horizontal row inside the scroll view holding photo containers first, followed by any
        /// placeholders.
        /// </summary>
        readonly talrarelStackLayout RollStack = new talrarelStackLayout()
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.Start,
            Spacing = 1,
            Padding = new Thickness(1, 0, 0, 0)
        };

        /// <summary>
        /// Stacks the camera and gallery icons vertically or side by side by setting the action
        /// area's orientation.
        /// </summary>
        public StackOrientation PhotoRollIconOrientation
        {
            get
            {
                return ActionStack.Orientation;
            }
            set
            {
                ActionStack.Orientation = value;
            }
        }

        private int maxPhotos = 0;
        /// <summary>
        /// A value below zero or below the current photo count is ignored without error. Example:
        /// with 2 photos, setting 1 does nothing, while setting 4 stores 4 and adds placeholders
        /// until RollStack has 4 children. DisplayPlaceholder only adds, so lowering the limit or
        /// setting 0 leaves existing placeholders in place.
        /// </summary>
        public int MaxPhotos
        {
            get
            {
                return maxPhotos;
            }
            set
            {
                if (this.Photos.Count <= value && value >= 0)
                {
                    this.maxPhotos = value;
                    if (this.MaxPhotos > 0)
                    {
                        this.DisplayPlaceholder();
                    }
                    this.RefreshActionArea();
                    this.RefreshCount();
                }
            }
        }

        private IconSet photoicon = IconSet.md_Delete;
        /// <summary>
        /// Icon used for every tile's corner button; setting it updates tiles already in the roll,
        /// and AddPhoto applies it to new ones.
        /// </summary>
        public IconSet PhotoIcon
        {
            get
            {
                return photoicon;
            }
            set
            {
                photoicon = value;
                for (int i = 0; i < this.Photos.Count; i++)
                {
                    this.Photos[i].PhotoIcon.Icon = value;
                }
            }
        }

        private bool autohideActionArea = true;
        /// <summary>
        /// When true, a full roll hides the action area; when false, a full roll keeps it visible
        /// with the disabled background.
        /// </summary>
        public bool AutoHideActionArea
        {
            get
            {
                return autohideActionArea;
            }
            set
            {
                this.autohideActionArea = value;
                this.RefreshActionArea();
            }
        }

        private bool hasactionArea = true;
        /// <summary>
        /// When false, the action area stays hidden whatever the count.
        /// </summary>
        public bool HasActionArea
        {
            get
            {
                return hasactionArea;
            }
            set
            {
                this.hasactionArea = value;
                this.RefreshActionArea();
            }
        }

        private bool hasPhotoicon = true;

        /// <summary>
        /// Shows or hides the corner icon on existing tiles; AddPhoto copies the current value to
        /// each new tile.
        /// </summary>
        public bool HasPhotoIcon
        {
            get
            {
                return this.hasPhotoicon;
            }
            set
            {
                this.hasPhotoicon = value;
                for (int i = 0; i < this.Photos.Count; i++)
                {
                    this.Photos[i].PhotoIcon.IsVisible = value;
                }
            }
        }

        /// <summary>
        /// Caption under the divider whose text is written by RefreshCount.
        /// </summary>
        readonly talrarelLabel counter = new talrarelLabel()
        {
            LabelType = LabelTypes.Caption,
            HorizontalOptions = LayoutOptions.End,
            IsVisible = true
        };
        public bool IsCounterVisible
        {
            get
            {
                return counter.IsVisible;
            }
            set
            {
                counter.IsVisible = value;
            }
        }

        public enum PhotoSourceTypes
        {
            None, Camera, Gallery
        }

        /// <summary>
        /// PhotoClicked is raised as soon as an image is tapped; PhotoIconClicked is raised only
        /// after the removal animation and the removal have finished.
        /// </summary>
        public event EventHandler<PhotoRollEventArgs> PhotoClicked;
        public event EventHandler<PhotoRollEventArgs> PhotoIconClicked;
        /// <summary>
        /// Shared event args written by the most recent photo or icon click; RemovePhoto passes
        /// this same object to PhotoIconClicked when it finishes.
        /// </summary>
        PhotoRollEventArgs pre;

        /// <summary>
        /// Builds the visual tree once: action area and scrolling roll side by side, then divider,
        /// then counter, and wires the two action icons to their handlers.
        /// </summary>
        public talrarelPhotoRoll()
        {
            this.Spacing = 0;

            talrarelStackLayout RollArea = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            ScrollView scroll = new ScrollView()
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            RollArea.Children.Add(scroll);


            scroll.Content = RollStack;

            // On Android, every size change of the row scrolls, without awaiting, to an x offset
            // of the row width plus the action area width, bringing the newest tile into view.
            RollStack.SizeChanged += (object sender, EventArgs e) =>
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    scroll.ScrollToAsync(RollStack.Width + ActionStack.Width, 0, true);
                }
            };

            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.RollAreaBackgroundColor))
                {
                    RollArea.BackgroundColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.RollAreaBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor))
                {
                    ActionStack.BackgroundColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaHeight))
                {
                    ActionStack.HeightRequest = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaHeight, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaWidth))
                {
                    ActionStack.WidthRequest = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaWidth, System.Globalization.CultureInfo.InvariantCulture);
                }

                // Assigning through the property runs RefreshActionArea, which applies the normal
                // or disabled background for the current count.
                this.AutoHideActionArea = Theme.talrarelStyle.Roll.DefaultValues.AutoHideActionArea;
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconSize))
                {
                    CameraIcon.IconSize = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconSize, System.Globalization.CultureInfo.InvariantCulture);
                    GalleryIcon.IconSize = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconSize, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconColor))
                {
                    CameraIcon.IconColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconColor);
                    GalleryIcon.IconColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor))
                {
                    CameraIcon.IconBackgroundColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor);
                    GalleryIcon.IconBackgroundColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconShape))
                {
                    CameraIcon.IconShape = Utils.Util.GetShape(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconShape);
                    GalleryIcon.IconShape = Utils.Util.GetShape(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconShape);
                }

                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.Photo.CameraIcon))
                {
                    CameraIcon.Icon = Utils.Util.GetEnum<IconSet>(Theme.talrarelStyle.Roll.Photo.CameraIcon);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.Photo.GalleryIcon))
                {
                    GalleryIcon.Icon = Utils.Util.GetEnum<IconSet>(Theme.talrarelStyle.Roll.Photo.GalleryIcon);
                }
            }


            talrarelStackLayout areas = new talrarelStackLayout()
            {
                BackgroundColor = Color.Transparent,
                Spacing = 0,
                Padding = 0,
                Orientation = StackOrientation.Horizontal
            };

            areas.Children.Add(ActionStack);
            areas.Children.Add(RollArea);

            this.Children.Add(areas);

            talrarelBoxView divider = new talrarelBoxView()
            {
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = 0
            };
            // The divider takes its color from the caption text color and its thickness from the
            // input inactive border weight.
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.Caption.TextColor))
                {
                    divider.Color = Utils.Util.GetColor(Theme.talrarelStyle.Text.Caption.TextColor);
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.InactiveBorderWeight))
                {
                    divider.HeightRequest = double.Parse(Theme.talrarelStyle.Input.DefaultValues.InactiveBorderWeight, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            this.Children.Add(divider);

            this.Children.Add(counter);

            ActionStack.Children.Add(CameraIcon);
            ActionStack.Children.Add(GalleryIcon);
            CameraIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
            CameraIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;
            GalleryIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
            GalleryIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;

            CameraIcon.IconClicked += CameraIcon_IconClicked;
            GalleryIcon.IconClicked += GalleryIcon_IconClicked;
        }

        /// <summary>
        /// Async void handler: asks for storage or media permission, stops if the roll is full,
        /// then opens the gallery and adds the chosen picture as a Gallery item; nothing is added
        /// when no picture comes back.
        /// </summary>
        private async void GalleryIcon_IconClicked(object sender, EventArgs e)
        {
            if (await this.CheckStoragePermission())
            {
                // Full means Photos.Count has reached a non-zero MaxPhotos: 3 of 3 stops here,
                // while any count passes when MaxPhotos is 0.
                if (this.Photos.Count >= this.MaxPhotos && this.MaxPhotos != 0)
                {
                    return;
                }
                talrarelCamera CameraManager = new talrarelCamera();
                await CameraManager.ShowGallery();
                if (CameraManager.Picture != null)
                {
                    this.AddPhoto(
                           CameraManager.Picture,
                           "",
                           CameraManager.FilePath,
                           PhotoSourceTypes.Gallery
                       );
                }
            }
        }

        /// <summary>
        /// Same flow as the gallery handler, but checks camera permission, takes a new picture and
        /// adds it as a Camera item.
        /// </summary>
        private async void CameraIcon_IconClicked(object sender, EventArgs e)
        {
            if (await this.CheckCameraPermission())
            {
                if (this.Photos.Count >= this.MaxPhotos && this.MaxPhotos != 0)
                {
                    return;
                }
                talrarelCamera CameraManager = new talrarelCamera();
                await CameraManager.TakePicture();
                if (CameraManager.Picture != null)
                {
                    this.AddPhoto(
                           CameraManager.Picture,
                           "",
                           CameraManager.FilePath,
                           PhotoSourceTypes.Camera
                       );
                }
            }
        }

        /// <summary>
        /// Adds each item in list order through AddPhoto; items beyond the limit are skipped
        /// silently, and a null list makes the foreach throw.
        /// </summary>
        public void AddPhotos(List<PhotoRollItem> PhotoList)
        {
            foreach (PhotoRollItem photoRollItem in PhotoList)
            {
                this.AddPhoto(photoRollItem);
            }
        }

        /// <summary>
        /// Appends placeholder tiles until RollStack holds MaxPhotos children, photo containers
        /// included, so 2 photos with MaxPhotos 5 gain 3 placeholders. It never removes children
        /// and adds nothing when MaxPhotos is 0.
        /// </summary>
        private void DisplayPlaceholder()
        {
            while (this.RollStack.Children.Count < this.MaxPhotos)
            {

                talrarelStackLayout placeholder = new talrarelStackLayout();

                talrarelIcon ic = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    Icon = IconSet.md_Image,
                    IconSize = 50,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    IconBackgroundColor = Color.Transparent
                };

                placeholder.Children.Add(ic);

                if (talrarelConfigurations.ApplyTheme)
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.PlaceHolderBackgroundColor))
                    {
                        placeholder.BackgroundColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.PlaceHolderBackgroundColor);
                    }
                    else
                    {
                        // Without a placeholder color, the theme's disabled text color becomes the
                        // tile background.
                        placeholder.BackgroundColor = Utils.Util.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemHeight))
                    {
                        placeholder.HeightRequest = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ItemHeight, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemWidth))
                    {
                        placeholder.WidthRequest = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ItemWidth, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.PlaceHolderColor))
                    {
                        ic.IconColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.PlaceHolderColor);
                    }
                    else
                    {
                        ic.IconColor = Color.White;
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconSize))
                    {
                        // The image glyph is drawn at twice the action icon size, so a theme value
                        // of 25 gives 50.
                        ic.IconSize = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconSize, System.Globalization.CultureInfo.InvariantCulture) * 2;
                    }
                }

                this.RollStack.Children.Add(placeholder);
            }
        }
        /// <summary>
        /// Wraps an image source in a new PhotoRollItem and passes it to the item overload; the
        /// limit is checked here too, so no item is built when the roll is full.
        /// </summary>
        public void AddPhoto(ImageSource photoSource, string photoDescription = "", String imagefilepath = "", PhotoSourceTypes source = PhotoSourceTypes.None)
        {
            if (this.Photos.Count >= this.MaxPhotos && this.MaxPhotos != 0)
            {
                return;
            }
            PhotoRollItem photoRollItem = new PhotoRollItem
            {
                Photo = { Source = photoSource },
                PhotoDescription = photoDescription,
                ImageFilePath = imagefilepath,
                PhotoSourceType = source
            };
            this.AddPhoto(photoRollItem);
        }

        public void AddPhoto(PhotoRollItem photoRollItem)
        {
            if (this.Photos.Count >= this.MaxPhotos && this.MaxPhotos != 0)
            {
                return;
            }
            // The new item takes index pos, the current count, which is also the RollStack slot it
            // fills.
            int pos = this.Photos.Count;

            // The image is pinned at x 0 of its container.
            photoRollItem.itemContainer.Children.Add(photoRollItem.Photo, Constraint.RelativeToParent((parent) =>
            {
                return 0;
            }));
            this.Photos.Add(photoRollItem);
            // Tag holds the index as a string; the click handlers parse it at click time rather
            // than capturing pos, so indexes renumbered after a removal stay correct.
            photoRollItem.Photo.Tag = (this.Photos.Count - 1).ToString();
            // The aspect theme value is read even when ApplyTheme is off.
            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.Photo.Aspect)) { 
                photoRollItem.Photo.Aspect = Utils.Util.GetEnum<Aspect>(Theme.talrarelStyle.Roll.Photo.Aspect);
            }
            photoRollItem.Photo.Clicked += (object a, EventArgs c) =>
            {
                pre = new PhotoRollEventArgs()
                {
                    photoIndex = int.Parse(photoRollItem.Photo.Tag.ToString())
                };
                PhotoClicked?.Invoke(this, pre);
            };

            photoRollItem.PhotoIcon.Icon = PhotoIcon;
            photoRollItem.PhotoIcon.Tag = (this.Photos.Count - 1).ToString();
            // Tapping the corner icon removes the tile at the index its Tag holds at that moment.
            photoRollItem.PhotoIcon.IconClicked += (object a, EventArgs c) =>
            {
                pre = new PhotoRollEventArgs()
                {
                    photoIndex = int.Parse(photoRollItem.PhotoIcon.Tag.ToString())
                };
                this.RemovePhoto(pre.PhotoIndex);
            };
            photoRollItem.PhotoIcon.IsVisible = this.HasPhotoIcon;
            // Places the icon at the top-right corner: x is the photo width minus the icon width
            // and y is 0, so an 80-wide photo with a 24-wide icon puts it at x 56.
            photoRollItem.itemContainer.Children.Add(photoRollItem.PhotoIcon, Constraint.RelativeToParent((parent) =>
            {
                return photoRollItem.Photo.Width - photoRollItem.PhotoIcon.Width;
            }), Constraint.RelativeToParent((parent) =>
            {
                return 0;
            }));

            // With a limit, the placeholder in slot pos is swapped for the tile; the full check
            // keeps pos below MaxPhotos, and the MaxPhotos setter has already filled that slot.
            // Without a limit the tile is appended.
            if (this.MaxPhotos > 0 && pos < this.MaxPhotos)
            {
                this.RollStack.Children.RemoveAt(pos);
                this.RollStack.Children.Insert(pos, photoRollItem.itemContainer);
            }
            else if (this.MaxPhotos == 0)
            {
                this.RollStack.Children.Add(photoRollItem.itemContainer);
            }
            this.RefreshActionArea();
            this.RefreshCount();
        }

        /// <summary>
        /// Hidden when HasActionArea is off. When the roll is full, it takes the disabled
        /// background if one is themed and is hidden if AutoHideActionArea is on; otherwise it gets
        /// the normal background and is shown. Theme colors here are read regardless of ApplyTheme.
        /// </summary>
        public void RefreshActionArea()
        {
            if (this.HasActionArea)
            {
                if (this.Photos.Count >= this.MaxPhotos && this.MaxPhotos != 0)
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaDisabledBackgroundColor))
                    {
                        ActionStack.BackgroundColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaDisabledBackgroundColor);
                    }
                    ActionStack.IsVisible = !this.AutoHideActionArea;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor))
                    {
                        ActionStack.BackgroundColor = Utils.Util.GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor);
                    }
                    ActionStack.IsVisible = true;
                }
            }
            else
            {
                ActionStack.IsVisible = false;
            }
        }

        /// <summary>
        /// Text is "count/max" with a limit, e.g. "2/5"; otherwise it is the bare count, or empty
        /// for an empty unlimited roll.
        /// </summary>
        public void RefreshCount()
        {
            if (this.MaxPhotos > 0)
            {
                this.counter.Text = this.Photos.Count.ToString() + "/" + this.MaxPhotos.ToString();
            }
            else
            {
                this.counter.Text = this.Photos.Count > 0 ? this.Photos.Count.ToString() : "";
            }
        }

        /// <summary>
        /// Async void: shrinks the image to 0.1 scale over 250 ms before removing it, so callers
        /// cannot await the removal. An index outside 0..Count-1 is ignored.
        /// </summary>
        public async void RemovePhoto(int PhotoIndex)
        {
            if (PhotoIndex < 0 || PhotoIndex > this.Photos.Count - 1)
            {
                return;
            }
            PhotoRollItem item = this.Photos[PhotoIndex];
            await item.Photo.ScaleTo(0.1, 250, Easing.Linear);
            // The list can change during the animation, so the index is looked up again; if the
            // item is already gone, nothing more happens and no event is raised.
            PhotoIndex = this.Photos.IndexOf(item);
            if (PhotoIndex < 0)
            {
                return;
            }
            this.RemovePhotoWOAnimation(PhotoIndex);
            // Removal shortens RollStack by one, so a limited roll gets a placeholder appended at
            // the end to restore MaxPhotos slots.
            if (this.MaxPhotos > 0)
            {
                this.DisplayPlaceholder();
            }
            // Raised with the shared pre field, which holds the args of the latest click.
            this.PhotoIconClicked?.Invoke(this, pre);
        }

        /// <summary>
        /// Removes the item from Photos and the RollStack child at the same index, then rewrites
        /// the Tags of all later items to their new indexes: removing index 1 of 4 turns tags 2 and
        /// 3 into 1 and 2. Placeholders are not restored here.
        /// </summary>
        internal void RemovePhotoWOAnimation(int PhotoIndex)
        {
            if (PhotoIndex < 0 || PhotoIndex > this.Photos.Count - 1)
            {
                return;
            }
            this.Photos.RemoveAt(PhotoIndex);
            this.RollStack.Children.RemoveAt(PhotoIndex);
            for (int i = PhotoIndex; i < this.Photos.Count; i++)
            {
                this.Photos[i].Photo.Tag = i.ToString();
                this.Photos[i].PhotoIcon.Tag = i.ToString();
            }
            this.RefreshActionArea();
            this.RefreshCount();
        }

        /// <summary>
        /// Checks camera permission, requests it once if not granted and checks again; a denial
        /// shows a toast on the current page when one is set, and any exception yields false.
        /// </summary>
        async Task<bool> CheckCameraPermission()
        {
            bool hasPermission;
            try
            {
                hasPermission = await Permissions.CheckStatusAsync<Permissions.Camera>() == PermissionStatus.Granted;

                if (!hasPermission)
                {
                    await Permissions.RequestAsync<Permissions.Camera>();
                    hasPermission = await Permissions.CheckStatusAsync<Permissions.Camera>() == PermissionStatus.Granted;

                    if (!hasPermission && talrarelConfigurations.CurrentPage != null)
                    {
                        talrarelConfigurations.CurrentPage.DisplayToast("The App requires camera permission. Please grant the permission and try again", ToastType.Information, "", false);
                    }
                }
            }
            catch
            {
                hasPermission = false;
            }

            return hasPermission;
        }


        /// <summary>
        /// On Android 13 and later the media permission is used; elsewhere write and then read
        /// storage are each checked and requested once if missing. The returned value comes from
        /// the read check, which overwrites the write result, so a write denial on its own only
        /// shows its toast.
        /// </summary>
        async Task<bool> CheckStoragePermission()
        {
            bool hasPermission;
            try
            {
                if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 13)
                {
                    hasPermission = await Permissions.CheckStatusAsync<Permissions.Media>() == PermissionStatus.Granted;

                    if (!hasPermission)
                    {
                        await Permissions.RequestAsync<Permissions.Media>();
                        hasPermission = await Permissions.CheckStatusAsync<Permissions.Media>() == PermissionStatus.Granted;

                        if (!hasPermission && talrarelConfigurations.CurrentPage != null)
                        {
                            talrarelConfigurations.CurrentPage.DisplayToast("The App requires media storage permission. Please grant the permission and try again", ToastType.Information, "", false);
                        }
                    }
                }
                else
                {
                    hasPermission = await Permissions.CheckStatusAsync<Permissions.StorageWrite>() == PermissionStatus.Granted;
                    if (!hasPermission)
                    {
                        await Permissions.RequestAsync<Permissions.StorageWrite>();
                        hasPermission = await Permissions.CheckStatusAsync<Permissions.StorageWrite>() == PermissionStatus.Granted;

                        if (!hasPermission && talrarelConfigurations.CurrentPage != null)
                        {
                            talrarelConfigurations.CurrentPage.DisplayToast("The App requires storage write permission. Please grant the permission and try again", ToastType.Information, "", false);
                        }
                    }

                    hasPermission = await Permissions.CheckStatusAsync<Permissions.StorageRead>() == PermissionStatus.Granted;
                    if (!hasPermission)
                    {
                        await Permissions.RequestAsync<Permissions.StorageRead>();
                        hasPermission = await Permissions.CheckStatusAsync<Permissions.StorageRead>() == PermissionStatus.Granted;

                        if (!hasPermission && talrarelConfigurations.CurrentPage != null)
                        {
                            talrarelConfigurations.CurrentPage.DisplayToast("The App requires storage read permission. Please grant the permission and try again", ToastType.Information, "", false);
                        }
                    }
                }
            }
            catch
            {
                hasPermission = false;
            }

            return hasPermission;
        }
    }
}
