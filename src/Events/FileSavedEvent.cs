namespace ChatPointX.Events
{
    /// <summary>
    /// A document was saved to the phone: ModelObject is the document, FilePath where it lies.
    /// </summary>
    public class FileSavedEvent
    {
        public dynamic ModelObject { get; set; }
        public bool FileSaved { get; set; }
        public string FilePath { get; set; }
    }
}
