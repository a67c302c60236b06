namespace ChatPointX.Events
{
    public class DownloadEventArgs
    {
    }
}
