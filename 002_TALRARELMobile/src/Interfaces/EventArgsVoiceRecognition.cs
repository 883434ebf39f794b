/*
 * Event arguments carrying a piece of recognized text and a flag marking whether that text is
 * final; the constructor sets both.
 */
using System;

namespace TALRAREL.Mobile.Interfaces
{
    public class EventArgsVoiceRecognition : EventArgs
    {
        public EventArgsVoiceRecognition(string text, bool isFinal)
        {
            Text = text;
            IsFinal = isFinal;
        }

        public string Text { get; set; }

        public bool IsFinal { get; set; }
    }
}
