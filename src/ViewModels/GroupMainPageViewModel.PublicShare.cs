/*
 * Sends public-share requests for a folder or a file and reads back an item's share link into the
 * page's bound share-link properties. Both share methods take the same path: call the API, log out
 * when the response is null, parse the Result object, and on success reload the current folder
 * listing before returning true. GetShareLink sets ShareLinkUri, ShareLinkEnabled,
 * ShareLinkPassword and ShowShareLinkActions from the first returned row. Exceptions go to the
 * common handler, so the share methods then return false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using ChatPointX.Services;
using ChatPointX.Helpers;
using ChatPointX.Models;
using Newtonsoft.Json;
using ChatPointX.i18n;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        /// <summary>
        /// Returns true only when the server reports success, and reloads the listing first so
        /// callers see the updated items once the task completes.
        /// </summary>
        private async Task<bool> ShareFolderToPublic(long folder_id, bool share_external, string share_password)
        {
            try
            {
                var response = await api_service.ShareFolderToPublic(folder_id, share_external, share_password);
                if (response != null)
                {
                    var result = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, Dictionary<string, object>>>(response);
                    // A missing Result or success key throws KeyNotFoundException, which the catch
                    // turns into a false result.
                    if (Convert.ToBoolean(result["Result"]["success"]))
                    {
                        await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, true);
                        return true;
                    }
                    else
                    {
                        // Only this error code shows an alert; any other failure returns false
                        // without a message.
                        if ((string)result["Result"]["error_code"] == "-701") //ErrorCode_ExceedPublicShareLinkFileLimit
                        {
                            await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_ExceedPublicShareLinkFileLimit, AppResources.OK);
                        }
                        return false;
                    }
                }
                else
                {
                    // A null response is treated as an ended session: the user is logged out with
                    // an empty message and the method reports failure.
                    Common.Logout(_navigationService, "", false);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as ShareFolderToPublic but for a single file id, so changes to one
        /// usually belong in both.
        /// </summary>
        private async Task<bool> ShareFileToPublic(long file_id, bool share_external, string share_password)
        {
            try
            {
                var response = await api_service.ShareFileToPublic(file_id, share_external, share_password);
                if (response != null)
                {
                    var result = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, Dictionary<string, object>>>(response);
                    if (Convert.ToBoolean(result["Result"]["success"]))
                    {
                        await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, true);
                        return true;
                    }
                    else
                    {
                        if ((string)result["Result"]["error_code"] == "-701") //ErrorCode_ExceedPublicShareLinkFileLimit
                        {
                            await _pageDialogService.DisplayAlertAsync(AppResources.Error, AppResources.ErrorMsg_ExceedPublicShareLinkFileLimit, AppResources.OK);
                        }
                        return false;
                    }
                }
                else
                {
                    Common.Logout(_navigationService, "", false);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
                return false;
            }
        }

        private async Task GetShareLink(Document d)
        {
            try
            {
                // The comparison is ordinal and case-sensitive, so only a Type of exactly "folder"
                // sends 1; null or differently cased values send 0.
                int folder_flag = d.Type == "folder" ? 1 : 0;
                var response = await api_service.GetShareLink(d.ID, folder_flag);
                if (response != null)
                {
                    // Only the first table row is used; an empty table throws
                    // ArgumentOutOfRangeException before any property is set, and the catch hands
                    // it to the common handler.
                    var result = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, Dictionary<string, List<Dictionary<string, object>>>>>(response)["Result"]["Table"][0];
                    // The tag is appended to the host with no separator, e.g. host "h/" and tag
                    // "abc" give "h/abc", so the host value must carry any needed slash.
                    ShareLinkUri = Settings.CompanyHost + Convert.ToString(result["share_tag"]);
                    ShareLinkEnabled = Convert.ToBoolean(result["share_external"]);
                    ShareLinkPassword = Convert.ToString(result["share_password"]);
                    // Link actions are shown only while external sharing is enabled.
                    ShowShareLinkActions = ShareLinkEnabled;
                }
                else
                {
                    Common.Logout(_navigationService, "", false);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
    }
}
