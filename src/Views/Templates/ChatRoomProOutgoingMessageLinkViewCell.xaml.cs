/*
 * A Xamarin.Forms list cell, laid out in its compiled XAML, that carries an extra bindable
 * ParentContext value so that bindings inside the cell can reach an object beyond the item itself.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChatPointX.Helpers;

namespace ChatPointX.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ChatRoomProOutgoingMessageLinkViewCell : ViewCell
    {
        /// <summary>
        /// Defaults to null and binds one way, so changes arrive from the source and run
        /// OnParentContextPropertyChanged.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty =
          BindableProperty.Create(
              nameof(ParentContext),
              typeof(object),
              typeof(ChatRoomProOutgoingMessageLinkViewCell), null,
        BindingMode.OneWay, null, OnParentContextPropertyChanged, null, null);

        public ChatRoomProOutgoingMessageLinkViewCell()
        {
            InitializeComponent();
        }
        public object ParentContext
        {
            get { return GetValue(ParentContextProperty); }
            set { SetValue(ParentContextProperty, value); }
        }
        /// <summary>
        /// Writes only a changed, non-null value back through ParentContext; this handler ignores a
        /// null value.
        /// </summary>
        private static void OnParentContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != oldValue)
            {
                if (newValue != null)
                {
                    (bindable as ChatRoomProOutgoingMessageLinkViewCell).ParentContext = newValue;
                }
            }
        }
    }
}
