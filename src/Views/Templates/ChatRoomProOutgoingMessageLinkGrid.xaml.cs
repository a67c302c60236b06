/*
 * Grid whose layout comes from compiled XAML and which adds a bindable ParentContext property that
 * can hold any object.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomProOutgoingMessageLinkGrid : Grid
    {
        /// <summary>
        /// Defaults to null and binds one-way, so a bound source updates this property but values
        /// set here are not pushed back.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty =
           BindableProperty.Create(propertyName: "ParentContext",
                                   returnType: typeof(object),
                                   declaringType: typeof(ChatRoomProOutgoingMessageLinkGrid),
                                   defaultValue: default(object),
                                   defaultBindingMode: BindingMode.OneWay);


        /// <summary>
        /// Reads and writes through the bindable property, so bindings and direct assignments share
        /// one stored value.
        /// </summary>
        public object ParentContext
        {
            get { return GetValue(ParentContextProperty); }
            set { SetValue(ParentContextProperty, value); }
        }

        public ChatRoomProOutgoingMessageLinkGrid()
        {
            // Builds the child elements declared in the XAML.
            InitializeComponent();
        }
    }
}
