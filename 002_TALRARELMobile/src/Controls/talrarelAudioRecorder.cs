/*
 * Turns a platform IAudioRecorder from DependencyService into a single tap-driven tile that
 * records and then plays back one clip. iMode runs a state machine: 0 cleared, 1 ready to record,
 * 2 recording, 3 ready to play, 4 playing. Each tap moves to the next mode and starts or stops the
 * recorder. The recorder's PropertyChanged events update the tile's "position/limit" text, copy
 * its state into this control's read-only properties and return to mode 3 when playback reaches
 * the end. MaxDuration is in milliseconds, while Duration and CurrentPosition are added to
 * DateTime.MinValue as seconds to print mm:ss.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelAudioRecorder : talrarelStackLayout, INotifyPropertyChanged
    {
        public talrarelIconTile IconTileAudio { get; set; }

        public event EventHandler OnRecordingComplete;
        public event EventHandler OnPlayingComplete;

        readonly IAudioRecorder audioRecorder;
        /// <summary>
        /// True once a playing-only update has arrived; the end-of-clip check uses it to stop
        /// playback, but not when a recording has just finished.
        /// </summary>
        bool bHasPlayed;
        /// <summary>
        /// A non-blank value selects mode 3 and shows zero against the clip length, e.g.
        /// "00:00/00:45" for a 45-second clip; a blank value selects mode 0, and the simulated tap
        /// moves that on to mode 1 with the record icon and "00:00". With the tile disabled only
        /// iMode changes.
        /// </summary>
        public string AudioFile
        {
            get
            {
                if (audioRecorder == null)
                {
                    return "";
                }
                else
                {
                    return audioRecorder.AudioFile;
                }
            }

            set
            {
                if (audioRecorder != null)
                {
                    audioRecorder.AudioFile = value;
                    iMode = string.IsNullOrWhiteSpace(audioRecorder.AudioFile) ? 0 : 3;
                    if (IconTileAudio != null && IconTileAudio.IsEnabled)
                    {
                        if (iMode == 0)
                        {
                            // A null EventArgs marks an internal call; TileClicked uses it to
                            // avoid starting a recording or playback.
                            IconTileAudio_TileClicked(this, null);
                        }
                        else
                        {
                            IconTileAudio.TileIcon = Utils.IconSet.md_Play_Arrow;
                            IconTileAudio.Text = DateTime.MinValue.ToString("mm:ss") + "/" + DateTime.MinValue.AddSeconds(audioRecorder.Duration).ToString("mm:ss");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Behaves like AudioFile but works on the recorder's string form of the audio.
        /// </summary>
        public string AudioString
        {
            get
            {
                if (audioRecorder == null)
                {
                    return "";
                }
                else
                {
                    return audioRecorder.AudioString;
                }
            }

            set
            {
                if (audioRecorder != null)
                {
                    audioRecorder.AudioString = value;
                    iMode = string.IsNullOrWhiteSpace(audioRecorder.AudioString) ? 0 : 3;
                    if (IconTileAudio != null && IconTileAudio.IsEnabled)
                    {
                        if (iMode == 0)
                        {
                            IconTileAudio_TileClicked(this, null);
                        }
                        else
                        {
                            IconTileAudio.TileIcon = Utils.IconSet.md_Play_Arrow;
                            IconTileAudio.Text = DateTime.MinValue.ToString("mm:ss") + "/" + DateTime.MinValue.AddSeconds(audioRecorder.Duration).ToString("mm:ss");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copied from the recorder on each PropertyChanged; in seconds, like Duration below.
        /// </summary>
        public double CurrentPosition { get; private set; }
        public double Duration { get; private set; }
        /// <summary>
        /// In milliseconds; it reads 0 when no recorder was resolved.
        /// </summary>
        public double MaxDuration
        {
            set
            {
                if (audioRecorder != null)
                {
                    audioRecorder.MaxDuration = value;
                }
            }
            get
            {
                if (audioRecorder == null)
                {
                    return 0;
                }
                else
                {
                    return audioRecorder.MaxDuration;
                }
            }
        }

        public bool IsRecording { get; private set; }
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Starts at 1, so the first tap records.
        /// </summary>
        int iMode = 1;
        public talrarelAudioRecorder()
        {
            audioRecorder = DependencyService.Get<IAudioRecorder>();
            audioRecorder.PropertyChanged += AudioRecorder_PropertyChanged;
            // 120000 ms is two minutes, shown as "02:00" in the recording text.
            MaxDuration = 120000;

            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;

            IconTileAudio = new talrarelIconTile
            {
                TileIcon = Utils.IconSet.md_Fiber_Manual_Record,
                TextPosition = talrarelIconTile.TextPositions.OutsideBelowIcon,
                Text = "00:00",

                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            IconTileAudio.Padding = new Thickness(0, IconTileAudio.TextSize, 0, 0);
            IconTileAudio.TileClicked += IconTileAudio_TileClicked;

            Children.Add(IconTileAudio);
        }

        /// <summary>
        /// A recording-only update selects mode 2 and shows position against MaxDuration; a
        /// playing-only update selects mode 4 and shows position against Duration. For example,
        /// playing a 30-second clip until CurrentPosition reaches 30 resets the tile to play and
        /// "00:00/00:30", then stops playback.
        /// </summary>
        void AudioRecorder_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (audioRecorder.IsRecording && !audioRecorder.IsPlaying)
            {
                bHasPlayed = false;
                iMode = 2;
                IconTileAudio.Text = DateTime.MinValue.AddSeconds(audioRecorder.CurrentPosition).ToString("mm:ss") + "/" + DateTime.MinValue.AddMilliseconds(MaxDuration).ToString("mm:ss");
            }
            else if (!audioRecorder.IsRecording && audioRecorder.IsPlaying)
            {
                bHasPlayed = true;
                iMode = 4;
                IconTileAudio.Text = DateTime.MinValue.AddSeconds(audioRecorder.CurrentPosition).ToString("mm:ss") + "/" + DateTime.MinValue.AddSeconds(audioRecorder.Duration).ToString("mm:ss");
            }

            // Duration > 0 keeps this from firing before any clip length is known, when position
            // and duration are both 0.
            if (audioRecorder.CurrentPosition >= audioRecorder.Duration && audioRecorder.Duration > 0)
            {
                iMode = 3;
                IconTileAudio.TileIcon = Utils.IconSet.md_Play_Arrow;
                IconTileAudio.Text = DateTime.MinValue.ToString("mm:ss") + "/" + DateTime.MinValue.AddSeconds(audioRecorder.Duration).ToString("mm:ss");
                if (bHasPlayed)
                {
                    StopPlaying();
                }
                // Cleared so later updates past the end do not call StopPlaying again.
                bHasPlayed = false;
            }

            // These are plain auto-properties, so copying them raises no change notification of
            // its own.
            if (CurrentPosition != audioRecorder.CurrentPosition)
            {
                CurrentPosition = audioRecorder.CurrentPosition;
            }

            if (Duration != audioRecorder.Duration)
            {
                Duration = audioRecorder.Duration;
            }

            if (IsRecording != audioRecorder.IsRecording)
            {
                IsRecording = audioRecorder.IsRecording;
            }

            if (IsPlaying != audioRecorder.IsPlaying)
            {
                IsPlaying = audioRecorder.IsPlaying;
            }
        }
        /// <summary>
        /// Each mode sets the icon and text for the next one: 1 to 2 records, 2 to 3 stops
        /// recording, 3 to 4 plays and 4 to 3 stops playing. Starting needs a real tap with
        /// non-null EventArgs; with null it only changes the display.
        /// </summary>
        void IconTileAudio_TileClicked(object sender, EventArgs e)
        {
            switch (iMode)
            {
                case 0:
                    iMode = 1;
                    IconTileAudio.TileIcon = Utils.IconSet.md_Fiber_Manual_Record;
                    IconTileAudio.Text = "00:00";
                    break;

                case 1:
                    iMode = 2;
                    IconTileAudio.TileIcon = Utils.IconSet.md_Stop;
                    IconTileAudio.Text = DateTime.MinValue.ToString("mm:ss") + "/" + DateTime.MinValue.AddMilliseconds(MaxDuration).ToString("mm:ss");
                    if (e != null)
                    {
                        StartRecording();
                    }
                    break;

                case 2:
                    iMode = 3;
                    IconTileAudio.TileIcon = Utils.IconSet.md_Play_Arrow;
                    IconTileAudio.Text = DateTime.MinValue.ToString("mm:ss") + "/" + DateTime.MinValue.AddSeconds(audioRecorder.Duration).ToString("mm:ss");
                    StopRecording();
                    break;

                case 3:
                    iMode = 4;
                    IconTileAudio.TileIcon = Utils.IconSet.md_Stop;
                    IconTileAudio.Text = DateTime.MinValue.ToString("mm:ss") + "/" + DateTime.MinValue.AddSeconds(audioRecorder.Duration).ToString("mm:ss");
                    if (e != null)
                    {
                        StartPlaying();
                    }
                    break;

                case 4:
                    iMode = 3;
                    IconTileAudio.TileIcon = Utils.IconSet.md_Play_Arrow;
                    IconTileAudio.Text = DateTime.MinValue.ToString("mm:ss") + "/" + DateTime.MinValue.AddSeconds(audioRecorder.Duration).ToString("mm:ss");
                    StopPlaying();
                    break;
            }
        }

        public void StartRecording()
        {
            audioRecorder.StartRecording();
        }
        public void StopRecording()
        {
            audioRecorder.StopRecording();
            // Raised with null args after every stop, including the automatic stop at the end of
            // playback.
            OnRecordingComplete?.Invoke(this, null);
        }
        public void StartPlaying()
        {
            audioRecorder.StartPlaying();
        }
        public void StopPlaying()
        {
            audioRecorder.StopPlaying();
            OnPlayingComplete?.Invoke(this, null);
        }

        /// <summary>
        /// Resolves its own recorder instance, so it works without a control; it returns 0 when no
        /// IAudioRecorder is registered.
        /// </summary>
        public static double GetDuration(string audioFile)
        {
            IAudioRecorder audioRecorder = DependencyService.Get<IAudioRecorder>();
            if (audioRecorder != null)
            {
                return audioRecorder.GetDuration(audioFile);
            }
            return 0;
        }
    }
}
