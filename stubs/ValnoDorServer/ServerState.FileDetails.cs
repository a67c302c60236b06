// Stand-in for the ValnoDor server: what a document's details, versions and photo analysis are
// computed from: the archived versions of files under version control, the downloads, the search
// hits, and the text kept with a photo.
namespace ValnoDorServer
{
    // An archived version of a file: its content and upload as they were before a newer upload replaced them.
    public class FileVersion
    {
        public long Id { get; set; }
        public long FileId { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public long UploaderId { get; set; }
        public DateTime UploadDatetime { get; set; }
        public byte[] Bytes { get; set; }
    }

    public record DownloadRecord(long FileId, long UserId, DateTime Time);

    // A document found by a user's search.
    public record SearchHit(long FileId, long UserId, DateTime Time);

    public partial class ServerState
    {
        public List<FileVersion> FileVersions { get; } = new();
        public List<DownloadRecord> Downloads { get; } = new();
        public List<SearchHit> SearchHits { get; } = new();
        // The text kept with a photo, by file id.
        public Dictionary<long, string> PhotoTexts { get; } = new();
    }
}
