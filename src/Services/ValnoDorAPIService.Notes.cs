using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace ChatPointX.Services
{
    public partial class ValnoDorAPIService
    {
        /// <summary>The content of a note on another account's host (its own host and token), read before a forward copies it here.</summary>
        public async Task<string> GetRemoteNoteContent(string account_key, string host, string token, long note_id, string note_name, double note_size)
        {
            string allParameter = JsonConvert.SerializeObject(new { note_id = note_id });
            var res = await GetDataFromValnoDorAPI(wcf_filefolder_uri + "GetChatGroupNoteByIDJson", allParameter, false, in_host: host, in_token: token);
            var rows = res == null ? null : JObject.Parse(Convert.ToString(res))["Result"]?["Table"] as JArray;
            return rows != null && rows.Count > 0 ? Convert.ToString(rows[0]["content"]) : string.Empty;
        }

        /// <summary>Creates a note in folder_id of account_key's store; gives the new note's id, 0 when it was not created.</summary>
        public async Task<long> CreateNote(string name, string description, string status, string keywords, string type, string account_key, long folder_id, string content)
        {
            var res = await CreateChatGroupNote(new { folder_id = folder_id, name = name, content = content, type = type }, account_key);
            var result = res == null ? null : JObject.Parse(Convert.ToString(res))["Result"];
            return result != null && (bool?)result["success"] == true ? (long?)result["id"] ?? 0 : 0;
        }
    }
}
