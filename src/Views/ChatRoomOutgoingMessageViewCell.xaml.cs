/*
 * Defines a list cell for outgoing chat messages whose layout comes from its compiled XAML. It
 * keeps a list of menu items and exposes ParentContext, whose value is stored through the bindable
 * property system.
 */
using ChatPointX.Models;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Security.Cryptography;

namespace ChatPointX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomOutgoingMessageViewCell : Xamarin.Forms.ViewCell
    {
        /// <summary>
        /// Starts empty and is protected so derived cells can add items.
        /// </summary>
        protected List<Xamarin.Forms.MenuItem> menu_items = new List<Xamarin.Forms.MenuItem>();

        /// <summary>The cell itself, as the bindings of its parts name it.</summary>
        private ChatRoomOutgoingMessageViewCell outgoing_message;

        public ChatRoomOutgoingMessageViewCell()
        {
            // Named parts from the XAML exist only after this call.
            InitializeComponent();
        }

        public object ParentContext
        {
            get
            {
                // Reads and writes go through ParentContextProperty, so bindings see each value.
                return GetValue(ParentContextProperty);
            }

            set
            {
                SetValue(ParentContextProperty, value);
            }
        }

        /// <summary>
        /// This is a Xamarin bug fix.
        /// </summary>
        static void OnParentContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null value is ignored; otherwise the new value, compared by reference with the old
            // one, is copied back onto the changed cell's ParentContext.
            if (newValue != oldValue && newValue != null)
                (bindable as ChatRoomOutgoingMessageViewCell).ParentContext = newValue;
        }
    }
}
