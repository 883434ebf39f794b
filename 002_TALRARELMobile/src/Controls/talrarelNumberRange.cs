/*
 * A numeric range input made of two number entries laid side by side, checking each value against
 * a shared minimum and maximum and checking that the first value does not exceed the second. When
 * an entry's value changes, its handler does one of two things. If the internal
 * valueChangedEventHandler is attached, it only forwards the change. Otherwise it parses and
 * range-checks that side and then calls CompareNumbers, which rebuilds errorMessages and sets
 * inputValue. The validity flags and values for each side persist between edits, so each recheck
 * uses the other entry's last result.
 */
using System;
using System.Collections.Generic;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using static TALRAREL.Mobile.Controls.talrarelEntry;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelNumberRange : talrarelBaseInput
    {
        #region Variables

        /// <summary>
        /// entryFrom holds the lower end of the range and entryTo the upper end.
        /// </summary>
        talrarelEntry entryFrom, entryTo;
        /// <summary>
        /// Both flags start false, so until an entry reports a change its side counts as not a
        /// number.
        /// </summary>
        bool firstValid, secondValid;
        double firstValue, secondValue;
        double fontSize;
        string fontFamily;

        #endregion

        #region Properties

        /// <summary>
        /// Reads only entryFrom, relying on the setter keeping both entries in step.
        /// </summary>
        public bool IsEnabled
        {
            get { return entryFrom.IsEnabled; }
            set {
                entryFrom.IsEnabled = value;
                entryTo.IsEnabled = value;
            }
        }

        /// <summary>
        /// Reads the limit from entryFrom only; the setter writes it to both entries.
        /// </summary>
        public new double MinValue
        {
            get
            {
                return entryFrom.MinValue;
            }
            set
            {
                entryFrom.MinValue = value;
                entryTo.MinValue = value;
            }
        }

        public new double MaxValue
        {
            get
            {
                return entryFrom.MaxValue;
            }
            set
            {
                entryFrom.MaxValue = value;
                entryTo.MaxValue = value;
            }
        }

        /// <summary>
        /// The change callback forwards to the CLR setter, so a bound value reaches both entries.
        /// </summary>
        public static new readonly BindableProperty MinValueProperty =
            BindableProperty.Create("MinValue", typeof(double), typeof(talrarelNumberRange), defaultBindingMode: BindingMode.TwoWay, defaultValue: 0.0,
                propertyChanged: (bindable, oldValue, newValue) => ((talrarelNumberRange)bindable).MinValue = (double)newValue);

        public static new readonly BindableProperty MaxValueProperty =
            BindableProperty.Create("MaxValue", typeof(double), typeof(talrarelNumberRange), defaultBindingMode: BindingMode.TwoWay, defaultValue: 0.0,
                propertyChanged: (bindable, oldValue, newValue) => ((talrarelNumberRange)bindable).MaxValue = (double)newValue);

        public string TextFrom
        {
            get { return entryFrom.Text; }
            set { entryFrom.Text = value; }
        }

        public string TextTo
        {
            get { return entryTo.Text; }
            set { entryTo.Text = value; }
        }

        /// <summary>
        /// Write-only; the placeholder is read back only through the entry itself.
        /// </summary>
        public string PlaceholderFrom
        {
            set { entryFrom.Placeholder = value; }
        }

        public string PlaceholderTo
        {
            set { entryTo.Placeholder = value; }
        }

        /// <summary>
        /// The value is cached here, so the getter returns the last value set rather than reading
        /// either entry.
        /// </summary>
        public double FontSize
        {
            get
            {
                return fontSize;
            }

            set
            {
                fontSize = value;
                entryFrom.FontSize = fontSize;
                entryTo.FontSize = fontSize;
            }
        }

        public string FontFamily
        {
            get
            {
                return fontFamily;
            }

            set
            {
                fontFamily = value;
                entryFrom.FontFamily = fontFamily;
                entryTo.FontFamily = fontFamily;
            }
        }

        public string TextFromAccessibilityID
        {
            get { return entryFrom.AccessibilityID; }
            set { entryFrom.AccessibilityID = value; }
        }

        public string TextToAccessibilityID
        {
            get { return entryTo.AccessibilityID; }
            set { entryTo.AccessibilityID = value; }
        }

        #endregion

        /// <summary>
        /// Recomputed from scratch by every CompareNumbers call.
        /// </summary>
        bool isValid = true;
        /// <summary>
        /// Messages are kept per side across edits, so a range error on one entry is still reported
        /// while the other entry is being edited.
        /// </summary>
        List<string> fromErrorMsgList = new List<string>();
        List<string> toErrorMsgList = new List<string>();
        /// <summary>
        /// When set, entry changes are passed on unvalidated and none of the checks below run.
        /// </summary>
        internal event EventHandler valueChangedEventHandler;

        public talrarelNumberRange()
        {
            entryFrom = new talrarelEntry();
            entryFrom.InputType = talrarelInputType.Number;
            entryFrom.MinValue = MinValue;
            entryFrom.MaxValue = MaxValue;
            entryFrom.CaptionWidth = 0;
            entryFrom.ValueChanged += EntryFrom_ValueChanged;

            entryTo = new talrarelEntry();
            entryTo.InputType = talrarelInputType.Number;
            // MinValue reads entryFrom here, so this copies the from entry's current limit into
            // the to entry.
            entryTo.MinValue = MinValue;
            entryTo.MaxValue = MaxValue;
            entryTo.CaptionWidth = 0;
            entryTo.ValueChanged += EntryTo_ValueChanged;

            // The order matters because Children[0] and Children[1] are addressed by index below.
            input.Children.Add(entryFrom);
            input.Children.Add(entryTo);
            input.Orientation = StackOrientation.Horizontal;
            input.Children[0].HorizontalOptions = LayoutOptions.FillAndExpand;
            input.Children[1].HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        private void EntryFrom_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (valueChangedEventHandler != null)
            {
                valueChangedEventHandler(this,e);
            }
            else
            {
                // Text that fails to parse, including empty text, leaves firstValid false and
                // firstValue 0.
                firstValid = Double.TryParse(e.NewValue, out firstValue);
                if (firstValid)
                {
                    // Example: with MinValue 0 and MaxValue 100, "150" parses but fails here, so
                    // the entry turns red and gets a range message.
                    firstValid = IsValueWithinRange(firstValue);
                    if (!firstValid)
                    {
                        isValid = false;
                        // Clearing first keeps a single range message no matter how many times the
                        // value fails.
                        fromErrorMsgList.Clear();
                        fromErrorMsgList.Add($"First value is not within the range: {MinValue} to {MaxValue}");
                        entryFrom.TextColor = Color.Red;
                    }
                    else
                    {
                        entryFrom.TextColor = Color.Default;
                    }
                }

                // Runs even when this side failed, so errorMessages and inputValue always reflect
                // both entries.
                CompareNumbers();
            }
            
        }
        private void EntryTo_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (valueChangedEventHandler != null)
            {
                valueChangedEventHandler(this, e);
            }
            else
            {
                secondValid = Double.TryParse(e.NewValue, out secondValue);
                if (secondValid)
                {
                    secondValid = IsValueWithinRange(secondValue);
                    if (!secondValid)
                    {
                        isValid = false;
                        toErrorMsgList.Clear();
                        toErrorMsgList.Add($"Second value is not within the range: {MinValue} to {MaxValue}");
                        entryTo.TextColor = Color.Red;
                    }
                    else
                    {
                        entryTo.TextColor = Color.Default;
                    }
                }

                CompareNumbers();
            }
            
        }

        /// <summary>
        /// Example: from "10" and to "5", both in range, turns both entries red, adds the "greater
        /// than" message and sets inputValue to "~INVALID~". From "2" and to "8" sets inputValue to
        /// "2,8".
        /// </summary>
        private void CompareNumbers()
        {
            // errorMessages is rebuilt in full on each call, never appended to across calls.
            errorMessages.Clear();
            isValid = true;

            if (!firstValid)
            {
                // "Not a number" is added only when no range message is already recorded for this
                // side.
                if (fromErrorMsgList.Count == 0)
                {
                    fromErrorMsgList.Add("First value is not a number.");
                }

                foreach(string msg in fromErrorMsgList)
                {
                    errorMessages.Add(msg);
                    isValid = false;
                }
            }
            else
            {
                // A valid side drops its stored messages, so they stop appearing on later calls.
                fromErrorMsgList.Clear();
            }

            if (!secondValid)
            {
                if (toErrorMsgList.Count == 0)
                {
                    toErrorMsgList.Add("Second value is not a number.");
                }

                foreach (string msg in toErrorMsgList)
                {
                    errorMessages.Add(msg);
                    isValid = false;
                }
            }
            else
            {
                toErrorMsgList.Clear();
            }

            // The order check runs only when both sides parsed and are in range.
            if (firstValid && secondValid)
            {
                if (firstValue > secondValue)
                {
                    isValid = false;
                    errorMessages.Add($"First value: {firstValue} is greater than second value: {secondValue} ");
                    entryFrom.TextColor = Color.Red;
                    entryTo.TextColor = Color.Red;
                }
                else
                {
                    // Both entries go back to the theme's input text color, undoing any earlier
                    // red.
                    entryFrom.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                    entryTo.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
                    inputValue = $"{firstValue},{secondValue}";
                }
            }

            // inputValue is changed only when both sides are valid and ordered; any failure
            // replaces it with the marker instead.
            if (!isValid)
            {
                inputValue = "~INVALID~";
            }
        }


        /// <summary>
        /// The bounds are inclusive; with MinValue and MaxValue both 0, only 0 passes.
        /// </summary>
        private bool IsValueWithinRange(double anyValue)
        {
            if(anyValue >= MinValue && anyValue <=MaxValue)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
