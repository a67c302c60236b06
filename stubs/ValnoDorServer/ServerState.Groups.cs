// Stand-in for the ValnoDor server: the settings of groups (admins, who may write, hidden past
// messages) and the icons of groups and conferences, as their pages set them.
namespace ValnoDorServer
{
    // A group's own settings. WritePolicyLevel, the lowest account level that may write: 3 the
    // group's owner, 2 the owner and the group's admins, 1 the company's internal users, 0 every member.
    public class GroupSetting
    {
        public long GroupId { get; set; }
        public List<long> AdminIds { get; set; } = new();
        public bool HidePastMessages { get; set; }
        public int WritePolicyLevel { get; set; } = 0;
    }

    public partial class ServerState
    {
        public List<GroupSetting> GroupSettings { get; set; } = new();

        // The bytes of the uploaded icons, by "group/{id}/{file}" or "conference/{id}/{file}".
        public Dictionary<string, byte[]> IconBytes { get; } = new();

        public GroupSetting SettingOf(long groupId)
        {
            var setting = GroupSettings.FirstOrDefault(s => s.GroupId == groupId);
            if (setting == null) GroupSettings.Add(setting = new GroupSetting { GroupId = groupId });
            return setting;
        }

        // The group's owner and its admins may change the group.
        public bool ManagesGroup(Group g, long userId) => g.OwnerId == userId || SettingOf(g.Id).AdminIds.Contains(userId);

        public bool MayWrite(Group g, long userId)
        {
            var user = FindUser(userId);
            return SettingOf(g.Id).WritePolicyLevel switch
            {
                3 => g.OwnerId == userId,
                2 => ManagesGroup(g, userId),
                1 => !user.ExternalUser,
                _ => true,
            };
        }
    }
}
