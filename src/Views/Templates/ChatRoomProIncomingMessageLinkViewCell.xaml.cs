/*
 * Code-behind for a list cell template that shows an incoming link message, loading its compiled
 * XAML layout and exposing a bindable ParentContext value that can be set or bound from outside
 * the cell's own item.
 */
using ChatPointX.Helpers;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomProIncomingMessageLinkViewCell : ViewCell
    {

        public object ParentContext
        {
            get { return (object)this.GetValue(ParentContextProperty); }
            set { this.SetValue(ParentContextProperty, value); }
        }
        /// <summary>
        /// Defaults to null and binds one-way, so changes flow from the source into the cell only.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty = BindableProperty.Create(propertyName: nameof(ParentContext), returnType: typeof(object), declaringType: typeof(ChatRoomProIncomingMessageLinkViewCell), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnParentContextPropertyChanged);

        private static void OnParentContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The is object test rejects null, so a null new value makes this callback do nothing.
            if (newValue is object && newValue != oldValue)
            {
                ((ChatRoomProIncomingMessageLinkViewCell)bindable).ParentContext = newValue;
            }
        }

        public ChatRoomProIncomingMessageLinkViewCell()
        {
            // Builds the elements declared in the XAML; this must run before any of them is used.
            InitializeComponent();
        }
    }
}
