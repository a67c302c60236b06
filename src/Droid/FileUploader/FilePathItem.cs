namespace ChatPointX.Droid.FileUploader
{
    /// <summary>A file to upload from the phone's storage: the form field it goes in and its path.</summary>
    public class FilePathItem
    {
        public string FieldName { get; }
        public string Path { get; }

        public FilePathItem(string fieldName, string path)
        {
            FieldName = fieldName;
            Path = path;
        }
    }
}
