/*
 * Xamarin.Forms view built from XAML compiled at build time, exposing one bindable property,
 * ParentContext.
 */
namespace ChatPointX.Views.Templates {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ChatRoomProIncomingMessageContentView : global::Xamarin.Forms.ContentView {
        
        /// <summary>
        /// Object-typed with a null default and one-way binding; with no validation, coercion or
        /// change callback, any value, null included, is stored as given.
        /// </summary>
        public static readonly global::Xamarin.Forms.BindableProperty ParentContextProperty = global::Xamarin.Forms.BindableProperty.Create("ParentContext", typeof(object), typeof(ChatRoomProIncomingMessageContentView), default(object), global::Xamarin.Forms.BindingMode.OneWay, default(global::Xamarin.Forms.BindableProperty.ValidateValueDelegate), default(global::Xamarin.Forms.BindableProperty.BindingPropertyChangedDelegate), default(global::Xamarin.Forms.BindableProperty.BindingPropertyChangingDelegate), default(global::Xamarin.Forms.BindableProperty.CoerceValueDelegate), default(global::Xamarin.Forms.BindableProperty.CreateDefaultValueDelegate));
        
        public ChatRoomProIncomingMessageContentView() {
            // Builds the view's elements from the compiled XAML.
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Goes through GetValue and SetValue, so direct sets and bindings share one stored value.
        /// </summary>
        public object ParentContext {
            get {
                return ((object)(this.GetValue(ChatRoomProIncomingMessageContentView.ParentContextProperty)));
            }
            set {
                this.SetValue(ChatRoomProIncomingMessageContentView.ParentContextProperty, value);
            }
        }
    }
}
