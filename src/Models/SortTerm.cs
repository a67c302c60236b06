namespace ChatPointX.Models
{
    /// <summary>The sort codes of the file searches (SearchFilesJson's sort order): name, size, upload time.</summary>
    public static class SortTerm
    {
        public const int FILE_SIZE = 0;
        public const int FILE_NAME = 2;
        public const int UPLOAD_TIME = 4;
    }
}
