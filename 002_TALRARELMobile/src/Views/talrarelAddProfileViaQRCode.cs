/*
 * Scans a QR code with the device camera, reads its JSON text as a list of connection profiles,
 * and shows the first profile's details with a button to save it and log in. The constructor
 * builds the whole layout once; OnAppearing starts the camera and OnDisappearing stops it. A
 * successful scan stops the scanner, hides its grid and fills the data layout. Saving clears the
 * default flag on any other stored default profile, stores the scanned one as the default, and
 * then replaces the app's main page with a new instance of the calling page's type. The scan
 * handler, the rendering method and the save method all share the connectionProfile field.
 */
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Resources;
using TALRAREL.Mobile.Utils;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;


namespace TALRAREL.Mobile.Views
{
    internal class talrarelAddProfileViaQRCode : talrarelBaseContentPage3
    {
        #region Global Variables

        /// <summary>
        /// Used only for its runtime type: after saving, a fresh page of that type becomes the new
        /// root.
        /// </summary>
        private readonly talrarelBaseContentPage3 parentPage;
        private ZXingScannerView zxingScannerView;
        private talrarelButton buttonSave;
        private Grid gridScanner;
        private talrarelStackLayout layoutContent, layoutMain, layoutData;

        /// <summary>
        /// Stays null until a scan yields at least one profile; rendering and saving do nothing
        /// while it is null.
        /// </summary>
        private ConnectionProfile connectionProfile;
        private readonly talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
        #endregion

        #region Constructor
        public talrarelAddProfileViaQRCode(talrarelBaseContentPage3 sender, string themeFileName = "", string variationThemeName = "") : base(0, themeFileName, variationThemeName)
        {
            this.parentPage = sender;
            // The layout must be built here because OnAppearing and OnDisappearing use
            // zxingScannerView without a null check.
            RenderLayout();
        }
        #endregion

        #region Methods

        private void RenderLayout()
        {
            this.Title = FXResources.Settings_AddEditProfile_Title_Add;

            layoutContent = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            SetContent(layoutContent, true);

            layoutMain = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            layoutContent.Children.Add(layoutMain);

            this.gridScanner = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            this.layoutMain.Children.Add(this.gridScanner);

            // Hidden until a scan succeeds and the scanner grid is hidden in its place.
            layoutData = new talrarelStackLayout()
            {
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                StackType = StackTypes.Cell
            };

            layoutMain.Children.Add(layoutData);

            // The camera starts idle and only runs between OnAppearing and OnDisappearing;
            // decoding is limited to QR codes, with extra effort per frame and no rotation.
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
                }
            };

            // The handler wraps its work in BeginInvokeOnMainThread because it changes the layout
            // and shows toasts.
            zxingScannerView.OnScanResult += ZxingView_OnScanResult;
            this.gridScanner.Children.Add(zxingScannerView);


            // Whether the flash button shows is read once here from HasTorch.
            ZXingDefaultOverlay zXingDefaultOverlay = new ZXingDefaultOverlay
            {
                TopText = "Hold your phone up to the QR Code",
                BottomText = "Scanning will happen automatically",
                ShowFlashButton = zxingScannerView.HasTorch,
            };

            zXingDefaultOverlay.FlashButtonClicked += (sender, e) => { zxingScannerView.IsTorchOn = !zxingScannerView.IsTorchOn; };

            // The overlay is added after the scanner in the same grid cell, so it is drawn on top
            // of the camera view.
            this.gridScanner.Children.Add(zXingDefaultOverlay);
        }

        private void ZxingView_OnScanResult(Result result)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // A quick text check before deserializing. Text without the key shows a toast
                    // and leaves scanning on, so the user can try another code.
                    if (result.Text.Contains("ConnectionProfiles"))
                    {
                        ScannedProfiles scannedData = NewtonsoftUtil<ScannedProfiles>.DeserializeObject(result.Text);

                        // A null result or an empty list keeps the earlier profile, which is null
                        // on a first scan. A missing list throws on Count and is reported by the
                        // catch below.
                        if (scannedData != null && scannedData.ConnectionProfiles.Count > 0)
                        {
                            // Only the first profile in the payload is used.
                            this.connectionProfile = scannedData.ConnectionProfiles[0];
                            this.connectionProfile.AuthenticationMethod = AuthenticationMethods.QRCode;
                            // Case-insensitive substring test. For example, "WebShare Plus" gives
                            // WebSharePlus and "webshare" gives WebShare. A null WebShare throws
                            // and is shown as a toast.
                            this.connectionProfile.WebShareType = connectionProfile.WebShare.ToLower().Contains("plus") ? WebshareTypes.WebSharePlus : WebshareTypes.WebShare;
                        }

                        // Analysis is stopped before the grid is hidden so that no further results
                        // arrive for the same code.
                        zxingScannerView.IsAnalyzing = false;
                        zxingScannerView.IsScanning = false;
                        this.gridScanner.IsVisible = false;

                        RenderImportedData();

                        this.layoutData.IsVisible = true;
                    }
                    else
                    {
                        DisplayToast("Invalid QR Code. Please scan a valid QR Code.", ToastType.Error, "", false);
                    }
                }
                catch (Exception e)
                {
                    DisplayToast(e.Message, ToastType.Error, "", false);
                }
            });


        }

        private void RenderImportedData()
        {
            if (connectionProfile != null)
            {
                // Clearing first stops a repeat call from stacking duplicate labels.
                layoutData.Children.Clear();

                talrarelLabel labelAlias = new talrarelLabel()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Text = connectionProfile.Alias,
                    LabelType = LabelTypes.ItemTitle,
                    Margin = new Thickness(5, 0, 5, 0)
                };

                layoutData.Children.Add(labelAlias);

                talrarelLabel labelWebShare = new talrarelLabel()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Text = "WebShare : " + connectionProfile.WebShare,
                    LabelType = LabelTypes.ItemSubTitle,
                    Margin = new Thickness(5, 0, 5, 0)
                };

                layoutData.Children.Add(labelWebShare);


                // Advanced-security profiles show their credential name; others show their
                // database name.
                talrarelLabel labelCredentialName = new talrarelLabel()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Text = (connectionProfile.IsAdvancedSecurity ? "Credential Name : " : "Database Name : ") + (connectionProfile.IsAdvancedSecurity ? connectionProfile.CredentialName : connectionProfile.DatabaseName),
                    LabelType = LabelTypes.ItemSubTitle,
                    Margin = new Thickness(5, 0, 5, 0)
                };

                layoutData.Children.Add(labelCredentialName);

                buttonSave = new talrarelButton()
                {
                    Text = Device.RuntimePlatform == "Android" ? "SAVE AND LOGIN" : "Save And Login",
                    IsPrimary = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Margin = 0,
                };

                buttonSave.Clicked += (sender, e) => { DoSaveAndLogin(); };

                // The button is placed on the page's content layer rather than inside layoutData.
                AddLayer(buttonSave, LayerType.ContentLayer);
            }
        }

        private void DoSaveAndLogin()
        {
            if (connectionProfile != null)
            {
                this.connectionProfile.IsDefault = true;

                // The stored default is read before anything is saved so that it can be compared
                // with the scanned profile.
                ConnectionProfile defaultProfile = dalConnectionProfile.GetDefaultProfile();

                // With no stored default, the session flag is cleared.
                if (defaultProfile == null)
                {
                    if (talrarelSession.IsCaldanexOneLogin)
                    {
                        talrarelSession.IsCaldanexOneLogin = false;
                    }
                }

                // A different stored default has its default flag cleared and is saved first. The
                // scanned profile is then saved with IsDefault set to true.
                if (defaultProfile != null && connectionProfile.ID != defaultProfile.ID)
                {
                    defaultProfile.IsDefault = false;

                    // The session flag is cleared when the profile losing default status has
                    // IsCaldanexOne set.
                    if (defaultProfile.IsCaldanexOne)
                    {
                        talrarelSession.IsCaldanexOneLogin = false;
                    }

                    dalConnectionProfile.Save(defaultProfile, true);
                }

                dalConnectionProfile.Save(this.connectionProfile, true);

                try
                {
                    // Activator.CreateInstance needs a public parameterless constructor on the
                    // parent page's type. Any failure here is caught and ignored, which leaves
                    // this page showing with the profile already saved.
                    var newPage = (talrarelBaseContentPage3)Activator.CreateInstance(Type.GetType(this.parentPage.GetType().AssemblyQualifiedName, true));

                    // Setting MainPage replaces the whole navigation stack, including this page
                    // and the parent page.
                    Application.Current.MainPage = new talrarelNavigationPage(newPage, false);
                }
                catch
                {

                }
            }
        }

        #endregion

        #region Overriden Methods

        protected override void OnDisappearing()
        {
            // Both flags are cleared so the camera does not keep running while the page is hidden.
            this.zxingScannerView.IsAnalyzing = false;
            this.zxingScannerView.IsScanning = false;

            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Flags are set after the base call, so scanning resumes each time the page reappears,
            // including after navigating back.
            this.zxingScannerView.IsAnalyzing = true;
            this.zxingScannerView.IsScanning = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The scanner grid is resized to the full page size on every size allocation, for
            // example after a rotation.
            gridScanner.WidthRequest = width;
            gridScanner.HeightRequest = height;
        }
        #endregion

        /// <summary>
        /// Matches the expected JSON payload, which has a top-level "ConnectionProfiles" array.
        /// </summary>
        internal class ScannedProfiles
        {
            public List<ConnectionProfile> ConnectionProfiles { get; set; }
        }
    }
}
