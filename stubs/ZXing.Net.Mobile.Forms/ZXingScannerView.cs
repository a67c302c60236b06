// Stand-in for ZXing.Net.Mobile.Forms: the scanner view (its camera reads the console screen's `scan TEXT`), the barcode image view, and ZXing.Mobile (only imported).
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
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
            var result = new Result(text, null, null, BarcodeFormat.QR_CODE);
            Result = result;
            if (ScanResultCommand?.CanExecute(result) == true) ScanResultCommand.Execute(result);
            return watching = IsScanning && IsAnalyzing;
        }
    }

    /// <summary>Shows a barcode; the app only declares a field of this type.</summary>
    public class ZXingBarcodeImageView : View { }
}

namespace ZXing.Mobile
{
    public static class __Placeholder_ZXingMobile { }
}
