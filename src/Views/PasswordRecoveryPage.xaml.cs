/*
 * Defines a Xamarin.Forms content page whose constructor builds its XAML-declared layout through
 * InitializeComponent.
 */
namespace ChatPointX.Views {
    
    
    public partial class PasswordRecoveryPage : global::Xamarin.Forms.ContentPage {
        public PasswordRecoveryPage(Prism.Events.IEventAggregator eventAggregator) {
            this.InitializeComponent();
        }
        ~PasswordRecoveryPage() {
        }
    }
}
