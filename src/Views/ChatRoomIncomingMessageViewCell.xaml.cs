/*
 * Gives an incoming-message chat cell a one-way bindable ParentContext, an object slot apart from
 * its BindingContext, whose change callback writes each non-null new value back to the cell.
 */
using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class ChatRoomIncomingMessageViewCell : ViewCell
    {
        /// <summary>
        /// One-way by default, so values flow from a bound source into the cell but never back.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty =
            BindableProperty.Create(
                propertyName: nameof(ParentContext),
                returnType: typeof(object),
                declaringType: typeof(ChatRoomIncomingMessageViewCell),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnParentContextPropertyChanged);

        /// <summary>The cell itself, as the bindings of its parts name it.</summary>
        private ChatRoomIncomingMessageViewCell incoming_message;

        public object ParentContext
        {
            get { return GetValue(ParentContextProperty); }
            set { SetValue(ParentContextProperty, value); }
        }

        static void OnParentContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Compares references, and a null new value is never written back.
            if (newValue != oldValue && newValue != null)
                (bindable as ChatRoomIncomingMessageViewCell).ParentContext = newValue;
        }
    }
}
