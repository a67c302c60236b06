/*
 * Immutable snapshot of upload progress: bytes sent so far, total length and a caller tag.
 */
namespace ChatPointX.Droid.FileUploader
{
    public class FileUploadProgress
    {
        public long TotalBytesSent { get; }
        public long TotalLength { get; }
        /// <summary>
        /// A zero or negative total yields 0 instead of dividing by zero; 512 of 2048 bytes yields
        /// 25.
        /// </summary>
        public double Percentage => TotalLength > 0 ? 100 * ((double)TotalBytesSent / (double)TotalLength) : 0;
        public string Tag { get; }

        public FileUploadProgress(long totalBytesSent, long totalLength, string tag)
        {
            TotalBytesSent = totalBytesSent;
            TotalLength = totalLength;
            Tag = tag;
        }
    }
}
