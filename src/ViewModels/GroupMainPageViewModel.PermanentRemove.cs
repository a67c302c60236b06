/*
 * Three private async operations send a list of ids to the API service and then reload the current
 * listing: permanent removal of folders, permanent removal of files, and setting the arch_on flag
 * on files. Each one awaits the service call and treats a null response as a reason to log out
 * through the navigation service. Otherwise it parses the JSON as a two-level dictionary, reads
 * Result.success, and on true calls GetFolderAndFileList with CurrentFolderID and
 * parent_folder_id. Any exception goes to HandleCommonException with the dialog service, including
 * one from a missing "Result" or "success" key.
 */
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using ChatPointX.Events;
using ChatPointX.Helpers;
using ChatPointX.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        #region Private Methods

        /// <summary>
        /// When success is false, nothing is refreshed and this method shows the user nothing.
        /// </summary>
        async Task PermanentRemoveFolder(List<long> folder_ids)
        {
            try
            {
                var result = await api_service.PermanentRemoveFolder(folder_ids);

                // A null response is handled as a lost session, so the user is logged out instead
                // of seeing an error dialog.
                if (result != null)
                {
                    Dictionary<string, Dictionary<string, dynamic>> data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(result);
                    // The expected body shape is {"Result": {"success": true}}, and a JSON boolean
                    // converts directly. A value Convert.ToBoolean cannot handle throws into the
                    // catch below.
                    if (Convert.ToBoolean(data["Result"]["success"]))
                    {
                        // The same folder and parent are reloaded so the removed folders drop out
                        // of the visible list.
                        await GetFolderAndFileList(CurrentFolderID, parent_folder_id);
                    }
                }
                else
                {
                    Helpers.Common.Logout(_navigationService);
                }
            }
            catch (Exception ex)
            {
                // Network, parsing and refresh failures all end up here rather than propagating to
                // the caller.
                Helpers.Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// This follows the same flow as PermanentRemoveFolder, but for file ids.
        /// </summary>
        async Task PermanentRemoveFile(List<long> file_ids)
        {
            try
            {
                var result = await api_service.PermanentRemoveFile(file_ids);

                if (result != null)
                {
                    Dictionary<string, Dictionary<string, dynamic>> data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(result);
                    if (Convert.ToBoolean(data["Result"]["success"]))
                    {
                        await GetFolderAndFileList(CurrentFolderID, parent_folder_id);
                    }
                }
                else
                {
                    Helpers.Common.Logout(_navigationService);
                }
            }
            catch (Exception ex)
            {
                Helpers.Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        /// <summary>
        /// arch_on is passed to the service unchanged together with the file ids.
        /// </summary>
        async Task SetArchOnFile(List<long> file_ids, bool arch_on)
        {
            try
            {
                var result = await api_service.SetArchOnFile(file_ids, arch_on);

                if (result != null)
                {
                    Dictionary<string, Dictionary<string, dynamic>> data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(result);
                    if (Convert.ToBoolean(data["Result"]["success"]))
                    {
                        await GetFolderAndFileList(CurrentFolderID, parent_folder_id);
                    }
                }
                else
                {
                    Helpers.Common.Logout(_navigationService);
                }
            }
            catch (Exception ex)
            {
                Helpers.Common.HandleCommonException(ex, _pageDialogService);
            }
        }

        #endregion
    }
}
