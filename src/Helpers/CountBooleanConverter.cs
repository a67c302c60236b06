/*
 * Turns a bound count or collection into a true-when-nonempty flag for views.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>True when a count (or a list's count) is above zero.</summary>
    public class CountBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Collections go by Count, null is false, and other values pass through Convert.ToInt64,
        /// so 3 gives true and 0 gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is ICollection list ? list.Count > 0 : value != null && System.Convert.ToInt64(value) > 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
