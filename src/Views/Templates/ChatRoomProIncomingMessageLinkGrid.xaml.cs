/*
 * Grid control that builds its compiled XAML layout when constructed and exposes a two-way
 * bindable ParentContext property that can hold any object.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRoomProIncomingMessageLinkGrid : Grid
    {
        public ChatRoomProIncomingMessageLinkGrid()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Registered two-way with a null default, so values the template sets on ParentContext
        /// flow back to the bound source.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty =
            BindableProperty.Create("ParentContext", typeof(object), typeof(ChatRoomProIncomingMessageLinkGrid), null, BindingMode.TwoWay);
        public object ParentContext
        {
            get { return GetValue(ParentContextProperty); }
            set { SetValue(ParentContextProperty, value); }
        }
    }
}
