// Stand-in for FFImageLoading's core: what a transformation of a loaded image is.
namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        string Key { get; }
    }
}
