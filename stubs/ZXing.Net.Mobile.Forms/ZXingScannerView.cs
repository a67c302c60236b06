// Stand-in for ZXing.Net.Mobile.Forms: the scanner view (its camera reads the console screen's `scan TEXT`), the barcode image view (the code drawn to a PNG with SkiaSharp), and ZXing.Mobile (only imported).
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// The camera is replaced by a 100 ms poll of console scans; the library's OnScanResult event
    /// is not raised, so only Result and ScanResultCommand receive each code.
    /// </summary>
    public class ZXingScannerView : View
    {
        static readonly TimeSpan every = TimeSpan.FromMilliseconds(100);

        public static readonly BindableProperty ResultProperty = BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), null, BindingMode.TwoWay);
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false, propertyChanged: Restart);
        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true, propertyChanged: Restart);
        public static readonly BindableProperty ScanResultCommandProperty = BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView));

        public Result Result { get => (Result)GetValue(ResultProperty); set => SetValue(ResultProperty, value); }
        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }
        public ICommand ScanResultCommand { get => (ICommand)GetValue(ScanResultCommandProperty); set => SetValue(ScanResultCommandProperty, value); }

        bool watching;

        /// <summary>While the camera runs and frames are analysed, it looks for a code every 100 ms, as the camera
        /// would frame after frame (a `scan` given before or after the scanner opened is read).</summary>
        static void Restart(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ZXingScannerView)bindable;
            if (view.watching || !view.IsScanning || !view.IsAnalyzing) return;
            view.watching = true;
            Device.StartTimer(every, view.Look);
        }

        bool Look()
        {
            if (!IsScanning || !IsAnalyzing) return watching = false;
            var text = ConsoleScreen.Screen.TakeNextScan();
            if (text == null) return true;
            // QR_CODE is fixed, with null raw bytes and result points, whatever was scanned; the
            // library reports what the camera decoded.
            var result = new Result(text, null, null, BarcodeFormat.QR_CODE);
            Result = result;
            if (ScanResultCommand?.CanExecute(result) == true) ScanResultCommand.Execute(result);
            return watching = IsScanning && IsAnalyzing;
        }
    }

    /// <summary>Shows a barcode: BarValue encoded in BarcodeFormat by ZXing.Net and drawn to a PNG, which is its Source.</summary>
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarValueProperty = BindableProperty.Create(nameof(BarValue), typeof(string), typeof(ZXingBarcodeImageView), null, propertyChanged: Draw);
        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE, propertyChanged: Draw);
        public static readonly BindableProperty BarcodeOptionsProperty = BindableProperty.Create(nameof(BarcodeOptions), typeof(ZXing.Common.EncodingOptions), typeof(ZXingBarcodeImageView), null, propertyChanged: Draw);

        public string BarValue { get => (string)GetValue(BarValueProperty); set => SetValue(BarValueProperty, value); }
        public BarcodeFormat BarcodeFormat { get => (BarcodeFormat)GetValue(BarcodeFormatProperty); set => SetValue(BarcodeFormatProperty, value); }
        public ZXing.Common.EncodingOptions BarcodeOptions { get => (ZXing.Common.EncodingOptions)GetValue(BarcodeOptionsProperty); set => SetValue(BarcodeOptionsProperty, value); }

        /// <summary>
        /// The library draws through a platform renderer; this writes a PNG to the temp folder,
        /// named from the value's hash, and loads that file.
        /// </summary>
        static void Draw(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ZXingBarcodeImageView)bindable;
            if (string.IsNullOrEmpty(view.BarValue)) { view.Source = null; return; }
            var options = view.BarcodeOptions ?? new ZXing.Common.EncodingOptions { Width = 250, Height = 250, Margin = 1 };
            var pixels = new BarcodeWriterPixelData { Format = view.BarcodeFormat, Options = options }.Write(view.BarValue);
            var info = new SkiaSharp.SKImageInfo(pixels.Width, pixels.Height, SkiaSharp.SKColorType.Bgra8888);
            using var bitmap = new SkiaSharp.SKBitmap();
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(pixels.Pixels, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                bitmap.InstallPixels(info, handle.AddrOfPinnedObject(), info.RowBytes);
                var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"barcode-{(uint)view.BarValue.GetHashCode():x8}.png");
                using (var file = System.IO.File.Create(path)) bitmap.Encode(file, SkiaSharp.SKEncodedImageFormat.Png, 100);
                view.Source = ImageSource.FromFile(path);
            }
            finally { handle.Free(); }
        }
    }
}

namespace ZXing.Mobile
{
    public static class __Placeholder_ZXingMobile { }
}
