/*
 * Replaces the Forms time picker's tap behaviour with its own 12-hour TimePickerDialog and keeps
 * the native text field in sync with a nullable time. On first attach, the renderer applies font,
 * alignment, text, placeholder and colour settings and hooks the field's click and the element's
 * dismiss request. Later property changes re-apply only the matching setting, and a HasFocus
 * change to true opens the dialog. Choosing a time writes NullableTime, Time and InputValue on the
 * element. It then formats the text shown in the field and reports the old and new text through
 * AssignValue.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using Android.Util;
using XWidget = Android.Widget;
[assembly: ExportRenderer(typeof(talrarelBaseTimePicker), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelTimePickerRenderer))]
namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelTimePickerRenderer : TimePickerRenderer
    {
        /// <summary>
        /// Rebuilt on every opening, so it starts from the element's current Time; null until the
        /// picker is first shown.
        /// </summary>
        TimePickerDialog dialogTimePicker;
        readonly Context context;

        /// <summary>
        /// Display text before and after the latest selection, handed as a pair to AssignValue.
        /// </summary>
        string sOldTime;
        string sNewTime;

        public talrarelTimePickerRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            base.OnElementChanged(e);

            talrarelBaseTimePicker timePicker = (talrarelBaseTimePicker)this.Element;

            // OldElement being null limits this setup to the first attachment, so the click
            // handler and dismiss lambda are added once.
            if (e.OldElement == null && e.NewElement != null && timePicker != null && Control != null)
            {
                Control.Click += OnPickerClick;
                SetFontSize(timePicker);
                SetHorizontalTextAlignment(timePicker);
                SetNullableText(timePicker);
                SetPlaceholder(timePicker);
                SetPlaceholderTextColor(timePicker);
                SetTextColor(timePicker);
                SetFontFamily(timePicker);

                // Clearing the background removes the underline drawn by the native text field.
                if (timePicker.IsBorderLess)
                {
                    Control.Background = null;
                }

                // Lets the element close an open dialog programmatically through OnDismiss.
                timePicker.DismissPickerHandler += (sender, e1) => OnDismiss();

                if (!string.IsNullOrEmpty(((talrarelBaseTimePicker)e.NewElement).AccessibilityID))
                    Control.ContentDescription = ((talrarelBaseTimePicker)e.NewElement).AccessibilityID;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            talrarelBaseTimePicker timePicker = (talrarelBaseTimePicker)this.Element;
            if (timePicker != null && Control != null)
            {
                // Custom properties are matched by literal name strings, so renaming one on the
                // element silently stops its update here.
                if (e.PropertyName == Xamarin.Forms.TimePicker.FontSizeProperty.PropertyName)
                    SetFontSize(timePicker);
                else if (e.PropertyName == "HorizontalTextAlignment")
                    SetHorizontalTextAlignment(timePicker);
                else if (e.PropertyName == "NullableTime")
                    SetNullableText(timePicker);
                else if (e.PropertyName == "Placeholder")
                    SetPlaceholder(timePicker);
                else if (e.PropertyName == "PlaceholderTextColor")
                    SetPlaceholderTextColor(timePicker);
                else if (e.PropertyName == Xamarin.Forms.TimePicker.FontFamilyProperty.PropertyName)
                    SetFontFamily(timePicker);
                else if (e.PropertyName == Xamarin.Forms.TimePicker.TextColorProperty.PropertyName)
                    SetTextColor(timePicker);
                else if (e.PropertyName == "HasFocus")
                {
                    // Only gaining focus opens the dialog; losing focus does nothing here.
                    if (timePicker.HasFocus)
                        ShowTimePicker();
                }

                // The accessibility ID is re-applied after every property change, read from the
                // sender rather than Element.
                if (!string.IsNullOrEmpty(((talrarelBaseTimePicker)sender).AccessibilityID))
                    Control.ContentDescription = ((talrarelBaseTimePicker)sender).AccessibilityID;
            }
        }

        void OnPickerClick(object sender, EventArgs e)
        {
            ShowTimePicker();
        }

        void ShowTimePicker()
        {
            CreateTimePickerDialog();
            dialogTimePicker.Show();
        }

        /// <summary>
        /// With no element or control, the dialog is not rebuilt, and ShowTimePicker shows
        /// whichever dialog was built earlier.
        /// </summary>
        void CreateTimePickerDialog()
        {
            talrarelBaseTimePicker timePicker = (talrarelBaseTimePicker)Element;
            if (timePicker != null && Control != null)
            {
                // The last argument false selects the 12-hour dialog layout; the starting hour and
                // minute come from Time.
                dialogTimePicker = new TimePickerDialog(Context, (o, oe) =>
                {
                    // Captured before the field text is overwritten, so AssignValue sees the
                    // previous display value, or an empty string when the field was blank.
                    this.sOldTime = string.IsNullOrWhiteSpace(Control.Text) ? "" : Control.Text;
                    timePicker.NullableTime = new TimeSpan(oe.HourOfDay, oe.Minute, 0);
                    timePicker.Time = new TimeSpan(oe.HourOfDay, oe.Minute, 0);
                    // TimeSpan's default format gives, for example, 14:05 becoming "14:05:00".
                    timePicker.InputValue = timePicker.Time.ToString();

                    Control.Text = GetSelectedTime(oe.HourOfDay, oe.Minute);
                    this.sNewTime = Control.Text;
                    timePicker.AssignValue(sOldTime, sNewTime);
                    // The handler is attached inside the set callback, so unfocusing on dismiss
                    // happens only after a time has been chosen.
                    dialogTimePicker.DismissEvent += Dialog_DismissEvent;
                }, timePicker.Time.Hours, timePicker.Time.Minutes, false);
            }
        }
        void OnDismiss()
        {
            // Nothing to close if the picker was never opened.
            if (Control != null && dialogTimePicker != null)
            {
                dialogTimePicker.Dismiss();
            }
        }

        void Dialog_DismissEvent(object sender, EventArgs e)
        {
            Element.Unfocus();
        }


        /// <summary>
        /// Builds 12-hour text with an unpadded hour and a two-digit minute. Examples: (0, 5) gives
        /// "12:05 AM", (9, 45) gives "9:45 AM", (12, 30) gives "12:30 PM", and (13, 7) gives "1:07
        /// PM".
        /// </summary>
        string GetSelectedTime(int hours, int mins)
        {
            string evening;
            string hour;
            if (hours > 12)
            {
                hour = (hours - 12).ToString();
                evening = "PM";
            }
            else if (hours == 0)
            {
                hour = (hours + 12).ToString();
                evening = "AM";
            }
            else
            {
                // Hours 1 to 12 keep their number; only 12 is PM in this branch.
                if (hours == 12)
                {
                    evening = "PM";
                }
                else
                {
                    evening = "AM";
                }

                hour = hours.ToString();
            }

            string minutes;

            if (mins < 10)
            {
                minutes = "0" + mins.ToString();
            }
            else
            {
                minutes = mins.ToString();
            }
            return hour + ":" + minutes + " " + evening;
        }

        void SetFontSize(talrarelBaseTimePicker element)
        {
            // Zero or negative sizes leave the native size untouched.
            if (element.FontSize > 0)
                Control.TextSize = (float)element.FontSize;
        }

        void SetHorizontalTextAlignment(talrarelBaseTimePicker element)
        {
            switch (element.HorizontalTextAlignment)
            {
                case Xamarin.Forms.TextAlignment.Start:
                    Control.Gravity = GravityFlags.Start;
                    break;
                case Xamarin.Forms.TextAlignment.Center:
                    Control.Gravity = GravityFlags.CenterHorizontal;
                    break;
                case Xamarin.Forms.TextAlignment.End:
                    Control.Gravity = GravityFlags.End;
                    break;
            }
        }

        void SetNullableText(talrarelBaseTimePicker element)
        {
            // With no time set, the placeholder is shown as actual text. Otherwise the text is
            // formatted from Time, not from NullableTime.
            if (!element.NullableTime.HasValue)
            {
                Control.Text = element.Placeholder;
            }
            else
            {
                string selectedTime = GetSelectedTime(element.Time.Hours, element.Time.Minutes);
                Control.Text = selectedTime;
            }
        }

        void SetPlaceholder(talrarelBaseTimePicker element)
        {
            Control.Hint = element.Placeholder;
        }

        void SetPlaceholderTextColor(talrarelBaseTimePicker element)
        {
            // Default leaves the native hint colour as it is.
            if (element.PlaceholderTextColor != Xamarin.Forms.Color.Default)
                Control.SetHintTextColor(element.PlaceholderTextColor.ToAndroid());
        }

        void SetTextColor(talrarelBaseTimePicker element)
        {
            // Disabled pickers use the theme's disabled colour; if that colour name is empty, the
            // current text colour stays.
            if (element.IsEnabled == true)
            {
                Control.SetTextColor(element.TextColor.ToAndroid());
            }
            else
            {
                if (!string.IsNullOrEmpty(talrarelStyle.Variables.Colors.DisabledText))
                {
                    Control.SetTextColor(Theme.GetColor(talrarelStyle.Variables.Colors.DisabledText).ToAndroid());
                }
            }
        }

        void SetFontFamily(talrarelBaseTimePicker element)
        {
            string fontfamily = element.FontFamily;
            if (!string.IsNullOrEmpty(fontfamily))
            {
                // CreateFromAsset throws when the asset is missing. The exception is swallowed and
                // the previous typeface is kept.
                try
                {
                    Typeface customfont = Typeface.CreateFromAsset(context.Assets, fontfamily);
                    if (customfont != null)
                        Control.Typeface = customfont;
                }
                catch { }
            }
        }
    }
}
