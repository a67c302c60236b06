/*
 * Creates a note in the current folder through the API and, on success, reloads that folder's
 * listing so the note appears. A null API response logs the user out, and any exception goes to
 * the shared exception handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using Microsoft.AppCenter.Analytics;

using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

using ChatPointX.Models;
using ChatPointX.Services;
using ChatPointX.Helpers;
using System.Dynamic;
using Newtonsoft.Json;

namespace ChatPointX.ViewModels
{
    public partial class GroupMainPageViewModel : BindableBase, INavigatedAware, IActiveAware, IDestructible
    {
        public async Task CreateNote()
        {
            try
            {
                // An ExpandoObject lets the request fields be set as dynamic properties.
                dynamic param = new ExpandoObject();

                param.folder_id = CurrentFolderID;
                param.name = NoteName;

                var createRes = await api_service.CreateChatGroupNote(param);
                if (createRes == null)
                {
                    Common.Logout(_navigationService);
                    return;
                }

                // The response must be JSON with a "Result" object holding "success"; a missing
                // key throws and is caught below.
                Dictionary<string, Dictionary<string, dynamic>> res_data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(createRes);

                if (Convert.ToBoolean(res_data["Result"]["success"]))
                {
                    // Reloads using the same folder and parent IDs.
                    await GetFolderAndFileList(CurrentFolderID, parent_folder_id, false, false);
                }
            }
            catch (Exception ex)
            {
                Common.HandleCommonException(ex, _pageDialogService);
            }
        }
    }
}
