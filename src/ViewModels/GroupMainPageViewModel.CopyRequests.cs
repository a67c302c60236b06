/*
 * Three private async methods of the group page view model each send one storage request through
 * api_service and read the JSON reply, expecting an object whose "Result" entry holds a "success"
 * flag. A null reply is treated as a lost session and logs the user out, and any exception is
 * passed to the common handler with the page dialog service instead of being rethrown. Copy and
 * rename reload the listing of CurrentFolderID with parent_folder_id when they succeed, while
 * marking a copy changes nothing on the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Unity;
using Xamarin.Forms;
using Prism.Services;
using Newtonsoft.Json;
using ChatPointX.Services;
using FFImageLoading.Forms;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using Microsoft.AppCenter.Analytics;
using Prism.Events;

using Plugin.Multilingual;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {

        // Makes a copy of a file
        private async Task CopyFile(long file_id, string file_name)
        {
            try
            {
                dynamic result = await api_service.CopyFile(file_id, file_name, CurrentFolderID, "", "");

                if (result != null)
                {
                    // The reply is deserialized again for each check, so a reply such as
                    // {"Result":{"success":false,"error_code":-402}} is parsed twice and reaches
                    // the not-enough-space branch; a missing "Result" or "success" key throws and
                    // ends in the catch below.
                    if (Convert.ToBoolean(JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(result)["Result"]["success"]))
                    {
                        // refresh the list
                        await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, false);
                    }
                    else if (Convert.ToInt32(JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(result)["Result"]["error_code"]) == -402)
                    {
                        // Any other failing error code falls through with no message or refresh.
                        ChatPointX.Helpers.Common.HandleNotEnoughSpaceError(file_name);
                    }
                }
                else
                {
                    ChatPointX.Helpers.Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception ex)
            {
                // Because the exception is handled here and not rethrown, callers awaiting this
                // task never see the failure.
                ChatPointX.Helpers.Common.HandleCommonException(ex, _pageDialogService);
            }
        }


        // Notifies API that a particular file has been copied from group storage to user's storage
        private async Task MarkCopiedToMyStorage(long file_id)
        {
            try
            {
                dynamic result = await api_service.MarkCopiedToMyStorage(file_id);

                if (result != null)
                {
                    // Both outcomes of the flag are ignored, so only a null reply or an exception
                    // produces any visible effect.
                    if (Convert.ToBoolean(JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(result)["Result"]["success"]))
                    {
                        // do nothing
                    }
                }
                else
                {
                    ChatPointX.Helpers.Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception ex)
            {
                ChatPointX.Helpers.Common.HandleCommonException(ex, _pageDialogService);
            }
        }


        // Renames an existing folder
        private async Task RenameFolder(long folder_id, string new_folder_name)
        {
            try
            {
                // The new name comes first here, then the current folder, then the folder being
                // renamed.
                dynamic result = await api_service.RenameFolder(new_folder_name, CurrentFolderID, folder_id);

                if (result != null)
                {
                    // The refresh call's last argument is true here but false after a copy.
                    if (Convert.ToBoolean(JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(result)["Result"]["success"]))
                    {
                        // refresh the list
                        await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, true);
                    }
                }
                else
                {
                    ChatPointX.Helpers.Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception ex)
            {
                ChatPointX.Helpers.Common.HandleCommonException(ex, _pageDialogService);
            }
        }

    }
}
