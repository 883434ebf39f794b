// Stand-in for ZXing.Net.Mobile: MobileBarcodeScanningOptions — the scanner settings the camera view decodes with
// (PossibleFormats and TryHarder go to the real ZXing.Net reader; AutoRotate too).
using System.Collections.Generic;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool TryHarder { get; set; }
        public bool AutoRotate { get; set; }
        public bool UseFrontCameraIfAvailable { get; set; }
    }
}
