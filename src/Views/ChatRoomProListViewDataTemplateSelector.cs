/*
 * Picks the row template for each item in a richer chat message list by the item's runtime type.
 * It covers incoming and outgoing variants of plain, reply, image, file, link and simple messages,
 * plus a dummy row and an unread label row. All fourteen templates are built once in the
 * constructor and the same instances are reused for every matching item. On each selection, the
 * chosen template also receives the container's BindingContext through the matching cell type's
 * ParentContextProperty. Items of any type not listed here get null.
 */
using ChatPointX.Models;
using ChatPointX.Views.Templates;
using Xamarin.Forms;

namespace ChatPointX.Views
{
    class ChatRoomProListViewDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// One template per message kind and direction; each field is assigned exactly once in the
        /// constructor and only read afterwards.
        /// </summary>
        DataTemplate IncomingDataTemplate;
        DataTemplate OutgoingDataTemplate;

        DataTemplate IncomingReplyDataTemplate;
        DataTemplate OutgoingReplyDataTemplate;

        DataTemplate IncomingImageDataTemplate;
        DataTemplate OutgoingImageDataTemplate;

        DataTemplate IncomingFileDataTemplate;
        DataTemplate OutgoingFileDataTemplate;

        DataTemplate IncomingLinkDataTemplate;
        DataTemplate OutgoingLinkDataTemplate;

        DataTemplate IncomingSimpleDataTemplate;
        DataTemplate OutgoingSimpleDataTemplate;

        /// <summary>
        /// Templates for rows that have no incoming or outgoing variant.
        /// </summary>
        DataTemplate DummyDataTemplate;
        DataTemplate UnreadLabelDataTemplate;

        /// <summary>
        /// Each template is built from a cell type, so Xamarin.Forms creates a new cell of that
        /// type whenever it realises a row with the template.
        /// </summary>
        public ChatRoomProListViewDataTemplateSelector()
        {
            this.IncomingDataTemplate = new DataTemplate(typeof(ChatRoomProIncomingMessageViewCell));
            this.OutgoingDataTemplate = new DataTemplate(typeof(ChatRoomProOutgoingMessageViewCell));

            this.IncomingReplyDataTemplate = new DataTemplate(typeof(ChatRoomProIncomingMessageReplyViewCell));
            this.OutgoingReplyDataTemplate = new DataTemplate(typeof(ChatRoomProOutgoingMessageReplyViewCell));

            this.IncomingImageDataTemplate = new DataTemplate(typeof(ChatRoomProIncomingMessageImageViewCell));
            this.OutgoingImageDataTemplate = new DataTemplate(typeof(ChatRoomProOutgoingMessageImageViewCell));

            this.IncomingFileDataTemplate = new DataTemplate(typeof(ChatRoomProIncomingMessageFileViewCell));
            this.OutgoingFileDataTemplate = new DataTemplate(typeof(ChatRoomProOutgoingMessageFileViewCell));

            this.IncomingLinkDataTemplate = new DataTemplate(typeof(ChatRoomProIncomingMessageLinkViewCell));
            this.OutgoingLinkDataTemplate = new DataTemplate(typeof(ChatRoomProOutgoingMessageLinkViewCell));

            this.IncomingSimpleDataTemplate = new DataTemplate(typeof(ChatRoomProIncomingMessageSimpleViewCell));
            this.OutgoingSimpleDataTemplate = new DataTemplate(typeof(ChatRoomProOutgoingMessageSimpleViewCell));

            this.DummyDataTemplate = new DataTemplate(typeof(ChatRoomProDummyMessageViewCell));
            this.UnreadLabelDataTemplate = new DataTemplate(typeof(ChatRoomProUnreadLabelMessageViewCell));
        }

        /// <summary>
        /// Tests the item against each model type in turn and takes the first match. Because an is
        /// check also matches derived types, the order of these branches decides the outcome if one
        /// model type inherits from another listed later.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var message = item;
            // Starts as null, so a null item or an item of none of the listed types falls through
            // every branch and returns null.
            DataTemplate Dt = null;


            if (message is ChatRoomIncomingMessage)
            {
                Dt = IncomingDataTemplate;

                // The container's BindingContext is written onto the shared template, keyed by the
                // cell type's ParentContextProperty. Each later selection replaces the value left
                // by the previous one, so the template holds the context of the most recent
                // container.
                Dt.SetValue(ChatRoomProIncomingMessageViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomOutgoingMessage)
            {
                Dt = OutgoingDataTemplate;

                Dt.SetValue(ChatRoomProOutgoingMessageViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomIncomingMessageReply)
            {
                Dt = IncomingReplyDataTemplate;

                Dt.SetValue(ChatRoomProIncomingMessageReplyViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomOutgoingMessageReply)
            {
                Dt = OutgoingReplyDataTemplate;

                Dt.SetValue(ChatRoomProOutgoingMessageReplyViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomIncomingMessageImage)
            {
                Dt = IncomingImageDataTemplate;

                Dt.SetValue(ChatRoomProIncomingMessageImageViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomOutgoingMessageImage)
            {
                Dt = OutgoingImageDataTemplate;

                Dt.SetValue(ChatRoomProOutgoingMessageImageViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomIncomingMessageFile)
            {
                Dt = IncomingFileDataTemplate;

                Dt.SetValue(ChatRoomProIncomingMessageFileViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomOutgoingMessageFile)
            {
                Dt = OutgoingFileDataTemplate;

                Dt.SetValue(ChatRoomProOutgoingMessageFileViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomIncomingMessageLink)
            {
                Dt = IncomingLinkDataTemplate;

                Dt.SetValue(ChatRoomProIncomingMessageLinkViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomOutgoingMessageLink)
            {
                Dt = OutgoingLinkDataTemplate;

                Dt.SetValue(ChatRoomProOutgoingMessageLinkViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomIncomingMessageSimple)
            {
                Dt = IncomingSimpleDataTemplate;

                Dt.SetValue(ChatRoomProIncomingMessageSimpleViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomOutgoingMessageSimple)
            {
                Dt = OutgoingSimpleDataTemplate;

                Dt.SetValue(ChatRoomProOutgoingMessageSimpleViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomDummyMessage)
            {
                // Dummy rows get the container's context in the same way as message rows.
                Dt = DummyDataTemplate;

                Dt.SetValue(ChatRoomProDummyMessageViewCell.ParentContextProperty, container.BindingContext);
            }
            else if (message is ChatRoomUnreadLabelMessage)
            {
                // The unread label is the last type tested; any item not matched by this branch
                // keeps Dt as null.
                Dt = UnreadLabelDataTemplate;

                Dt.SetValue(ChatRoomProUnreadLabelMessageViewCell.ParentContextProperty, container.BindingContext);
            }

            return Dt;
        }
    }
}
