// Stand-in for FFImageLoading's core: what a transformation of a loaded image is, and what is known of a loaded image.
namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        string Key { get; }
    }

    /// <summary>The size the picture had before any downsampling.</summary>
    public class ImageInformation
    {
        public int OriginalWidth { get; set; }
        public int OriginalHeight { get; set; }
    }
}
