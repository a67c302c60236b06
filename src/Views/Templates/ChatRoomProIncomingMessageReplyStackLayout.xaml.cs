/*
 * A StackLayout template built from compiled XAML, with one bindable ParentContext property that
 * accepts any object.
 */
namespace ChatPointX.Views.Templates
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ChatRoomProIncomingMessageReplyStackLayout : Xamarin.Forms.StackLayout
    {
        /// <summary>
        /// Registered with no default or change callback, so the value starts null and setting it
        /// only stores it and raises property-change notification.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty ParentContextProperty =
            Xamarin.Forms.BindableProperty.Create(
                nameof(ParentContext),
                typeof(object),
                typeof(ChatRoomProIncomingMessageReplyStackLayout));

        public ChatRoomProIncomingMessageReplyStackLayout()
        {
            // Loads the paired XAML markup, which creates the layout's child views.
            this.InitializeComponent();
        }

        public object ParentContext
        {
            get { return GetValue(ParentContextProperty); }
            set { SetValue(ParentContextProperty, value); }
        }
    }
}
