/*
 * Shows a horizontally scrolling strip of recorded audio clips next to an action area that records
 * new ones. Tapping the add-new icon swaps it for the recorder. When a recording completes, its
 * file path goes through AddAudio, which builds an item with a play tile and a delete icon and
 * appends it to both Audios and layoutRollStack. Those two lists stay index-aligned, and
 * RemoveAudio depends on that. A single recorder handles both recording and playback, guarded by
 * the shared bIsPlaying flag, and every change to the count is followed by RefreshActionArea and
 * RefreshCount.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelAudioRoll : talrarelStackLayout
    {
        /// <summary>
        /// Holds iconAddNew and audioRecorder; the add and record-complete handlers keep exactly
        /// one of the two visible.
        /// </summary>
        private readonly talrarelStackLayout layoutActionStack = new talrarelStackLayout() { HeightRequest = 100, WidthRequest = 100, BackgroundColor = Color.LightGray };
        /// <summary>
        /// Its children are the item containers, in the same order as Audios, so a position in one
        /// list is the same position in the other.
        /// </summary>
        private readonly talrarelStackLayout layoutRollStack = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Start, Spacing = 1, Padding = new Thickness(1, 0, 0, 0) };
        /// <summary>
        /// Each item's AudioIndex and delete-icon Tag equal its position here; RemoveAudio
        /// renumbers the items after a removed one.
        /// </summary>
        public List<AudioRollItem> Audios { get; } = new List<AudioRollItem>();
        private readonly talrarelLabel counter = new talrarelLabel() { LabelType = LabelTypes.Caption, HorizontalOptions = LayoutOptions.End, IsVisible = true };
        private readonly talrarelIcon iconAddNew = new talrarelIcon("FontAwesome_Pro_Regular.otf") { Icon = IconSet.talrarel_Add_New, IsVisible = true };
        /// <summary>
        /// Used both to record new clips and to play existing ones; AudioFile must be set to the
        /// clip's path before StartPlaying.
        /// </summary>
        private readonly talrarelAudioRecorder audioRecorder = new talrarelAudioRecorder { IsVisible = false };
        /// <summary>
        /// Zero means unlimited; every limit check is written as Count &gt;= MaxAudios &amp;&amp;
        /// MaxAudios != 0.
        /// </summary>
        private int iMaxAudios = 0;
        private IconSet iconDelete = IconSet.md_Delete;
        private bool bHasActionArea = true;
        private bool bAutoHideActionArea = true;
        private bool bHasDeleteIcon = true;
        private bool bHideAddNewIcon = false;
        /// <summary>
        /// True while a clip started from a tile is playing; it is cleared when playback completes
        /// or when a tile tap stops playback.
        /// </summary>
        private bool bIsPlaying = false;

        /// <summary>
        /// Raised after a tile tap has started or stopped playback.
        /// </summary>
        public event System.EventHandler<AudioRollEventArgs> AudioClicked;
        /// <summary>
        /// Raised after the item has already been removed, so the AudioIndex it carries may now
        /// belong to the next item.
        /// </summary>
        public event System.EventHandler<AudioRollEventArgs> DeleteIconClicked;
        public class AudioRollEventArgs : System.EventArgs
        {
            public int AudioIndex { get; internal set; }
        }

        public int MaxAudios
        {
            get { return iMaxAudios; }
            set
            {
                // Invalid values are ignored without error. With 3 clips, 2 is rejected and 5 is
                // accepted. Zero (unlimited) is accepted only while Audios is empty, because it
                // requires Count <= 0.
                if (Audios.Count <= value && value >= 0)
                {
                    iMaxAudios = value;
                    RefreshActionArea();
                    RefreshCount();
                }
            }
        }
        public IconSet DeleteIcon
        {
            get { return iconDelete; }
            set
            {
                iconDelete = value;
                // Updates the items that already exist; items added later copy DeleteIcon in
                // AddAudio.
                for (var i = 0; i < Audios.Count; i++)
                {
                    Audios[i].iconDelete.Icon = value;
                }
            }
        }
        public bool AutoHideActionArea
        {
            get { return bAutoHideActionArea; }
            set
            {
                bAutoHideActionArea = value;
                RefreshActionArea();
            }
        }
        public bool HasActionArea
        {
            get { return bHasActionArea; }
            set
            {
                bHasActionArea = value;
                RefreshActionArea();
            }
        }
        public bool HasDeleteIcon
        {
            get { return bHasDeleteIcon; }
            set
            {
                bHasDeleteIcon = value;
                // Applies to existing items; AddAudio copies HasDeleteIcon onto each new item.
                for (var i = 0; i < Audios.Count; i++)
                {
                    Audios[i].iconDelete.IsVisible = value;
                }
            }
        }
        public bool HideAddNewIcon
        {
            get { return bHideAddNewIcon; }
            set
            {
                bHideAddNewIcon = value;
                // Setting true opens the recorder right away through the add-new handler, which
                // does nothing once the limit is reached. Setting false only stores the flag.
                if (value)
                {
                    AddNewIcon_IconClicked(this, null);
                }
            }
        }
        public bool IsCounterVisible
        {
            get { return counter.IsVisible; }
            set { counter.IsVisible = value; }
        }

        /// <summary>
        /// One clip's data and its visuals: a RelativeLayout holding the play tile and, at its
        /// top-right corner, the delete icon.
        /// </summary>
        public class AudioRollItem
        {
            /// <summary>
            /// Kept equal to the item's position in Audios; RemoveAudio reassigns it when earlier
            /// items are removed.
            /// </summary>
            internal int AudioIndex;
            internal double duration = 0;
            internal double Duration
            {
                get
                {
                    return duration;
                }
                set
                {
                    duration = value;
                    // Adds the seconds to DateTime's minimum value and shows minutes and seconds,
                    // so 75 becomes "01:15". Hours are dropped: 3725 becomes "02:05". A negative
                    // value throws, because the result would fall before the minimum date.
                    IconTileAudio.Text = new System.DateTime().AddSeconds(duration).ToString("mm:ss");
                }
            }
            public string AudioFile = "";
            internal RelativeLayout itemContainer = new RelativeLayout();
            public talrarelIconTile IconTileAudio = new talrarelIconTile
            {
                TileIcon = IconSet.md_Play_Arrow,
                TextPosition = talrarelIconTile.TextPositions.OutsideBelowIcon,
                Text = "00:00",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(1, 0, 1, 0),
                Margin = new Thickness(1, 0, 1, 0)
            };
            internal talrarelIcon iconDelete = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                IconSize = 20,
                IconColor = Color.Red,
                Icon = IconSet.md_Delete,
            };

            /// <summary>
            /// Applies theme defaults only when ApplyTheme is on. Numbers are parsed with the
            /// invariant culture, so "48.5" reads the same on any device locale. Height and width
            /// are copied to the container so it matches the tile.
            /// </summary>
            public AudioRollItem()
            {
                if (talrarelConfigurations.ApplyTheme)
                {
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemBackgroundColor))
                    {
                        IconTileAudio.BackgroundColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ItemBackgroundColor);
                    }
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemHeight))
                    {
                        IconTileAudio.HeightRequest = double.Parse(talrarelStyle.Roll.DefaultValues.ItemHeight, System.Globalization.CultureInfo.InvariantCulture);
                        itemContainer.HeightRequest = IconTileAudio.HeightRequest;
                    }
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemWidth))
                    {
                        IconTileAudio.WidthRequest = double.Parse(talrarelStyle.Roll.DefaultValues.ItemWidth, System.Globalization.CultureInfo.InvariantCulture);
                        itemContainer.WidthRequest = IconTileAudio.WidthRequest;
                    }

                    iconDelete.Padding = 1;

                    if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemIconBackgroundColor))
                    {
                        iconDelete.IconBackgroundColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ItemIconBackgroundColor);
                    }
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemIconColor))
                    {
                        iconDelete.IconColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ItemIconColor);
                    }
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemIconSize))
                    {
                        iconDelete.IconSize = double.Parse(talrarelStyle.Roll.DefaultValues.ItemIconSize, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemIconShape))
                    {
                        iconDelete.IconShape = Util.GetShape(talrarelStyle.Roll.DefaultValues.ItemIconShape);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a row with the action area on the left and the scrollable roll on the right, then
        /// adds a divider and the counter below it.
        /// </summary>
        public talrarelAudioRoll()
        {
            Spacing = 0;

            ScrollView rollContainer = new ScrollView { Orientation = ScrollOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            rollContainer.Content = layoutRollStack;
            if (Device.RuntimePlatform != Device.iOS)
            {
                // On every size change of the roll, scrolls the roll view toward its far end,
                // where new items are appended, so the newest clip comes into view.
                layoutRollStack.SizeChanged += (a, c) => { rollContainer.ScrollToAsync(layoutRollStack.Width + layoutActionStack.Width, 0, true); };
            }

            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.RollAreaBackgroundColor))
                {
                    rollContainer.BackgroundColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.RollAreaBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor))
                {
                    layoutActionStack.BackgroundColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaHeight))
                {
                    layoutActionStack.HeightRequest = double.Parse(talrarelStyle.Roll.DefaultValues.ActionAreaHeight, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaWidth))
                {
                    layoutActionStack.WidthRequest = double.Parse(talrarelStyle.Roll.DefaultValues.ActionAreaWidth, System.Globalization.CultureInfo.InvariantCulture);
                }
                // Assigned through the property so that RefreshActionArea runs. MaxAudios is still
                // 0 here, so the area is shown with its normal colour.
                AutoHideActionArea = talrarelStyle.Roll.DefaultValues.AutoHideActionArea;
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconSize))
                {
                    iconAddNew.IconSize = double.Parse(talrarelStyle.Roll.DefaultValues.ActionAreaIconSize, System.Globalization.CultureInfo.InvariantCulture);
                    // The recorder's tile takes the same size, colour, background and shape as the
                    // add-new icon, so the two look alike when they swap.
                    audioRecorder.IconTileAudio.IconSize = double.Parse(talrarelStyle.Roll.DefaultValues.ActionAreaIconSize, System.Globalization.CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconColor))
                {
                    iconAddNew.IconColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ActionAreaIconColor);
                    audioRecorder.IconTileAudio.IconColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ActionAreaIconColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor))
                {
                    iconAddNew.IconBackgroundColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor);
                    audioRecorder.IconTileAudio.BackgroundColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconShape))
                {
                    iconAddNew.IconShape = Util.GetShape(talrarelStyle.Roll.DefaultValues.ActionAreaIconShape);
                    audioRecorder.IconTileAudio.TileShape = Util.GetShape(talrarelStyle.Roll.DefaultValues.ActionAreaIconShape);
                }
            }

            talrarelStackLayout rowContainer = new talrarelStackLayout { BackgroundColor = Color.Transparent, Spacing = 0, Padding = 0, Orientation = StackOrientation.Horizontal };
            rowContainer.Children.Add(layoutActionStack);
            rowContainer.Children.Add(rollContainer);
            Children.Add(rowContainer);

            // Styled like an inactive input border: the caption colour, with the border weight as
            // its height.
            talrarelBoxView div = new talrarelBoxView { DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider, Margin = 0 };
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Text.Caption.TextColor))
                {
                    div.Color = Util.GetColor(talrarelStyle.Text.Caption.TextColor);
                }
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.InactiveBorderWeight))
                {
                    div.HeightRequest = double.Parse(talrarelStyle.Input.DefaultValues.InactiveBorderWeight, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            Children.Add(div);
            Children.Add(counter);

            layoutActionStack.Children.Add(iconAddNew);
            layoutActionStack.Children.Add(audioRecorder);
            iconAddNew.VerticalOptions = LayoutOptions.CenterAndExpand;
            iconAddNew.HorizontalOptions = LayoutOptions.CenterAndExpand;
            // Recording completion brings back the add-new icon; playback completion resets the
            // play icons on the tiles.
            iconAddNew.IconClicked += AddNewIcon_IconClicked;
            audioRecorder.OnRecordingComplete += AudioRecorder_OnRecordingComplete;
            audioRecorder.OnPlayingComplete += AudioRecorder_OnPlayingComplete;
        }

        /// <summary>
        /// Does nothing at the limit. Otherwise it stops any recording or playback on the shared
        /// recorder and clears its file, so the next recording starts empty. Then it swaps the
        /// add-new icon for the recorder.
        /// </summary>
        private void AddNewIcon_IconClicked(object sender, System.EventArgs e)
        {
            if (Audios.Count >= MaxAudios && MaxAudios != 0) { return; }
            if (audioRecorder.IsRecording)
            {
                audioRecorder.StopRecording();
            }
            if (audioRecorder.IsPlaying)
            {
                audioRecorder.StopPlaying();
            }
            audioRecorder.AudioFile = "";
            iconAddNew.IsVisible = false;
            audioRecorder.IsVisible = true;
        }

        private void AudioRecorder_OnRecordingComplete(object sender, System.EventArgs e)
        {
            // The path is read before it is cleared. An empty path restores the add-new icon but
            // adds no item.
            var AudioFile = audioRecorder.AudioFile;
            audioRecorder.AudioFile = "";
            audioRecorder.IsVisible = false;
            iconAddNew.IsVisible = true;
            if(!string.IsNullOrWhiteSpace(AudioFile)) { AddAudio(AudioFile); }
        }

        /// <summary>
        /// Every tile is reset to the play icon, because only one clip plays at a time and this
        /// handler does not know which one.
        /// </summary>
        private void AudioRecorder_OnPlayingComplete(object sender, System.EventArgs e)
        {
            bIsPlaying = false;
            for (int i = 0; i < Audios.Count; i++)
            {
                Audios[i].IconTileAudio.TileIcon = IconSet.md_Play_Arrow;
            }
        }

        /// <summary>
        /// Each item passes through the limit check, so items beyond MaxAudios are dropped
        /// silently.
        /// </summary>
        public void AddAudios(List<AudioRollItem> AudioList)
        {
            foreach(AudioRollItem audioItem in AudioList)
            {
                AddAudio(audioItem);
            }
        }

        public void AddAudio(string audioFile)
        {
            // Checked here as well, so no item is built and no duration is read once the roll is
            // full.
            if (Audios.Count >= MaxAudios && MaxAudios != 0) { return; }
            AudioRollItem audioRollItem = new AudioRollItem { AudioFile = audioFile, Duration = talrarelAudioRecorder.GetDuration(audioFile) };
            AddAudio(audioRollItem);
        }

        /// <summary>
        /// Styles the tile, lays out the item, appends it, and wires its handlers. Unlike the
        /// constructors, these style reads are not gated by ApplyTheme.
        /// </summary>
        public void AddAudio(AudioRollItem audioRollItem)
        {
            if (Audios.Count >= MaxAudios && MaxAudios != 0) { return; }

            // Create RollItem
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconSize))
            {
                audioRollItem.IconTileAudio.IconSize = double.Parse(talrarelStyle.Roll.DefaultValues.ActionAreaIconSize, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconColor))
            {
                audioRollItem.IconTileAudio.IconColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ActionAreaIconColor);
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor))
            {
                audioRollItem.IconTileAudio.BackgroundColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor);
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconShape))
            {
                audioRollItem.IconTileAudio.TileShape = Util.GetShape(talrarelStyle.Roll.DefaultValues.ActionAreaIconShape);
            }
            if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemBackgroundColor))
            {
                audioRollItem.itemContainer.BackgroundColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ItemBackgroundColor);
            }

            audioRollItem.itemContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            audioRollItem.itemContainer.VerticalOptions = LayoutOptions.FillAndExpand;
            // Centres the tile in its container: x is half the parent's width minus half the
            // tile's measured width. A 100-wide container with a 60-wide tile gives x = 20.
            audioRollItem.itemContainer.Children.Add(audioRollItem.IconTileAudio,
                Constraint.RelativeToParent((parent) => parent.Width / 2 - (audioRollItem.IconTileAudio.Measure(parent.Width, parent.Height).Request.Width) / 2),
                Constraint.RelativeToParent((parent) => parent.Height / 2 - (audioRollItem.IconTileAudio.Measure(parent.Width, parent.Height).Request.Height) / 2));

            Audios.Add(audioRollItem);
            // The item was just appended, so Count - 1 is its position in both Audios and
            // layoutRollStack.
            audioRollItem.AudioIndex = Audios.Count - 1;
            audioRollItem.IconTileAudio.Tag = (Audios.Count - 1).ToString();

            // The file is set first because StartPlaying uses it. A tile showing Stop while
            // bIsPlaying is true is the clip that is playing. If A is playing and B is tapped, A
            // stops, all icons reset, and B starts. Tapping A again only stops it.
            audioRollItem.IconTileAudio.TileClicked += (o, e) =>
            {
                audioRecorder.AudioFile = audioRollItem.AudioFile;
                bool bWasThisPlaying = bIsPlaying && audioRollItem.IconTileAudio.TileIcon == IconSet.md_Stop;
                if (bIsPlaying)
                {
                    bIsPlaying = false;
                    audioRecorder.StopPlaying();
                    AudioRecorder_OnPlayingComplete(this, System.EventArgs.Empty);
                }
                if (!bWasThisPlaying)
                {
                    bIsPlaying = true;
                    audioRecorder.StartPlaying();
                    audioRollItem.IconTileAudio.TileIcon = IconSet.md_Stop;
                }

                // Uses AudioIndex rather than a captured number, so the index is still correct
                // after earlier items are removed.
                AudioRollEventArgs eventArgs = new AudioRollEventArgs { AudioIndex = audioRollItem.AudioIndex };
                AudioClicked?.Invoke(this, eventArgs);
            };

            audioRollItem.iconDelete.Icon = DeleteIcon;
            audioRollItem.iconDelete.Tag = (Audios.Count - 1).ToString();
            // Reads the Tag when the icon is clicked, because RemoveAudio renumbers it. With items
            // 0, 1 and 2, deleting 0 changes the former item 2's Tag to "1", and a later click
            // removes the right entry.
            audioRollItem.iconDelete.IconClicked += (a, c) =>
            {
                AudioRollEventArgs eventArgs = new AudioRollEventArgs { AudioIndex = int.Parse(audioRollItem.iconDelete.Tag) };
                RemoveAudio(eventArgs.AudioIndex);
                DeleteIconClicked?.Invoke(this, eventArgs);
            };
            audioRollItem.iconDelete.IsVisible = HasDeleteIcon;
            // Places the delete icon at the container's top-right corner: x is the container's
            // width minus the icon size, and y is 0.
            audioRollItem.itemContainer.Children.Add(audioRollItem.iconDelete,
                Constraint.RelativeToParent((parent) => audioRollItem.itemContainer.Width - audioRollItem.iconDelete.IconSize),
                Constraint.RelativeToParent((parent) => 0));
            layoutRollStack.Children.Add(audioRollItem.itemContainer);
            RefreshActionArea();
            RefreshCount();
        }

        /// <summary>
        /// Shows "count/limit" when a limit is set, such as "2/5", and just the count, such as "2",
        /// when the roll is unlimited.
        /// </summary>
        public void RefreshCount()
        {
            if (MaxAudios > 0)
            {
                counter.Text = Audios.Count.ToString() + "/" + MaxAudios.ToString();
            }
            else
            {
                counter.Text = Audios.Count.ToString();
            }
        }

        /// <summary>
        /// At the limit, the area uses the disabled colour and is hidden if AutoHideActionArea is
        /// set. Below the limit, it uses the normal colour and is shown. With HasActionArea false,
        /// it is always hidden.
        /// </summary>
        public void RefreshActionArea()
        {
            if (HasActionArea)
            {
                if (Audios.Count >= MaxAudios && MaxAudios != 0)
                {
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaDisabledBackgroundColor))
                    {
                        layoutActionStack.BackgroundColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ActionAreaDisabledBackgroundColor);
                    }
                    layoutActionStack.IsVisible = !AutoHideActionArea;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor))
                    {
                        layoutActionStack.BackgroundColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor);
                    }
                    layoutActionStack.IsVisible = true;
                }
            }
            else
            {
                layoutActionStack.IsVisible = false;
            }
        }

        public void RemoveAudio(int audioIndex)
        {
            // Indexes outside the list are ignored, including any index when the list is empty.
            if (audioIndex < 0 || audioIndex > Audios.Count - 1) { return; }
            var file = Audios[audioIndex].AudioFile;
            // Deletes the clip's file on disk through the platform IFileSystem service before the
            // item is dropped from the roll.
            DependencyService.Get<IFileSystem>().DeleteFile(file);
            // The shrink animation is started but not awaited, so the item's container is removed
            // straight away.
            Audios[audioIndex].IconTileAudio.ScaleTo(0.1, 250, Easing.Linear);
            Audios.RemoveAt(audioIndex);
            // The same index is valid here because layoutRollStack's children follow the order of
            // Audios.
            layoutRollStack.Children.RemoveAt(audioIndex);
            // Only the items after the removed one shift down by one. Their AudioIndex and delete
            // Tag are updated so that later taps and deletions address the right item.
            for (int i = audioIndex; i < Audios.Count; i++)
            {
                Audios[i].AudioIndex = i;
                Audios[i].iconDelete.Tag = i.ToString();
            }
            RefreshActionArea();
            RefreshCount();
        }
    }
}
