// Stand-in for ZXing.Net.Mobile.Forms: ZXingScannerView, the camera preview that reads barcodes. The camera is the device
// side's: ZXingScannerView.ShowImage(string imagePath) shows a picture (PNG/JPEG/BMP) to every view in Active (views whose
// IsScanning is true); each decodes it for real with ZXing.Net under its Options and raises OnScanResult (on the calling
// thread, as the camera thread does) only when IsScanning && IsAnalyzing and a code was read. DeviceHasTorch (default
// true) says whether the camera has a torch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(ZXing.Result result);

        static readonly List<ZXingScannerView> active = new List<ZXingScannerView>();

        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
            propertyChanged: (b, o, n) => { lock (active) { active.Remove((ZXingScannerView)b); if ((bool)n) active.Add((ZXingScannerView)b); } });
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);
        public static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false,
            coerceValue: (b, v) => (bool)v && ((ZXingScannerView)b).HasTorch);

        public event ScanResultDelegate OnScanResult;

        public static bool DeviceHasTorch { get; set; } = true;

        /// <summary>The views whose camera is running.</summary>
        public static IReadOnlyList<ZXingScannerView> Active { get { lock (active) return active.ToList(); } }

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();
        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }
        public bool IsTorchOn { get => (bool)GetValue(IsTorchOnProperty); set => SetValue(IsTorchOnProperty, value); }
        public bool HasTorch => DeviceHasTorch;

        /// <summary>Shows the picture to the camera of every scanning view; returns the number of views that read a code.</summary>
        public static int ShowImage(string imagePath)
        {
            ImageResult image;
            using (FileStream stream = File.OpenRead(imagePath))
                image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            int read = 0;
            foreach (ZXingScannerView view in Active)
                if (view.Analyze(image)) read++;
            return read;
        }

        bool Analyze(ImageResult image)
        {
            if (!IsScanning || !IsAnalyzing) return false;
            MobileBarcodeScanningOptions options = Options ?? new MobileBarcodeScanningOptions();
            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = options.AutoRotate,
                Options = new DecodingOptions
                {
                    TryHarder = options.TryHarder,
                    PossibleFormats = options.PossibleFormats != null && options.PossibleFormats.Count > 0 ? options.PossibleFormats : null
                }
            };
            Result result = reader.Decode(new RGBLuminanceSource(image.Data, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGBA32));
            if (result == null) return false;
            OnScanResult?.Invoke(result);
            return true;
        }
    }
}
