using System;
using System.Globalization;
using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// Turns true into false and back, so a view can show while a flag is off.
    /// </summary>
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }
}
