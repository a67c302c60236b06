/*
 * Defines a list cell template for an incoming reply message whose layout comes from compiled
 * XAML, and adds one bindable property, ParentContext, which holds any object and starts as null.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChatPointX.Helpers;
namespace ChatPointX.Views.Templates
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ChatRoomProIncomingMessageReplyViewCell : ViewCell
    {
        /// <summary>
        /// Registered with a null default and one-way binding, and OnParentContextPropertyChanged
        /// runs whenever the stored value changes.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty =
        BindableProperty.Create(
            nameof(ParentContext), typeof(object),
            typeof(ChatRoomProIncomingMessageReplyViewCell), null, Xamarin.Forms.BindingMode.OneWay,
            null, OnParentContextPropertyChanged);
        public ChatRoomProIncomingMessageReplyViewCell()
        {
            // Builds the cell's view tree from the compiled XAML.
            InitializeComponent();
        }


        /// <summary>
        /// Reads and writes through the bindable store, so bindings and code share one value.
        /// </summary>
        public object ParentContext
        {
            get
            {
                return GetValue(ParentContextProperty);
            }
            set
            {
                SetValue(ParentContextProperty, value);
            }
        }
        /// <summary>
        /// Acts only when the new value differs by reference from the old one and is not null.
        /// </summary>
        static void OnParentContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != oldValue)
            {
                if (newValue != null)
                    (bindable as ChatRoomProIncomingMessageReplyViewCell).ParentContext = newValue;
            }
        }
    }
}
