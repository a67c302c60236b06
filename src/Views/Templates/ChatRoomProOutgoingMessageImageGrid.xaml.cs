/*
 * A Grid for an outgoing chat image that exposes a bindable ParentContext and retries failed image
 * loads; on a load error it waits 800 ms, clears and restores the message's ImageSource, and
 * counts the attempt.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views.Templates
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ChatRoomProOutgoingMessageImageGrid : Grid
    {
        public ChatRoomProOutgoingMessageImageGrid ()
        {
            InitializeComponent ();
        }

        public static readonly BindableProperty ParentContextProperty =
            BindableProperty.Create ("ParentContext", typeof (Object), typeof (ChatRoomProOutgoingMessageImageGrid), null, BindingMode.OneWay);


        public Object ParentContext {
            get {
                return (Object)GetValue (ParentContextProperty);
            }
            set {
                SetValue (ParentContextProperty, value);
            }
        }

        async void MessageImageSource_Error (object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            var cap_img = (FFImageLoading.Forms.CachedImage)sender;
            var message = (ChatPointX.Models.ChatRoomMessage)cap_img.BindingContext;
            // Retries run while the count is 0 through 4, so a message gets at most five reloads.
            if (message.ImageSourceRetry < 5) {
                await Task.Delay (800);
                var img_src = message.ImageSource;
                // Clearing before restoring the saved source makes the second assignment a changed
                // value.
                message.ImageSource = string.Empty;
                message.ImageSource = img_src;
                message.ImageSourceRetry++;
            }

        }
    }
}
