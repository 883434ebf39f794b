using System;
namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Value changed event arguments.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The new value holder.
        /// </summary>
        internal string nValue = "";

        /// <summary>
        /// The old value holder.
        /// </summary>
        internal string oValue = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="TALRAREL.Mobile.Controls.ValueChangedEventArgs"/> class.
        /// </summary>
        public ValueChangedEventArgs()
        {
        }

        /// <summary>
        /// Gets the new value.
        /// </summary>
        /// <value>The new value.</value>
        public string NewValue
        {
            // Only code in this assembly can set nValue, since the property has no setter; until
            // then this returns an empty string rather than null.
            get { return nValue; }
        }

        /// <summary>
        /// Gets the old value.
        /// </summary>
        /// <value>The old value.</value>
        public string OldValue
        {
            // Same rule as NewValue: oValue stays empty unless this assembly assigns it.
            get { return oValue; }
        }
    }
}
