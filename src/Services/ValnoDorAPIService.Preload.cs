/*
 * Fills the API response cache ahead of use for files and users. For each request it asks
 * IsAPICacheExist whether that URL and JSON body is already cached, and it calls the matching
 * fetch method only when it is not. PreloadFileDetail first makes sure the search-key list is
 * present, then loads each file's details, search-key index, archive entries and ancestor folders.
 * It collects group ids along the way and passes them to PreloadGroupDetail at the end.
 * PreloadUserDetail does the same for common chat groups per user.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Settings;
using Xamarin.Essentials;

namespace ChatPointX.Services
{
    public partial class ValnoDorAPIService
    {
        public async Task PreloadFileDetail(List<Object> files, long group_id = 0)
        {
            try
            {
                // The parameters are serialized, and that JSON string is then wrapped inside
                // searchParamJson to form the body that serves as the cache key.
                var search_key_dir = new
                {
                    AccessRightId = new List<string>() { "1" },
                    SearchKeyTypeId = new List<string>() { "1" },
                    IsFromSearchPage = new List<string>() { "0" }
                };
                var url = wcf_filefolder_uri + "GetSearchKeysDsJson";
                var syncdata = JsonConvert.SerializeObject(new { searchParamJson = JsonConvert.SerializeObject(search_key_dir) });
                var RecordExisted = IsAPICacheExist(url, syncdata);
                if (RecordExisted == false)
                {
                    // Runs only on a cache miss, so repeated preloads make no request for the
                    // search keys once they are held.
                    await GetSearchKeyList(true, false, true, 5);
                }

                // A positive group_id seeds the list; otherwise each uncached file contributes a
                // group id taken from its ancestor folders below.
                List<long> group_ids = new List<long>();
                if (group_id > 0)
                {
                    group_ids.Add(group_id);
                }

                foreach (dynamic file in files)
                {
                    // file is dynamic, so folder_id and file_id are bound at runtime and must
                    // exist on every element of files.
                    long folder_id = file.folder_id;
                    long file_id = file.file_id;
                    bool waitflag = false;

                    url = wcf_filefolder_uri + "GetFileDsJson";
                    syncdata = JsonConvert.SerializeObject(new
                    {
                        FolderId = folder_id,
                        Source = 2,
                        MakeFirstFileIsCurrentFlag = true,
                        CurrentFileTypeId = 0,
                        InputFileIdsStr = file_id.ToString(),
                        PageNo = 1,
                        GetAll = 1,
                        IsFromSearchPage = 1,
                        searchParamJson = JsonConvert.SerializeObject(new { SearchKeyTypeId = new List<string>() { "1" } })
                    });
                    RecordExisted = IsAPICacheExist(url, syncdata);
                    if (RecordExisted == false)
                    {
                        await GetFileList(folder_id, 2, true, 1, 1, new List<long>() { file_id });

                        await GetFileSearchKeyIndexList(new List<long>() { file_id });

                        await GetArchFileList(file_id);

                        url = wcf_filefolder_uri + "GetAllAncestorFoldersByFolderIdJson";
                        syncdata = JsonConvert.SerializeObject(new { FolderId = folder_id, IsIncludeFirstFolder = false });
                        dynamic response = string.Empty;
                        RecordExisted = IsAPICacheExist(url, syncdata);
                        // With a positive group_id and cached ancestors the call is skipped and
                        // response stays an empty string; without a group_id the call is always
                        // made, because its result supplies the group id.
                        if (RecordExisted == false || group_id <= 0)
                        {
                            response = await GetDataFromValnoDorAPI(url, syncdata);
                        }

                        if (group_id <= 0 && response != null)
                        {
                            Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>> jsondata = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<Dictionary<string, dynamic>>>>>(response);
                            // Picks the last row of Table, for example index 2 when three ancestor
                            // rows come back, and its id becomes a group id.
                            var data_entity = jsondata["Result"]["Table"][jsondata["Result"]["Table"].Count - 1];
                            group_ids.Add(Convert.ToInt64(data_entity["id"]));
                        }

                        waitflag = true;
                    }

                    // The one-second pause follows only files that triggered fetches; files found
                    // in the cache pass without delay.
                    if (waitflag == true)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                // Runs once after the loop with the seeded or collected ids, which may be an empty
                // list.
                await PreloadGroupDetail(group_ids);
            }
            catch (Exception exception)
            {
            }
        }

        public async Task PreloadUserDetail(List<long> user_ids)
        {
            try
            {
                bool waitflag = false;

                foreach (long user_id in user_ids)
                {
                    // Reset for each user so the pause applies only to users whose groups had to
                    // be fetched.
                    waitflag = false;

                    var url = wcf_filefolder_uri + "GetCommonChatGroupsJson";
                    var syncdata = JsonConvert.SerializeObject(new { userId = user_id });
                    var RecordExisted = IsAPICacheExist(url, syncdata);
                    if (RecordExisted == false)
                    {
                        await GetCommonChatGroupList(user_id);

                        waitflag = true;
                    }

                    if (waitflag == true)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                return;
            }
            catch (Exception exception)
            {
            }
        }
    }
}
