/*
 * Loads conference domain entries into the shared conference_domains dictionary, first from cache
 * and then from the API, and runs folder actions (creating a subfolder, moving files and folders)
 * in the current folder. A null API response logs the user out, and a successful folder action
 * reloads the listing through GetFolderAndFileList with CurrentFolderID and parent_folder_id.
 * Other errors go to Common.HandleCommonException.
 */
using ChatPointX.Helpers;
using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : Prism.Mvvm.BindableBase, Prism.Navigation.INavigatedAware, Prism.IActiveAware, Prism.Navigation.IDestructible
    {
        private async Task GetConferenceDomainAllList(long conference_id)
        {
            try
            {
                dynamic json_results;

                json_results = string.Empty;
                // Cache failures are swallowed so that the API fetch below still runs.
                try
                {
                    json_results = await cache_service.GetConferenceDomainAllList(conference_id);
                    // Applying cached data first fills the list before the network call returns.
                    if (json_results != null)
                        UpdateConferenceDomainList(json_results);
                }
                catch (Exception)
                { }
                // The API result is merged after the cache result. UpdateConferenceDomainList only
                // adds codes that are missing, so an entry already loaded from the cache keeps its
                // cached values.
                json_results = await api_service.GetConferenceDomainAllList(conference_id);
                if (json_results != null)
                {
                    UpdateConferenceDomainList(json_results);
                }
                else
                {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception exception)
            {
                Common.HandleCommonException(exception, _pageDialogService);
            }
        }

        private void UpdateConferenceDomainList(dynamic conference_domain_data_src)
        {
            dynamic item_container;

            // Expects JSON shaped as {"Result": {"Table": [rows]}}. A missing key throws
            // KeyNotFoundException, which the cache path swallows and the API path reports.
            item_container = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(conference_domain_data_src)["Result"];
            foreach (var item in item_container["Table"])
            {
                var code = Convert.ToString(item["system_group_code"]);
                // The first row for a code wins. If two rows share a code, the second is skipped.
                if (!conference_domains.ContainsKey(code))
                {
                    var domain = new ConferenceDomain(item);
                    conference_domains.Add(code, domain);
                }
            }
        }

        private async Task CreateSubFolder()
        {
            try
            {
                dynamic results = await api_service.CreateChatGroupSubFolder(CurrentFolderID, SubFolderName);
                if (results != null)
                {
                    var json_results = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(results);
                    // The listing is refreshed only when success is true. A false result leaves
                    // the view unchanged and shows no message.
                    if (Convert.ToBoolean(json_results["Result"]["success"]))
                    {
                        await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, false);
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception exception)
            {
                Common.HandleCommonException(exception, _pageDialogService);
            }
        }

        private async Task MoveFolderAndFile(List<long> file_ids, List<long> folder_ids)
        {
            try
            {
                // The selected files and folders are moved into CurrentFolderID, the folder
                // currently shown.
                dynamic results = await api_service.MoveFolderAndFile(file_ids, folder_ids, CurrentFolderID);
                if (results != null)
                {
                    var json_results = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(results);
                    if (Convert.ToBoolean(json_results["Result"]["success"]))
                    {
                        await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, false);
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception exception)
            {
                Common.HandleCommonException(exception, _pageDialogService);
            }
        }
    }
}
