/*
 * Renames a file or removes folders or files through api_service, parses the JSON reply and, when
 * the server reports success, reloads the current folder's listing with GetFolderAndFileList. All
 * three methods share one pattern: a null reply logs the user out, and any exception goes to
 * Common.HandleCommonException. They read CurrentFolderID and parent_folder_id, so the refreshed
 * listing is whichever folder the page shows at that moment.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using System;
using System.Collections.Generic;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using System.Threading.Tasks;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Plugin.Permissions.Abstractions;
using FFImageLoading.Forms;
using ChatPointX.i18n;
using ChatPointX.Views;
using FFImageLoading.Cache;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using FFImageLoading.Transformations;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// The reply must be a JSON object whose "Result" object holds a "success" value; if that
        /// key is missing, the dictionary lookup throws and the catch block handles it.
        /// </summary>
        private async Task RenameFile(long file_id, string new_file_name)
        {
            try
            {
                var rename_file_res = await api_service.RenameFile(new_file_name, CurrentFolderID, file_id);

                if (rename_file_res != null)
                {
                    Dictionary<string, Dictionary<string, dynamic>> rename_file_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(rename_file_res);

                    // A false "success" leaves the listing as it is and shows nothing to the user.
                    if (Convert.ToBoolean(rename_file_dict["Result"]["success"]))
                    {
                        // The boolean arguments are passed through unchanged to
                        // GetFolderAndFileList, whose own code defines what they do.
                        await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, true);
                    }
                }
                else
                {
                    // A null reply from api_service is handled here as a failed session and sends
                    // the user to logout.
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }

        /// <summary>
        /// Takes a list of folder ids, so one request can remove several folders; a shown listing
        /// is reloaded only after the whole reply parses.
        /// </summary>
        private async Task RemoveFolder(List<long> folder_ids)
        {
            try
            {
                var remove_folder_res = await api_service.RemoveFolder(folder_ids);

                if (remove_folder_res != null)
                {
                    Dictionary<string, Dictionary<string, dynamic>> remove_folder_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(remove_folder_res);

                    if (Convert.ToBoolean(remove_folder_dict["Result"]["success"]))
                    {
                        await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, true);
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }

        /// <summary>
        /// Same flow as RemoveFolder, but for the file ids picked in the current folder.
        /// </summary>
        private async Task RemoveFile(List<long> file_ids)
        {
            try
            {
                var remove_file_res = await api_service.RemoveFile(file_ids);

                if (remove_file_res != null)
                {
                    Dictionary<string, Dictionary<string, dynamic>> remove_file_dict = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(remove_file_res);

                    if (Convert.ToBoolean(remove_file_dict["Result"]["success"]))
                    {
                        await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, true);
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception e)
            {
                Common.HandleCommonException(e, _pageDialogService);
            }
        }

    }
}
