/*
 * Renders the shared date picker on Android as a read-only EditText that opens a native
 * DatePickerDialog when tapped or focused. OnElementChanged swaps in the EditText, hooks its click
 * and focus events and copies the element's font, alignment, colours, placeholder and text.
 * OnElementPropertyChanged reruns the matching setter whenever one of those properties changes.
 * CreateDatePickerDialog builds a new dialog each time the picker is shown. Its Done and Clear
 * buttons change the text, record the before and after text in sOldDate and sNewDate, and pass
 * both to the element's AssignValue. The element can close an open dialog through its
 * DismissPickerHandler event, and Dispose detaches the handlers and releases the dialog.
 */
using System;
using System.ComponentModel;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Content;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Text.Method;
using Android.Graphics;
using Android.Widget;
using Java.Text;

using TALRAREL.Mobile.Droid.Renderers;


[assembly: ExportRendererAttribute(typeof(talrarelBaseDatePicker), typeof(talrarelDatePickerRenderer))]
namespace TALRAREL.Mobile.Droid.Renderers
{
    public class talrarelDatePickerRenderer : DatePickerRenderer
    {
        /// <summary>
        /// The dialog built for the latest show. It is replaced on every show and set to null by
        /// the dialog's date-set callback and by Dispose; OnDismiss and the Done button read it.
        /// </summary>
        private DatePickerDialog dialogDatePicker;
        private readonly Context context;

        /// <summary>
        /// Text before and after the last change, filled by SetDate and the Clear button and handed
        /// to AssignValue by Done and Clear. An empty string stands for "no date", which includes
        /// the case where the field was showing the placeholder.
        /// </summary>
        private string sOldDate;
        private string sNewDate;

        public talrarelDatePickerRenderer(Context context) : base(context)
        {          
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);

            var customDatePicker = (talrarelBaseDatePicker)Element;

            // Setup runs only on the first attach to an element, not when the renderer is reused
            // for another element.
            if (e.OldElement == null && e.NewElement != null)                
            {
                if (customDatePicker != null && Control != null)
                {
                    // The stock control is replaced by a plain EditText, and every later Control
                    // call targets this new view.
                    SetNativeControl(new EditText(context));

                    Control.Click += OnPickerClick;
                    Control.Text = customDatePicker.Date.ToString(customDatePicker.Format);
                    // With no key listener, typing cannot edit the text, so the date changes only
                    // through the dialog.
                    Control.KeyListener = null;
                    Control.FocusChange += OnPickerFocusChange;

                    Control.Enabled = customDatePicker.IsEnabled;
                    SetFontSize(customDatePicker);
                    SetHorizontalTextAlignment(customDatePicker);
                    // This runs after the text was set from Date, so a null NullableDate replaces
                    // that text with the placeholder.
                    SetNullableText(customDatePicker);
                    SetPlaceholder(customDatePicker);
                    SetPlaceholderTextColor(customDatePicker);
                    SetTextColor(customDatePicker);
                    SetFontFamily(customDatePicker);
                    if (((talrarelBaseDatePicker)e.NewElement).IsBorderLess)
                    {
                        Control.Background = null;
                    }

                    // Lets shared code close an open dialog by raising the element's event.
                    customDatePicker.DismissPickerHandler += (sender, e1) => { OnDismiss(); };

                    if (!string.IsNullOrEmpty(((talrarelBaseDatePicker)e.NewElement).AccessibilityID))
                    {
                        this.Control.ContentDescription = ((talrarelBaseDatePicker)e.NewElement).AccessibilityID;
                    }
                }
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var element = (talrarelBaseDatePicker)Element;
            if (element != null && Control != null)
            {
                // A Format change also goes through SetDate, which rewrites the text whenever the
                // newly formatted string differs from the one on screen.
                if (e.PropertyName == Xamarin.Forms.DatePicker.DateProperty.PropertyName || e.PropertyName == Xamarin.Forms.DatePicker.FormatProperty.PropertyName)
                    SetDate(element.Date);

                if (e.PropertyName == "FontSize")
                {
                    SetFontSize(element);
                }
                if (e.PropertyName == "HorizontalTextAlignment")
                {
                    SetHorizontalTextAlignment(element);
                }
                if (e.PropertyName == "NullableDate")
                {
                    SetNullableText(element);
                }
                if (e.PropertyName == "Placeholder")
                {
                    SetPlaceholder(element);
                }
                if (e.PropertyName == "PlaceholderTextColor")
                {
                    SetPlaceholderTextColor(element);
                }

                if (e.PropertyName == "FontFamily")
                {
                    SetFontFamily(element);
                }
                if (e.PropertyName == "TextColor")
                {
                    SetTextColor(element);
                }


                // Setting HasFocus to true from shared code opens the dialog, just as a tap does.
                if (e.PropertyName == "HasFocus")
                {
                    if (element.HasFocus)
                        ShowDatePicker();
                }

                // This is reapplied on every property change, not only when AccessibilityID itself
                // changes.
                if (!string.IsNullOrEmpty(element.AccessibilityID))
                {
                    this.Control.ContentDescription = element.AccessibilityID;
                }
            }
        }

        void OnPickerClick(object sender, EventArgs e)
        {
            ShowDatePicker();
        }

        void ShowDatePicker()
        {
            talrarelBaseDatePicker element = (talrarelBaseDatePicker)Element;
            if (element != null)
            {
                // Android dialog months are zero-based, so the element's month is shifted down by
                // one: month 3 opens at index 2.
                CreateDatePickerDialog(element.Date.Year, element.Date.Month - 1, element.Date.Day);                
                dialogDatePicker.Show();
            }            
        }
        void CreateDatePickerDialog(int year, int month, int day)
        {
            talrarelBaseDatePicker element = (talrarelBaseDatePicker)Element;
            if (element != null)
            {
                // When the dialog reports a chosen date, this callback clears focus on both the
                // element and the EditText and drops the dialog reference. It does not write the
                // date; that is left to the Done button.
                dialogDatePicker = new DatePickerDialog(Context, (o, e) =>
                {
                    ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedProperty, false);
                    Control.ClearFocus();
                    dialogDatePicker = null;
                }, year, month, day);

                // The minimum and maximum dates make a round trip through "yyyy-MM-dd" so only the
                // date part is kept. The parsed Java Date gives milliseconds since the epoch at
                // local midnight, in SimpleDateFormat's default time zone, which is the form
                // MinDate and MaxDate take.
                var dateFormat = new SimpleDateFormat("yyyy-MM-dd");
                var dDateMin = dateFormat.Parse(element.MinimumDate.ToString("yyyy-MM-dd"));
                var dDateMax = dateFormat.Parse(element.MaximumDate.ToString("yyyy-MM-dd"));
                dialogDatePicker.DatePicker.MinDate = dDateMin.Time;
                dialogDatePicker.DatePicker.MaxDate = dDateMax.Time;

                // Done applies the dialog's date through SetDate, which refreshes sOldDate and
                // sNewDate, then reports both values and clears HasFocus so the next focus change
                // can reopen the dialog. If the chosen date formats to the text already shown,
                // SetDate changes nothing and AssignValue gets the previous pair.
                dialogDatePicker.SetButton("Done", (sender, e) =>
                {
                    SetDate(dialogDatePicker.DatePicker.DateTime);
                    element.AssignValue(sOldDate, sNewDate);

                    if (element != null && element.HasFocus)
                        element.HasFocus = false;
                });
                // Cancel only releases focus; the text and the date stay as they were.
                dialogDatePicker.SetButton2("Cancel", (sender, e) =>
                {
                    if (element != null && element.HasFocus)
                        element.HasFocus = false;
                });

                // Clear shows the placeholder text but leaves element.Date unchanged. If the field
                // already showed the placeholder, the old value is recorded as empty.
                dialogDatePicker.SetButton3("Clear", (sender, e) =>
                {                        
                    this.sOldDate = Control.Text;
                    if (Control.Text == element.Placeholder)
                        this.sOldDate = "";

                    Control.Text = element.Placeholder;
                    this.sNewDate = "";                                      
                    element.AssignValue(sOldDate, sNewDate);

                    if (element != null && element.HasFocus)
                        element.HasFocus = false;
                });
            }
        }

        /// <summary>
        /// Does nothing when no dialog exists, as after the date-set callback or after Dispose.
        /// </summary>
        private void OnDismiss()
        {
            if (Control != null && dialogDatePicker != null)
            {
                dialogDatePicker.Dismiss();
            }
        }

        /// <summary>
        /// Handlers are detached only while a control exists, and the dialog is hidden before it is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Control != null)
            {
                Control.Click -= OnPickerClick;
                Control.FocusChange -= OnPickerFocusChange;
                dialogDatePicker?.Hide();
                dialogDatePicker?.Dispose();
                dialogDatePicker = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns early when the formatted date already matches the text. Setting element.Date
        /// below raises a Date change that calls this method again, and that nested call finds the
        /// text equal and stops.
        /// </summary>
        void SetDate(DateTime date)
        {
            var element = Element as talrarelBaseDatePicker;
            if (element != null && Control != null && Control.Text != date.ToString(element.Format))
            {
                // Blank text or the placeholder counts as no previous date, so sOldDate becomes
                // "".
                this.sOldDate = String.IsNullOrWhiteSpace(Control.Text) ? "" : Control.Text;
                if (Control.Text == element.Placeholder)
                    this.sOldDate = "";

                Control.Text = date.ToString(element.Format);
                this.sNewDate = Control.Text;
                element.Date = date;
            }
        }
        void OnPickerFocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
                ShowDatePicker();
        }
        /// <summary>
        /// TextSize is in the platform's default scaled-pixel unit; a size of zero or less keeps
        /// the current size.
        /// </summary>
        void SetFontSize(talrarelBaseDatePicker element)
        {
            if (element.FontSize > 0)
            {
                Control.TextSize = (float)element.FontSize;
            }
        }
        /// <summary>
        /// Maps the Forms alignment to horizontal gravity, where Start and End follow the layout
        /// direction.
        /// </summary>
        void SetHorizontalTextAlignment(talrarelBaseDatePicker element)
        {
            var content = Control;

            if (element != null)
            {
                switch (element.HorizontalTextAlignment)
                {
                    case Xamarin.Forms.TextAlignment.Start:
                        content.Gravity = Android.Views.GravityFlags.Start;
                        break;
                    case Xamarin.Forms.TextAlignment.Center:
                        content.Gravity = Android.Views.GravityFlags.CenterHorizontal;
                        break;
                    case Xamarin.Forms.TextAlignment.End:
                        content.Gravity = Android.Views.GravityFlags.End;
                        break;
                }
            }
        }

        /// <summary>
        /// A null NullableDate shows the placeholder and returns. Otherwise, including when element
        /// is null, control falls through to the block below and shows Date in Format.
        /// </summary>
        void SetNullableText(talrarelBaseDatePicker element)
        {
            if (element != null)
            {
                if (element.NullableDate == null)
                {
                    this.Control.Text = element.Placeholder;
                    return;
                }
            }
            {
                Control.Text = Element.Date.ToString(this.Element.Format);
            }
        }
        /// <summary>
        /// The hint shows only while the text is empty.
        /// </summary>
        void SetPlaceholder(talrarelBaseDatePicker element)
        {
            this.Control.Hint = element.Placeholder;
        }
        /// <summary>
        /// Color.Default keeps the EditText's own hint colour.
        /// </summary>
        void SetPlaceholderTextColor(talrarelBaseDatePicker element)
        {
            if (element != null && element.PlaceholderTextColor != Xamarin.Forms.Color.Default)
            {
                Control.SetHintTextColor(element.PlaceholderTextColor.ToAndroid());
            }
        }
        /// <summary>
        /// FontFamily is read as an asset path. A missing or unreadable file is swallowed, and the
        /// current typeface stays.
        /// </summary>
        void SetFontFamily(talrarelBaseDatePicker element)
        {
            var font = element.FontFamily;                

            if (!String.IsNullOrEmpty(font))
            {
                try
                {
                    Typeface tf = Typeface.CreateFromAsset(context.Assets, font);
                    if (tf != null)
                    {
                        Control.Typeface = tf;
                    }
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Enabled pickers use TextColor. Disabled ones, or a null element, take the theme's
        /// DisabledText colour, and an empty theme value leaves the colour unchanged.
        /// </summary>
        void SetTextColor(talrarelBaseDatePicker element)
        {
            if (element != null && element.IsEnabled == true)
            {
                Control.SetTextColor(element.TextColor.ToAndroid());
            }
            else
            {
                if (!string.IsNullOrEmpty(Theme.talrarelStyle.Variables.Colors.DisabledText))
                {                        
                    Control.SetTextColor(Theme.talrarelStyle.Variables.Colors.DisabledText.GetColor().ToAndroid());
                }
            }
        }
    }
}
