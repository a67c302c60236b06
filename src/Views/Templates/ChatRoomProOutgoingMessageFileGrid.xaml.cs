/*
 * Declares the grid for a file message sent by the user, loaded from its compiled XAML, with a
 * bindable ParentContext property that can hold any object, defaults to null, and can be set or
 * bound from outside.
 */
namespace ChatPointX.Views.Templates {
    
    
    /// <summary>
    /// ChatRoomProOutgoingMessageFileGrid
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ChatRoomProOutgoingMessageFileGrid : global::Xamarin.Forms.Grid {
        
        /// <summary>
        /// Registered with no default creator and no change callbacks, so setting it only stores
        /// the value and raises the usual bindable property change.
        /// </summary>
        public static readonly global::Xamarin.Forms.BindableProperty ParentContextProperty = global::Xamarin.Forms.BindableProperty.Create("ParentContext", typeof(object), typeof(ChatRoomProOutgoingMessageFileGrid), defaultValue: null, defaultValueCreator: null, propertyChanging: null, propertyChanged: null);
        
        public ChatRoomProOutgoingMessageFileGrid() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue, so bindings and direct sets read and
        /// write the same stored value.
        /// </summary>
        public object ParentContext {
            get {
                return ((object)(this.GetValue(global::ChatPointX.Views.Templates.ChatRoomProOutgoingMessageFileGrid.ParentContextProperty)));
            }
            set {
                this.SetValue(global::ChatPointX.Views.Templates.ChatRoomProOutgoingMessageFileGrid.ParentContextProperty, value);
            }
        }
    }
}
