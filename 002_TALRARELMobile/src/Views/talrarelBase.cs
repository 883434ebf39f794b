/*
 * Provides reflection helpers that act on a page or view by scanning its fields, private ones
 * included, for the project's own controls. AnimateOnAppear runs a pop animation on icon fields
 * flagged for it. ValidateControls finds the first input field that reports errors, focuses it
 * when it is a text-like input, and shows its messages through DisplayToast. DisplayToast uses the
 * page's own toast, a global toast, or a plain alert as a fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    internal static class talrarelBase
    {
        #region Animations

        /// <summary>
        /// Matches on the field's exact declared type, so a field typed as a base or subclass of
        /// talrarelIcon is ignored; null fields are skipped. Always returns true.
        /// </summary>
        internal static bool AnimateOnAppear(object content)
        {
            var contentTypes = new[] { typeof(TALRAREL.Mobile.Controls.talrarelIcon) };

            var objFields = content.GetType().GetRuntimeFields();

            foreach (var fld in objFields)
            {
                if (contentTypes.Contains(fld.FieldType))
                {
                    dynamic control = null;

                    if (fld.FieldType == typeof(TALRAREL.Mobile.Controls.talrarelIcon))
                        control = (TALRAREL.Mobile.Controls.talrarelIcon)(fld.GetValue(content));

                    if (control != null && control.AnimateOnAppear)
                    {
                        talrarelAnimations.PopAnimation(control, 0, 1, 700);
                    }
                }
            }
            return true;
        }

        #endregion Animations

        #region Validations

        /// <summary>
        /// On talrarelBaseContentPage3 pages, focus is set only after the configured toast duration
        /// in seconds has passed; on other pages it is set at once. Being async void, the caller
        /// goes on without waiting.
        /// </summary>
        private async static void SetFocus(TALRAREL.Mobile.Controls.talrarelBaseInput talrarelInput, object content)
        {
            if (typeof(talrarelBaseContentPage3).IsAssignableFrom(content.GetType()))
            {               
                await Task.Delay(TimeSpan.FromSeconds(talrarelConfigurations.ToastDuration));
            }
            talrarelInput.Focus();
        }

        /// <summary>
        /// Returns false and shows an error toast if any listed control field has messages,
        /// otherwise returns true. Only the first failing field found is reported, because the loop
        /// stops there.
        /// </summary>
        internal static bool ValidateControls(object content)
        {
            var contentTypes = new[] { typeof(TALRAREL.Mobile.Controls.talrarelCheckBox), typeof(TALRAREL.Mobile.Controls.talrarelDatePicker),
                                           typeof(TALRAREL.Mobile.Controls.talrarelLookup), typeof(TALRAREL.Mobile.Controls.talrarelDateRange),typeof(TALRAREL.Mobile.Controls.talrarelEditor),
                                           typeof(TALRAREL.Mobile.Controls.talrarelEntry),typeof(TALRAREL.Mobile.Controls.talrarelNumberRange),
                                           typeof(TALRAREL.Mobile.Controls.talrarelPicker),typeof(TALRAREL.Mobile.Controls.talrarelTimePicker)};
            var focusTypes = new[] { typeof(TALRAREL.Mobile.Controls.talrarelEditor), typeof(TALRAREL.Mobile.Controls.talrarelEntry), typeof(TALRAREL.Mobile.Controls.talrarelNumberRange) };
            var currentType = content.GetType();

            //Iterate page childs
            var objFields = currentType.GetRuntimeFields();
            var hasErrors = new List<string>();

            foreach (var fld in objFields)
            {
                if (contentTypes.Contains(fld.FieldType))
                {
                    // The cast relies on every listed type deriving from talrarelBaseInput, which
                    // supplies ErrorMessages.
                    var control = (TALRAREL.Mobile.Controls.talrarelBaseInput)(fld.GetValue(content));

                    if (control != null)
                    {
                        var errorMessages = control.ErrorMessages;
                        if (errorMessages.Count > 0)
                        {
                            hasErrors = errorMessages;
                            // Only editor, entry and number range fields receive focus; pickers,
                            // lookups and the other types only report their messages.
                            if (focusTypes.Contains(fld.FieldType))
                            {
                                SetFocus(control, content);
                            }
                            break;
                        }
                    }
                }
            }

            if (hasErrors.Count > 0)
            {
                var errorMessages = "";

                // Messages are joined with newlines, e.g. "Required" and "Too long" become two
                // lines; a blank first message is replaced by the next one.
                foreach (var errorMessage in hasErrors)
                {
                    if (string.IsNullOrWhiteSpace(errorMessages))
                    {
                        errorMessages = errorMessage;
                    }
                    else
                    {
                        errorMessages = errorMessages + Environment.NewLine + errorMessage;
                    }
                }

                DisplayToast(content, errorMessages, ToastType.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty heading falls back to the toast type's name, e.g. ToastType.Error shows
        /// "Error".
        /// </summary>
        internal static void DisplayToast(object parent, string ToastMessage, ToastType type, string ToastHeading = "")
        {
            try
            {
                if (typeof(talrarelBaseContentPage3).IsAssignableFrom(parent.GetType()))
                {
                    ((talrarelBaseContentPage3)parent).DisplayToast(ToastMessage, type, ToastHeading);
                }
                else
                {
                    talrarelToast.ShowToast(type, ToastHeading == "" ? type.ToString() : ToastHeading, ToastMessage, TimeSpan.FromSeconds(talrarelConfigurations.ToastDuration));
                }
            }
            catch (Exception)
            {
                object next = parent;
                // If showing the toast throws, this walks up the Parent chain from the given
                // object to its enclosing ContentPage and shows a plain alert there; nothing is
                // shown when no page is found.
                while (next != null && !typeof(ContentPage).GetTypeInfo().IsAssignableFrom(next.GetType().GetTypeInfo()))
                {
                    next = ((View)next).Parent;
                }

                if (next != null)
                {
                    ((ContentPage)next).DisplayAlert(ToastHeading == "" ? type.ToString() : ToastHeading, ToastMessage, "OK");
                }
            }
        }

        #endregion Validations
    }
}
