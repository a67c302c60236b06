using Xamarin.Forms;

namespace ChatPointX.Views
{
    public partial class ChatRoomIncomingMessageViewCell : ViewCell
    {
        /// <summary>
        /// Bindable so XAML can bind the cell to the page's context; OneWay means the cell never
        /// writes it back, and changes fire OnParentContextPropertyChanged.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty =
            BindableProperty.Create(
                propertyName: nameof(ParentContext),
                returnType: typeof(object),
                declaringType: typeof(ChatRoomIncomingMessageViewCell),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnParentContextPropertyChanged);
    }
}
