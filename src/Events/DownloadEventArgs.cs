namespace ChatPointX.Events
{
    /// <summary>
    /// A download's progress or end: ModelObject is what the caller handed to the download, Tag its
    /// tag.
    /// </summary>
    public class DownloadEventArgs
    {
        public dynamic ModelObject { get; set; }
        public string Tag { get; set; }
        public int Progress { get; set; }
        public bool FileSaved { get; set; }
        public string FilePath { get; set; }
        public string Message { get; set; }
    }
}
