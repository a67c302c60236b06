using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// A photo of the carousel that the user can zoom; it knows its carousel so that a zoomed photo
    /// can keep the swipe. Pinch and pan are the phone's renderer's part.
    /// </summary>
    public class ZoomableImage : CachedImage
    {
        public CarouselView CarouselView { get; set; }
    }
}
