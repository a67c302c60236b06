// Stand-in for FFImageLoading.Transformations: a picture cropped to a circle. Nothing is drawn
// here, so the transformation only names itself.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
        public string Key => "CircleTransformation";
    }
}
