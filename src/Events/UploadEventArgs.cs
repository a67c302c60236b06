namespace ChatPointX.Events
{
    public class UploadEventArgs
    {
    }
}
