/*
 * Shows a registration web page inside a WebView that fills the page; on Android, each appearance
 * loads the UserCenter/PublicUserReg path over https on ConnectionDetails.Host, and Destroy clears
 * the source.
 */
using Xamarin.Forms;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace ChatPointX.Views
{
    public partial class PublicUserRegistrationPage : ContentPage, IDestructible
    {
        private WebView webView;

        /// <summary>
        /// Must run before OnAppearing or Destroy, which both use webView.
        /// </summary>
        private void InitializeComponent()
        {
            webView = new WebView();
            Content = webView;
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Other platforms get no source, so the page stays blank.
            if (Device.RuntimePlatform == Device.Android)
            {
                webView.Source = new UrlWebViewSource { Url =  string.Format("{0}/UserCenter/PublicUserReg","https://"+ ConnectionDetails.Host) };;
            }
        }
        /// <summary>
        /// 界面销毁
        /// </summary>
        public void Destroy()
        {
            webView.Source = null;
        }
    }
}
