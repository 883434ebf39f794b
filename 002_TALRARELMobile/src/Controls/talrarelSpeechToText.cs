using System;
using System.ComponentModel;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Speech to text for the voice assistant. The microphone and the recogniser are the platform's
    /// ISpeechToText (registered with DependencyService); this class relays its state and its final
    /// results, and tells when listening has stopped.
    /// </summary>
    public class talrarelSpeechToText : ISpeechToText
    {
        /// <summary>
        /// This is null when no platform ISpeechToText is registered. Every member guards against
        /// that, so the class reports no microphone instead of throwing.
        /// </summary>
        readonly ISpeechToText recognizer;

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with each final result of the recogniser (partial results are not relayed).
        /// </summary>
        public event EventHandler<EventArgsVoiceRecognition> TextChanged;

        /// <summary>
        /// Raised when the recogniser stops listening (end of speech, error, or Stop).
        /// </summary>
        public event EventHandler ListeningStopped;
        #endregion

        #region Properties
        public bool IsMicrophoneAvailable => recognizer != null && recognizer.IsMicrophoneAvailable;

        public bool IsListening => recognizer != null && recognizer.IsListening;
        #endregion

        public talrarelSpeechToText()
        {
            recognizer = DependencyService.Get<ISpeechToText>();
            if (recognizer != null)
            {
                recognizer.PropertyChanged += Recognizer_PropertyChanged;
                recognizer.TextChanged += Recognizer_TextChanged;
            }
        }

        #region Methods
        public void CheckPermission()
        {
            // With no recogniser, this only raises a change of IsMicrophoneAvailable, so listeners
            // re-read it and get false.
            if (recognizer == null)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMicrophoneAvailable)));
            else
                recognizer.CheckPermission();
        }

        /// <summary>
        /// Starts listening; without a microphone (yet), asks for it first.
        /// </summary>
        public void Start()
        {
            // Asking for permission does not start listening. The caller has to call Start again
            // once IsMicrophoneAvailable turns true.
            if (!IsMicrophoneAvailable)
                CheckPermission();
            else if (!recognizer.IsListening)
                recognizer.Start();
        }

        public void Stop()
        {
            if (IsListening)
                recognizer.Stop();
        }

        private void Recognizer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every change is forwarded under the same name. ListeningStopped is raised after
            // that, so handlers already see IsListening as false.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
            if (e.PropertyName == nameof(IsListening) && !recognizer.IsListening)
                ListeningStopped?.Invoke(this, EventArgs.Empty);
        }

        private void Recognizer_TextChanged(object sender, EventArgsVoiceRecognition e)
        {
            // Partial, empty and whitespace-only results are dropped, so each TextChanged carries
            // one finished phrase.
            if (e != null && e.IsFinal && !string.IsNullOrWhiteSpace(e.Text))
                TextChanged?.Invoke(this, e);
        }
        #endregion
    }
}
