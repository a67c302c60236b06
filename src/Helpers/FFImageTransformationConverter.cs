using FFImageLoading.Transformations;
using FFImageLoading.Work;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// Gives a user's or group's picture its round crop; no picture, no transformation.
    /// </summary>
    public class FFImageTransformationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value == null || value as string == string.Empty ? new List<ITransformation>() : new List<ITransformation> { new CircleTransformation() };

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
