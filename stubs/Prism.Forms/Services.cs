// Stand-in for Prism.Forms' Prism.Services: the page dialog contract, and the service that shows its dialogs on the page on top.
using System.Threading.Tasks;
using Prism.Navigation;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
    }

    public class PageDialogService : IPageDialogService
    {
        /// <summary>
        /// Prism shows these dialogs on the application's MainPage; this stub calls the page found
        /// through TopPage instead.
        /// </summary>
        public Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            PageNavigationService.TopPage.DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            PageNavigationService.TopPage.DisplayAlert(title, message, acceptButton, cancelButton);

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons) =>
            PageNavigationService.TopPage.DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);
    }
}
