// Device side (the person speaking to the phone, driven by the device runner or a test):
//   talrarelSpeechRecognizer.IsWaiting          : true while the recogniser listens.
//   talrarelSpeechRecognizer.Speak(string text) : the person says text; the listening recogniser gives it as its
//                                                 final result and stops listening (end of speech).
using System;
using System.ComponentModel;
using Android;
using Android.Content.PM;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(TALRAREL.Mobile.Droid.Services.talrarelSpeechRecognizer))]
namespace TALRAREL.Mobile.Droid.Services
{
    /// <summary>
    /// The speech recogniser behind talrarelSpeechToText: needs the RECORD_AUDIO permission, listens until
    /// the end of speech or Stop, and gives the recognised text.
    /// </summary>
    public class talrarelSpeechRecognizer : ISpeechToText
    {
        /// <summary>
        /// Matches this request's answer in PermissionResult; results for other codes are ignored.
        /// </summary>
        const int RecordAudioRequestCode = 1002;
        /// <summary>
        /// At most one recogniser is listening; a later Start replaces it.
        /// </summary>
        static talrarelSpeechRecognizer listening;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<EventArgsVoiceRecognition> TextChanged;

        public bool IsMicrophoneAvailable { get; private set; }
        public bool IsListening { get; private set; }

        public static bool IsWaiting => listening != null;

        public static void Speak(string text)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Read once, since Stop may clear the static at any time.
                var recognizer = listening;
                if (recognizer == null)
                    return;
                // The same text is raised twice, with false then true, then listening stops as at
                // the end of speech.
                recognizer.TextChanged?.Invoke(recognizer, new EventArgsVoiceRecognition(text, false));
                recognizer.TextChanged?.Invoke(recognizer, new EventArgsVoiceRecognition(text, true));
                recognizer.Stop();
            });
        }

        /// <summary>
        /// Checks the RECORD_AUDIO permission, asking the person for it when it is not granted yet.
        /// </summary>
        public void CheckPermission()
        {
            // Only the main activity raises PermissionResult. Under any other activity nothing
            // happens and IsMicrophoneAvailable keeps its value.
            var activity = talrarelCurrentActivity.Current.Activity as talrarelMainActivity;
            if (activity == null)
                return;
            if (activity.CheckSelfPermission(Manifest.Permission.RecordAudio) == Permission.Granted)
            {
                SetMicrophoneAvailable(true);
                return;
            }
            // Declared before it is assigned so the handler can unsubscribe itself after the first
            // matching answer.
            EventHandler<PermissionResultEventArgs> handler = null;
            handler = (sender, e) =>
            {
                if (e.RequestCode != RecordAudioRequestCode)
                    return;
                activity.PermissionResult -= handler;
                // Only one permission was requested, so its result is at index 0.
                SetMicrophoneAvailable(e.GrantResults[0] == Permission.Granted);
            };
            activity.PermissionResult += handler;
            activity.RequestPermissions(new[] { Manifest.Permission.RecordAudio }, RecordAudioRequestCode);
        }

        public void Start()
        {
            // CheckPermission must have granted the microphone first. A second Start while
            // listening does nothing.
            if (!IsMicrophoneAvailable || IsListening)
                return;
            listening = this;
            IsListening = true;
            OnChanged(nameof(IsListening));
        }

        public void Stop()
        {
            if (!IsListening)
                return;
            listening = null;
            IsListening = false;
            OnChanged(nameof(IsListening));
        }

        void SetMicrophoneAvailable(bool available)
        {
            IsMicrophoneAvailable = available;
            OnChanged(nameof(IsMicrophoneAvailable));
        }

        void OnChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
