// Stand-in for FFImageLoading.Transformations: circle and rounded-corner crops; nothing is drawn here, so each only names itself and keeps its settings.
using System.Globalization;
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
        public string Key => "CircleTransformation";
    }

    public enum CornerTransformType { AllRounded }

    public class CornersTransformation : ITransformation
    {
        public CornerTransformType CornersTransformType { get; set; }
        public double TopLeftCornerSize { get; set; }
        public double TopRightCornerSize { get; set; }
        public double BottomLeftCornerSize { get; set; }
        public double BottomRightCornerSize { get; set; }

        public string Key => string.Format(CultureInfo.InvariantCulture, "CornersTransformation,{0},{1},{2},{3},{4}",
            CornersTransformType, TopLeftCornerSize, TopRightCornerSize, BottomLeftCornerSize, BottomRightCornerSize);
    }
}
