/*
 * Grid template for an incoming chat image message, exposing a one-way bindable ParentContext and,
 * when its cached image fails to load, reloading the image by reassigning the bound
 * ChatRoomMessage's ImageSource after an 800 ms pause.
 */
using System;
using System.Threading.Tasks;

using ChatPointX.Models;

using FFImageLoading.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomProIncomingMessageImageGrid : Grid
    {
        public static readonly BindableProperty ParentContextProperty =
            BindableProperty.Create(nameof(ParentContext), typeof(object), typeof(ChatRoomProIncomingMessageImageGrid), default(object), BindingMode.OneWay);

        public object ParentContext
        {
            get => GetValue(ParentContextProperty);
            set => SetValue(ParentContextProperty, value);
        }

        public ChatRoomProIncomingMessageImageGrid()
        {
            InitializeComponent();
        }

        private async void MessageImageSource_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
            var cachedImage = (FFImageLoading.Forms.CachedImage)sender;

            // The handler relies on the image's BindingContext being a ChatRoomMessage; any other
            // context makes this cast throw.
            var message = (ChatRoomMessage)cachedImage.BindingContext;

            // Once ImageSourceRetry reaches 5, errors are ignored, so a count starting at 0 allows
            // five reloads.
            if (message.ImageSourceRetry < 5)
            {
                await Task.Delay(800);

                // The source is kept aside because it is blanked next, so that restoring it is a
                // real value change rather than a repeat of the same value.
                var originalSource = message.ImageSource;

                message.ImageSource = string.Empty; //使用空白先Reset掉
                message.ImageSource = originalSource; //重新給ImageSource
                message.ImageSourceRetry++; // 加上下載次數
            }
        }
    }
}
