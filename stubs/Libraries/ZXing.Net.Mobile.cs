// Stand-in for ZXing.Net.Mobile (ZXing.Mobile, ZXing.Net.Mobile.Forms), which the registry does
// not serve. The camera is the phone's: the scanner page raises OnScanResult with a code handed to
// it through Scan.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public ZXingScannerPage(MobileBarcodeScanningOptions options = null)
        {
            Options = options;
            IsScanning = true;
        }

        public MobileBarcodeScanningOptions Options { get; }

        public bool IsScanning { get; set; }

        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        /// <summary>
        /// The camera reads a code: raised while scanning and when the format is one of the options'.
        /// </summary>
        public void Scan(string text, BarcodeFormat format)
        {
            if (IsScanning && (Options?.PossibleFormats == null || Options.PossibleFormats.Contains(format)))
                OnScanResult?.Invoke(new Result(text, null, null, format));
        }
    }
}
