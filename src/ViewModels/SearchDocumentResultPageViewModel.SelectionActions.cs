/*
 * Turns a menu choice made in selection mode into the matching action on the selected search
 * results, then leaves selection mode. GoAction reads the choice's Key through dynamic binding and
 * compares it with localized resource strings in turn. Single-item actions use the first selected
 * item, while forwarding passes a copy of the whole selection. Every matching branch ends by
 * calling CancelSelectionModeAction.
 */
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System.Linq;
using System.Windows.Input;
using ChatPointX.i18n;
using ChatPointX.Models;

namespace ChatPointX.ViewModels
{
    public partial class SearchDocumentResultPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// The argument must expose a Key member at run time. A key that matches none of the
        /// resource strings falls through and does nothing.
        /// </summary>
        private async void GoAction(object s)
        {
            if (((dynamic)s).Key == AppResources.VersionControl)
            {
                // Only the first selected item is used, so at least one item must be selected.
                var item = _selected_items[0];
                ManageVersionControl(item.Data);
                CancelSelectionModeAction();
            }
            else if (((dynamic)s).Key == AppResources.VersionControlOn)
            {
                SetVersionControlOn();
                CancelSelectionModeAction();
            }
            else if (((dynamic)s).Key == AppResources.VersionControlOff)
            {
                SetVersionControlOff();
                CancelSelectionModeAction();
            }
            else if (((dynamic)s).Key == AppResources.KeywordsMatrix)
            {
                GoToKeywordsMatrix(true);
                CancelSelectionModeAction();

            }
            else if (((dynamic)s).Key == AppResources.SearchKey) //Search keyword
            {
                // Passes null rather than a selected item.
                GoToFileKey(null);
                CancelSelectionModeAction();
            }
            else if (((dynamic)s).Key == AppResources.PhotoAnalysis)
            {
                var item = _selected_items[0];
                GoToPhotoAnalysis(item);
                CancelSelectionModeAction();
            }


            else if (((dynamic)s).Key == AppResources.Info)
            {
                var item = _selected_items[0];
                GoToFileDetail(item);
                CancelSelectionModeAction();
            }
            else if (((dynamic)s).Key == AppResources.ViewInFolder)
            {
                var item = _selected_items[0];
                ViewInFolder(item.Data);
                CancelSelectionModeAction();
            }
            else if (((dynamic)s).Key == AppResources.Share)
            {
                var item = _selected_items[0];
                // The item is captured before selection mode ends, and only then is it shared, the
                // reverse of the other branches.
                CancelSelectionModeAction();
                ShareFile(item.Data);
            }
            else if (((dynamic)s).Key == AppResources.Forward)
            {
                // ToList hands ForwardFile a separate list, so ending selection mode afterwards
                // does not alter it. The flag is false here and true for signed-in accounts.
                ForwardFile(_selected_items.ToList(),false);
                CancelSelectionModeAction();
            }
            else if (((dynamic)s).Key == AppResources.ForwardSignedInAccounts)
            {
                ForwardFile(_selected_items.ToList(),true);
                CancelSelectionModeAction();
            }
            else if (((dynamic)s).Key == AppResources.Cancel)
            {
                // Cancel only leaves selection mode.
                CancelSelectionModeAction();
            }
        }
    }

}
