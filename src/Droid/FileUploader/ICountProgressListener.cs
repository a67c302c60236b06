/*
 * Callback contract receiving running byte counts or an error text for a tagged transfer.
 */
namespace ChatPointX.Droid.FileUploader
{
    public interface ICountProgressListener
    {
        void OnProgress(string tag, long bytesWritten, long contentLength);
        void OnError(string tag, string error);
    }
}
