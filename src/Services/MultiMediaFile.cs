namespace ChatPointX.Services
{
    public class MultiMediaFile
    {
    }
}
