/*
 * Shows the stored database log entries of one chosen log type in a web view and lets the user
 * email them as a plain-text attachment. The constructor builds three stacks: a header with a type
 * picker, a web view body, and a footer with a delete checkbox and an email button. It then loads
 * the starting type, and each picker change loads again. LoadLogs both renders an HTML table and
 * keeps a tab-separated text copy in sLogs, which the email handler later sends. Sending first
 * checks storage permission, then writes sLogs to a file in the documents folder and opens the
 * email composer. If the checkbox is ticked, it then deletes the logs of the picked type and
 * leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    public class talrarelLogsPage : talrarelBaseContentPage
    {
        private readonly talrarelStackLayout layoutContent;
        private readonly talrarelStackLayout layoutHeader;
        private readonly talrarelStackLayout layoutDetail;
        private readonly talrarelStackLayout layoutFooter;
        private readonly talrarelLabel labelHeader;
        private readonly talrarelPicker pickerLogType;
        private readonly talrarelWebView webViewLogs;
        private readonly talrarelCheckBox checkBoxDeleteLogs;
        private readonly talrarelButton buttonEmailLogs;

        /// <summary>
        /// The parameterless constructor opens the page on the ERROR log type.
        /// </summary>
        public talrarelLogsPage()
            : this(Utils.talrarelDatabaseLogging.talrarelLogType.ERROR)
        {
        }

        /// <summary>
        /// Holds the type the page opened with. Picker changes pass their type straight to LoadLogs
        /// and do not update this field.
        /// </summary>
        private readonly Utils.talrarelDatabaseLogging.talrarelLogType logType;
        /// <summary>
        /// Tab-separated text of the last loaded log list, one line per entry, and empty when no
        /// entries were found. SendEmail writes it into the attachment.
        /// </summary>
        string sLogs = string.Empty;
        public talrarelLogsPage(Utils.talrarelDatabaseLogging.talrarelLogType LogType)
            : base()
        {
            // A failure while building the page is written to the log instead of thrown, so the
            // constructor does not throw. Controls after the failing step are left unset.
            try
            {
                Title = "Logs";
                this.logType = LogType;
                // Header, detail and footer stacks are added to the content in that order.
                layoutContent = new talrarelStackLayout { Padding = 5 };
                Content = layoutContent;

                layoutHeader = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start
                };
                layoutContent.Children.Add(layoutHeader);

                labelHeader = new talrarelLabel
                {
                    HorizontalOptions = LayoutOptions.Start,
                    LabelType = Utils.LabelTypes.SectionSubTitle,
                    Text = "Logs"
                };
                layoutHeader.Children.Add(labelHeader);

                // EndAndExpand pushes the picker to the far end of the header, after the label.
                pickerLogType = new talrarelPicker
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Title = "Log Type",
                    Caption = "Log Type",
                    CaptionWidth = 70,
                    WidthRequest = 170
                };
                layoutHeader.Children.Add(pickerLogType);

                // The detail stack and the web view both fill and expand, so the log table takes
                // the room left between header and footer.
                layoutDetail = new talrarelStackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                layoutContent.Children.Add(layoutDetail);

                webViewLogs = new talrarelWebView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                layoutDetail.Children.Add(webViewLogs);

                layoutFooter = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End
                };
                layoutContent.Children.Add(layoutFooter);

                // The checkbox is read only after a successful send, to decide whether to delete
                // the shown type's logs.
                checkBoxDeleteLogs = new talrarelCheckBox
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Caption = "Delete Logs on Send",
                    CaptionPosition = talrarelBaseInput.CaptionPositions.Right,
                    AccessibilityID = "acc_id_chk_delete"
                };
                layoutFooter.Children.Add(checkBoxDeleteLogs);

                buttonEmailLogs = new talrarelButton
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Text = "Email Logs",
                    IsPrimary = true,
                    AccessibilityID = "acc_id_btn_email"
                };
                layoutFooter.Children.Add(buttonEmailLogs);

                buttonEmailLogs.Clicked += ButtonEmailLogs_Clicked;

                // Adds one picker entry per enum member, named by ToString, so the item text can
                // be parsed back with Enum.Parse.
                foreach (Utils.talrarelDatabaseLogging.talrarelLogType i in Enum.GetValues(typeof(Utils.talrarelDatabaseLogging.talrarelLogType)))
                {
                    pickerLogType.Items.Add(i.ToString());
                }

                // Preselects the passed type. This runs before the SelectedIndexChanged handler is
                // attached, so it starts no load of its own; the explicit LoadLogs call below does
                // the first load.
                pickerLogType.SelectedIndex = pickerLogType.Items.IndexOf(LogType.ToString());

                pickerLogType.SelectedIndexChanged += (object sender, EventArgs args) =>
                {
                    // Parses the selected item's text back to the enum value it was built from.
                    Utils.talrarelDatabaseLogging.talrarelLogType updatedLogType = (Utils.talrarelDatabaseLogging.talrarelLogType)Enum.Parse(typeof(Utils.talrarelDatabaseLogging.talrarelLogType), pickerLogType.Items[pickerLogType.SelectedIndex]);
                    LoadLogs(updatedLogType);
                };

                LoadLogs(logType);
            }
            catch (Exception ex)
            {
                Utils.talrarelDatabaseLogging.LogMessage(ex.Message + ": " + ex.StackTrace + ". Source: LogsPage.", Utils.talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        /// <summary>
        /// This handler is async void, so nothing awaits it. Its own try/catch is what catches and
        /// logs failures from the permission check, the send and the delete.
        /// </summary>
        private async void ButtonEmailLogs_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Email is only attempted when CheckStoragePermission reports granted.
                if (await CheckStoragePermission())
                {
                    // Sends the text from the most recent LoadLogs, which is the list for the
                    // picker's current type.
                    bool bEmailSent = await SendEmail(sLogs);
                    if (bEmailSent && checkBoxDeleteLogs.IsChecked)
                    {
                        talrarelDatabaseLogDAL dal = new talrarelDatabaseLogDAL();
                        // Deletes by the picker's current type, the same type whose text was just
                        // sent, and then leaves the page.
                        dal.DeleteLogs((Utils.talrarelDatabaseLogging.talrarelLogType)Enum.Parse(typeof(Utils.talrarelDatabaseLogging.talrarelLogType), pickerLogType.Items[pickerLogType.SelectedIndex]));
                        Navigation.PopAsync();
                    }
                    else if (!bEmailSent)
                    {
                        // Reached only when SendEmail returned false. A successful send with the
                        // checkbox clear leaves the page as it is.
                        DisplayToast("Error while sending Email Logs.", ToastType.Error, "Error");
                    }
                }
                else
                {
                    DisplayToast("Your app does not have Storage Permission.", ToastType.Error, "Storage Permission Denied");
                }
            }
            catch (Exception ex)
            {
                Utils.talrarelDatabaseLogging.LogMessage(ex.Message + ": " + ex.StackTrace + ". Source: LogsPage.ButtonEmailLogs_Clicked.", Utils.talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        /// <summary>
        /// Fetches the logs of one type and builds two forms of them in one pass: table rows for
        /// the web view and tab-separated lines for sLogs. For two ERROR entries with texts A and
        /// B, sLogs becomes "ERROR\tA\nERROR\tB\n" and the table gets two rows of two cells.
        /// </summary>
        private void LoadLogs(Utils.talrarelDatabaseLogging.talrarelLogType logType)
        {
            try
            {
                StringBuilder sbText = new StringBuilder();
                StringBuilder sbHTML = new StringBuilder();
                StringBuilder sbReportRows = new StringBuilder();
                talrarelDatabaseLogDAL dal = new talrarelDatabaseLogDAL();
                List<Models.DatabaseLog> logs = dal.GetLogs(logType);

                // The page skeleton carries a #INSERTHERE# marker that the finished table replaces
                // at the end.
                sbHTML.Append(@"<!DOCTYPE html><html lang=\""en\""><head></head><body>#INSERTHERE#</body></html>");

                sbReportRows.Append("<table cellspacing=\\\"5\\\" cellpadding=\\\"5\\\" " + "style = \\\"width:100%\\\">");

                // A null result and an empty list are handled the same way: one no-results row,
                // sLogs cleared and the email button disabled.
                if (logs is not null && logs.Count > 0)
                {
                    foreach (Models.DatabaseLog log in logs)
                    {
                        sbReportRows.Append("<tr>");
                        sbReportRows.AppendFormat("<td>{0}</td>", log.LogType);
                        sbReportRows.AppendFormat("<td>{0}</td>", log.LogDescription);
                        sbReportRows.Append("</tr>");

                        sbText.AppendFormat("{0}\t{1}\n", log.LogType, log.LogDescription);
                    }

                    // sLogs and the button state are set together with the table, so the email
                    // handler sends the text for the list on screen.
                    sLogs = sbText.ToString();

                    // Enable buttonEmailLogs
                    buttonEmailLogs.IsEnabled = true;
                }
                else
                {
                    sbReportRows.Append("<tr><td>No results found.</td></tr>");
                    sLogs = string.Empty;

                    // Disable buttonEmailLogs, so the user can't email empty content
                    buttonEmailLogs.IsEnabled = false;
                }

                sbReportRows.Append("</table>");

                // StringBuilder.Replace swaps the marker in place, putting the whole table inside
                // the body.
                sbHTML = sbHTML.Replace("#INSERTHERE#", sbReportRows.ToString());

                webViewLogs.Source = new HtmlWebViewSource() { Html = sbHTML.ToString() };
            }
            catch (Exception ex)
            {
                // On failure the web view, sLogs and the button keep whatever the previous load
                // set.
                Utils.talrarelDatabaseLogging.LogMessage(ex.Message + ": " + ex.StackTrace + ". Source: LogsPage.LoadLogs.", Utils.talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        /// <summary>
        /// Returns whether storage access counts as granted. On Android 13 and up it only checks
        /// the Media permission and never requests it, showing a hint when it is missing. On other
        /// platforms and versions it checks write and then read, requests each one that is missing,
        /// and re-checks it after the request.
        /// </summary>
        private async Task<bool> CheckStoragePermission()
        {
            bool bGranted;

            try
            {
                // Version.Major here is the device OS major version, so this branch covers Android
                // 13 and later.
                if ((DeviceInfo.Platform == DevicePlatform.Android) && (DeviceInfo.Version.Major >= 13)) {
                    // On Android 13+ we need media storage permissions, since storage read/write won't apply.
                    bGranted = await Permissions.CheckStatusAsync<Permissions.Media>() == PermissionStatus.Granted;
                    if (!bGranted)
                    {
                        DisplayToast("The App requires media storage permission. Please grant the permission and try again", TALRAREL.Mobile.Controls.ToastType.Information);
                    }
                } else {
                    // The write status is re-checked after the request, so the hint appears only
                    // when the request did not end in a grant.
                    bGranted = await Permissions.CheckStatusAsync<Permissions.StorageWrite>() == PermissionStatus.Granted;
                    if (!bGranted)
                    {
                        //Granting it since the permission is auto-revoked after a while
                        await Permissions.RequestAsync<Permissions.StorageWrite>();
                        bGranted = await Permissions.CheckStatusAsync<Permissions.StorageWrite>() == PermissionStatus.Granted;
                        if (!bGranted)
                        {
                            DisplayToast("The App requires storage write permission. Please grant the permission and try again.", TALRAREL.Mobile.Controls.ToastType.Information);
                        }
                    }

                    // Read is handled after write, and the status from this check is the value the
                    // method returns on this path.
                    bGranted = await Permissions.CheckStatusAsync<Permissions.StorageRead>() == PermissionStatus.Granted;
                    if (!bGranted)
                    {
                        //Granting it since the permission is auto-revoked after a while
                        await Permissions.RequestAsync<Permissions.StorageRead>();
                        bGranted = await Permissions.CheckStatusAsync<Permissions.StorageRead>() == PermissionStatus.Granted;
                        if (!bGranted)
                        {
                            DisplayToast("The App requires storage read permission. Please grant the permission and try again.", TALRAREL.Mobile.Controls.ToastType.Information);
                        }
                    }
                }
            }
            catch
            {
                // Any exception from the permission API is treated as not granted.
                bGranted = false;
            }

            return bGranted;
        }
        /// <summary>
        /// Writes the text to MobileAppLogs.log in the personal documents folder and attaches it to
        /// a plain-text email with the subject Logs. Returns true once the composer call returns
        /// without an exception. Any exception is logged and gives false.
        /// </summary>
        private async Task<bool> SendEmail(string emailContent)
        {
            try
            {
                // No body text is set, so the log content travels only in the attachment.
                var message = new EmailMessage
                {
                    BodyFormat = EmailBodyFormat.PlainText,
                    Subject = "Logs"
                };
                string filepath;
                filepath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "MobileAppLogs.log");
                // Creates an empty file when none exists, disposing the stream at once so the
                // writer below can open the file.
                if (!System.IO.File.Exists(filepath))
                {
                    System.IO.FileStream fileStream = new System.IO.FileStream(filepath, System.IO.FileMode.Create);
                    fileStream.Dispose();
                }
                // Passing false for append truncates the file, so each send carries only the
                // current text and nothing from earlier sends.
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filepath, false))
                {
                    writer.Write(emailContent);
                }
                message.Attachments.Add(new EmailAttachment(filepath, "text/plain"));
                await Email.ComposeAsync(message);
                return true;
            }
            catch (Exception ex)
            {
                Utils.talrarelDatabaseLogging.LogMessage(ex.Message + ": " + ex.StackTrace + ". Source: LogsPage.SendEmail.", Utils.talrarelDatabaseLogging.talrarelLogType.ERROR);
                return false;
            }
        }
    }
}
