/*
 * Picks FFImageLoading transformations for a chat picture. A null or empty-string source gets an
 * empty list, and any other value gets one transformation that rounds all four corners by 10.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>The transformations of a picture in a chat message: rounded corners; none while there is no picture.</summary>
    public class ChatRoomMessageFFImageTransformationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value == null || value as string == string.Empty ? new List<ITransformation>() : new List<ITransformation> { new CornersTransformation { CornersTransformType = CornerTransformType.AllRounded, TopLeftCornerSize = 10, TopRightCornerSize = 10, BottomLeftCornerSize = 10, BottomRightCornerSize = 10 } };

        /// <summary>
        /// One-way only; binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
