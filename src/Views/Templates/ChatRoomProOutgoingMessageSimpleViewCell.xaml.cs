/*
 * Declares a chat cell template with compiled XAML and a bindable ParentContext value that
 * bindings can set separately from the cell's own item.
 */
namespace ChatPointX.Views.Templates
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ChatRoomProOutgoingMessageSimpleViewCell : global::Xamarin.Forms.ViewCell
    {
        /// <summary>
        /// Registers ParentContext as a one-way object property defaulting to null, with each
        /// change passed to OnParentContextPropertyChanged.
        /// </summary>
        public static readonly global::Xamarin.Forms.BindableProperty ParentContextProperty = global::Xamarin.Forms.BindableProperty.Create("ParentContext", typeof(object), typeof(ChatRoomProOutgoingMessageSimpleViewCell), null, global::Xamarin.Forms.BindingMode.OneWay, null, new global::Xamarin.Forms.BindableProperty.BindingPropertyChangedDelegate(OnParentContextPropertyChanged), null, null, null);
        public ChatRoomProOutgoingMessageSimpleViewCell() { InitializeComponent(); }

        public object ParentContext
        {
            get
            {
                return (object)GetValue(ParentContextProperty);
            }
            set
            {
                SetValue(ParentContextProperty, value);
            }
        }

        private static void OnParentContextPropertyChanged(global::Xamarin.Forms.BindableObject bindable, object oldValue, object newValue)
        {
            // The != compares object references, so a boxed value equal to the old one still
            // counts as a change; clearing to null does nothing here.
            if (newValue != oldValue && newValue != null)
            {
                (bindable as ChatRoomProOutgoingMessageSimpleViewCell).ParentContext = (object)newValue;
            }
        }
    }
}
