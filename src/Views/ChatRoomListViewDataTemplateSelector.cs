/*
 * Chooses the row template for each item in a chat message list. Items that are ChatRoomMessage
 * get an incoming or outgoing cell template depending on their Type, and the chosen template is
 * given the list container's BindingContext through the cell's ParentContextProperty.
 */
using ChatPointX.Models;
using System;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    class ChatRoomListViewDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate IncomingDataTemplate { get; set; }

        public DataTemplate OutgoingDataTemplate { get; set; }

        public ChatRoomListViewDataTemplateSelector()
        {
            this.IncomingDataTemplate = new DataTemplate(typeof(ChatRoomIncomingMessageViewCell));
            this.OutgoingDataTemplate = new DataTemplate(typeof(ChatRoomOutgoingMessageViewCell));
        }
        
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The as cast gives null for a null item or any other type, and such items get no
            // template.
            var messageVm = item as ChatRoomMessage;

            if (messageVm == null)
            {
                return null;
            }

            DataTemplate Dt;

            // Only the exact string "me" marks an outgoing message; every other value, null
            // included, is treated as incoming.
            if (messageVm.Type != "me")
            {
                Dt = IncomingDataTemplate;

                // The value is stored on the shared template instance, so each selection
                // overwrites it with the current container's context.
                Dt.SetValue(ChatRoomIncomingMessageViewCell.ParentContextProperty, container.BindingContext);
            }
            else
            {
                Dt = OutgoingDataTemplate;

                Dt.SetValue(ChatRoomOutgoingMessageViewCell.ParentContextProperty, container.BindingContext);
            }

            return Dt;
        }
    }
}
