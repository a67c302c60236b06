/*
 * Content view for an outgoing chat message, built from its compiled XAML, with one bindable
 * ParentContext property that holds any object.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomProOutgoingMessageContentView : ContentView
    {
        /// <summary>
        /// Registered under the name "ParentContext" to match the wrapper property below; it
        /// defaults to null and binds one way, from source to view.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty =
            BindableProperty.Create(propertyName: "ParentContext",
                returnType: typeof(object),
                declaringType: typeof(ChatRoomProOutgoingMessageContentView),
                defaultValue: default(object),
                defaultBindingMode: BindingMode.OneWay);

        public ChatRoomProOutgoingMessageContentView()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Keeps no field of its own; it reads and writes the bindable property's stored value.
        /// </summary>
        public object ParentContext
        {
            get { return GetValue(ParentContextProperty); }
            set { SetValue(ParentContextProperty, value); }
        }
    }
}
