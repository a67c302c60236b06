/*
 * Defines a chat list cell whose layout comes from compiled XAML and which exposes a bindable
 * ParentContext object, so a template can give the cell a context beyond its own item.
 */
using System;
using System.Collections.Generic;
using ChatPointX.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomProOutgoingMessageViewCell : ViewCell
    {
        protected List<MenuItem> menu_items = new List<MenuItem>();

        public ChatRoomProOutgoingMessageViewCell()
        {
            // Builds the XAML-defined layout; it must run before any named element is used.
            InitializeComponent();
        }

        /// <summary>
        /// One-way and null by default; each change runs OnParentContextPropertyChanged.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty = BindableProperty.Create(
            propertyName: "ParentContext",
            returnType: typeof(Object),
            declaringType: typeof(ChatRoomProOutgoingMessageViewCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnParentContextPropertyChanged);

        /// <summary>
        /// Reads and writes go through the bindable property store, so bindings see them.
        /// </summary>
        public Object ParentContext
        {
            get { return (Object)GetValue(ParentContextProperty); }
            set { SetValue(ParentContextProperty, value); }
        }

        static void OnParentContextPropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            // Null and unchanged values are skipped, so clearing the value does nothing here.
            if (newValue != oldValue && newValue != null)
            {
                (bindable as ChatRoomProOutgoingMessageViewCell).ParentContext = newValue;
            }
        }
    }
}
