using Xamarin.Forms;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// The page of the screens that take typed input over their content (the chat, the photo
    /// text). Keeping the input above the soft keyboard is the platform renderer's part; the page
    /// itself is a ContentPage.
    /// </summary>
    public class KeyboardInputContentPage : ContentPage
    {
    }
}
