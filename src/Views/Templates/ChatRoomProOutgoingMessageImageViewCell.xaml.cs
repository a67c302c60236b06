/*
 * Chat list cell for outgoing image messages, with a bindable ParentContext property that lets its
 * XAML template bind to an object from outside the item.
 */
using ChatPointX.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomProOutgoingMessageImageViewCell : ViewCell
    {
        public ChatRoomProOutgoingMessageImageViewCell()
        {
            // Builds the visual tree declared in the paired XAML, which is compiled ahead of time
            // because of the XamlCompilation attribute.
            InitializeComponent();
        }

        /// <summary>
        /// Registered as ParentContext, of type object, with a null default.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty =
           BindableProperty.Create("ParentContext", typeof(object), typeof(ChatRoomProOutgoingMessageImageViewCell), null,
               propertyChanged: OnParentContextPropertyChanged);
        public object ParentContext
        {
            get { return GetValue(ParentContextProperty); }
            set { SetValue(ParentContextProperty, value); }
        }

        static private void OnParentContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != oldValue && newValue != null)
            {
                ((ChatRoomProOutgoingMessageImageViewCell)bindable).ParentContext = newValue;
            }
        }
    }
}
