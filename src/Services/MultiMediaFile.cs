namespace ChatPointX.Services
{
    /// <summary>A photo or video the user picked.</summary>
    public class MultiMediaFile
    {
        /// <summary>Where the picked file is on the phone.</summary>
        public string Path { get; set; }
    }
}
