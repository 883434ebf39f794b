/*
 * Scans a QR code with the camera to pick a tenant subdomain, then restarts navigation at a new
 * instance of the calling page's type. The scanner view starts idle and works only while the page
 * is visible: OnAppearing switches it on and OnDisappearing switches it off. Each scan result is
 * handled on the main thread. A payload containing TenantSubdomain is deserialized into the nested
 * class, and a non-blank subdomain sets the session's login mode, a fixed domain, the tenant and
 * an import flag, after which the root page is replaced. Other payloads and errors show a toast
 * and leave the scanner running.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Utils;
using ZXing.Net.Mobile.Forms;
using ZXing.Mobile;
using ZXing;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// For adding a caldanex one subdomain via qr code.
    /// </summary>
    internal class talrarelAddCaldanexOneSubdomainViaQRCode : talrarelBaseContentPage3
    {
        /// <summary>
        /// The caller's page; only its runtime type is used, to create the page that becomes the
        /// new root after a scan.
        /// </summary>
        private readonly talrarelBaseContentPage3 parentPage;
        /// <summary>
        /// The scanner and the overlay share gridScanner's single cell, so the overlay is drawn
        /// over the camera preview.
        /// </summary>
        ZXingScannerView zxingScannerView;
        Grid gridScanner;
        talrarelStackLayout layoutContent;
        talrarelStackLayout layoutMain;

        public talrarelAddCaldanexOneSubdomainViaQRCode(talrarelBaseContentPage3 sender, string themeFileName = "", string variationThemeName = "") : base(0, themeFileName, variationThemeName)
        {
            this.parentPage = sender;
            RenderLayout();
        }

        /// <summary>
        /// Renders the layout.
        /// </summary>
        private void RenderLayout()
        {
            Title = TALRAREL.Mobile.Resources.FXResources.Settings_AddEditProfile_Title_Add;

            // Layout for the page contents.
            layoutContent = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            // Set the content section of the page.
            SetContent(layoutContent, true);

            // Main layout
            layoutMain = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layoutContent.Children.Add(layoutMain);

            // Its size is forced to match the page in OnSizeAllocated.
            gridScanner = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            layoutMain.Children.Add(gridScanner);

            //Initialize ZXingscannerview
            zxingScannerView = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "zxingScannerView",
                IsScanning = false,
                IsAnalyzing = false,
                Options = new MobileBarcodeScanningOptions
                {
                    TryHarder = true,
                    AutoRotate = false,
                    UseFrontCameraIfAvailable = false,
                    PossibleFormats = new List<BarcodeFormat>() { BarcodeFormat.QR_CODE }
                },
            };

            // Subscribed once here; the handler passes each result to the main thread.
            zxingScannerView.OnScanResult += ZxingView_OnScanResult;
            gridScanner.Children.Add(zxingScannerView);

            //Initialize the default overlay and set its custom options
            var overlay = new ZXingDefaultOverlay
            {
                TopText = "Hold your phone up to the QR Code",
                BottomText = "Scanning will happen automatically",
                ShowFlashButton = zxingScannerView.HasTorch,
            };

            // The flash button is shown only when the scanner reports a torch; each tap flips the
            // torch state.
            overlay.FlashButtonClicked += (Button sender, EventArgs e) =>
            {
                zxingScannerView.IsTorchOn = !zxingScannerView.IsTorchOn;
            };

            //Add the overlay to our grid
            gridScanner.Children.Add(overlay);
        }

        /// <summary>
        /// Shows the scan result.
        /// </summary>
        private void ZxingView_OnScanResult(ZXing.Result result)
        {
            // Runs on the main thread because the handler shows toasts, changes session state and
            // replaces Application.Current.MainPage.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // A plain text check comes before deserializing. Payloads without the
                    // TenantSubdomain key get the same toast as a blank subdomain.
                    if (result != null && result.Text != null && result.Text.Contains("TenantSubdomain"))
                    {
                        CaldanexOneSubdomain response = NewtonsoftUtil<CaldanexOneSubdomain>.DeserializeObject(result.Text);

                        if (response != null && !string.IsNullOrWhiteSpace(response.TenantSubdomain))
                        {
                            talrarelSession.IsCaldanexOneLogin = true;
                            // The domain is fixed and the tenant is the trimmed, lowercased
                            // subdomain; for example, " Acme " gives "acme".
                            talrarelSession.DomainName = "yardione.example";
                            talrarelSession.TenantName = response.TenantSubdomain.Trim().ToLower();

                            // Sets the configuration flag for importing profiles before the new
                            // root page is created.
                            talrarelConfigurations.DoImportCaldanexOneProfiles = true;

                            try
                            {
                                // Builds a new instance of the parent page's runtime type through
                                // its parameterless constructor. If that or the cast below throws,
                                // the empty catch keeps this page showing, with the session
                                // already updated.
                                var myViewInstance = Activator.CreateInstance(Type.GetType(parentPage.GetType().AssemblyQualifiedName, true));

                                // Replacing MainPage drops the whole navigation stack, including
                                // this scanner page and the page that pushed it.
                                Application.Current.MainPage = new talrarelNavigationPage(null, (talrarelBaseContentPage)myViewInstance, false, false);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            DisplayToast("Invalid CaldanexOne QR Code. Please scan a valid QR Code.", ToastType.Error);
                        }
                    }
                    else
                    {
                        DisplayToast("Invalid CaldanexOne QR Code. Please scan a valid QR Code.", ToastType.Error);
                    }
                }
                catch (Exception ex)
                {
                    // Deserialization and other errors appear as a toast carrying the exception
                    // message.
                    DisplayToast(ex.Message, ToastType.Error);
                }
            });
        }

        /// <summary>
        /// App is tabbed away.
        /// </summary>
        protected override void OnDisappearing()
        {
            // Stops analysis and camera capture while the page is hidden; OnAppearing restarts
            // both after its base call.
            zxingScannerView.IsAnalyzing = false;
            zxingScannerView.IsScanning = false;

            base.OnDisappearing();
        }

        /// <summary>
        /// App is resumed.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            zxingScannerView.IsAnalyzing = true;
            zxingScannerView.IsScanning = true;
        }

        /// <summary>
        /// Handle on size allocated for dynamic rotation.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Keeps the scanner grid matched to the page size after a rotation.
            gridScanner.WidthRequest = width;
            gridScanner.HeightRequest = height;
        }

        /// <summary>
        /// The JSON shape expected in the QR payload; only TenantSubdomain is read here.
        /// </summary>
        private class CaldanexOneSubdomain
        {
            public string TenantSubdomain { get; set; }

            public string CompanyName { get; set; }
        }
    }
}
