/*
 * Defines a Grid whose layout comes from compiled XAML and adds one bindable property,
 * ParentContext, that bindings can set and read.
 */
namespace ChatPointX.Views.Templates {
    
    
    /// <summary>
    /// ChatRoomProIncomingMessageFileGrid
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ChatRoomProIncomingMessageFileGrid : global::Xamarin.Forms.Grid {
        
        /// <summary>
        /// Registered with a null default and no change or validation callbacks, so setting it only
        /// stores the value.
        /// </summary>
        public static readonly global::Xamarin.Forms.BindableProperty ParentContextProperty = global::Xamarin.Forms.BindableProperty.Create("ParentContext", typeof(object), typeof(ChatRoomProIncomingMessageFileGrid), defaultValue: null, defaultValueCreator: null, propertyChanging: null, propertyChanged: null);
        
        public ChatRoomProIncomingMessageFileGrid() {
            // Builds the children declared in the paired XAML; without this call the grid stays
            // empty.
            this.InitializeComponent();
        }
        
        public object ParentContext {
            get {
                // Reads the bindable property store rather than a field, so values set by bindings
                // are what callers see.
                return ((object)(this.GetValue(global::ChatPointX.Views.Templates.ChatRoomProIncomingMessageFileGrid.ParentContextProperty)));
            }
            set {
                this.SetValue(global::ChatPointX.Views.Templates.ChatRoomProIncomingMessageFileGrid.ParentContextProperty, value);
            }
        }
    }
}
