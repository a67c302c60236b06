/*
 * A Xamarin.Forms list cell for an incoming chat message, built from compiled XAML, with a
 * bindable ParentContext property for passing in an outer binding context.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ChatPointX.Helpers;

namespace ChatPointX.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomProIncomingMessageViewCell : ViewCell
    {
        public ChatRoomProIncomingMessageViewCell()
        {
            // Builds the XAML-defined layout, so it must run before any named element in that
            // layout is used.
            InitializeComponent();
        }

        /// <summary>
        /// One-way with a null default, so the value flows only from the binding source into the
        /// cell.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty =
            BindableProperty.Create(propertyName: "ParentContext",
            returnType: typeof(object),
            declaringType: typeof(ChatRoomProIncomingMessageViewCell),
            defaultValue: default(object),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnParentContextPropertyChanged);

        public object ParentContext
        {
            get { return (object)GetValue(ParentContextProperty); }
            set { SetValue(ParentContextProperty, value); }
        }

        /// <summary>
        /// Null or unchanged values are ignored; any other new value is assigned back to the same
        /// cell's ParentContext.
        /// </summary>
        private static void OnParentContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != oldValue && newValue != null)
            {
                (bindable as ChatRoomProIncomingMessageViewCell).ParentContext = newValue;
            }
        }

        /// <summary>
        /// Starts empty; protected so derived cells can add menu items.
        /// </summary>
        protected List<MenuItem> menu_items = new List<MenuItem>();
    }
}
