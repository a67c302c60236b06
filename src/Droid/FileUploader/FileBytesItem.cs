namespace ChatPointX.Droid.FileUploader
{
    /// <summary>A file to upload from memory: the form field it goes in, its bytes and its file name.</summary>
    public class FileBytesItem
    {
        public string FieldName { get; }
        public byte[] Bytes { get; }
        public string Name { get; }

        public FileBytesItem(string fieldName, byte[] bytes, string name)
        {
            FieldName = fieldName;
            Bytes = bytes;
            Name = name;
        }
    }
}
