// Stand-in for the ValnoDor server: what the chat keeps beyond a message's text (its reply,
// attached file, mention, link preview, removal) and the users' chat text templates.
namespace ValnoDorServer
{
    public partial class ChatMessage
    {
        public long ReplyToId { get; set; }
        public long CommentFileId { get; set; }
        public long MentionUserId { get; set; }
        public string MentionUserTag { get; set; } = "";
        public string Link { get; set; } = "";
        public string LinkTitle { get; set; } = "";
        public string LinkDesc { get; set; } = "";
        public string LinkImage { get; set; } = "";
        public bool LinkImageIsLogo { get; set; }
        // Removed, and shown as such until recovered or removed for good (then it leaves Messages).
        public bool MarkDeleted { get; set; }
    }

    // A text template: TextKey is what the user types after "$" to insert TextValue. "Private"
    // templates are their writer's, "Public" ones every user's of the company.
    public class ChatTextTemplate
    {
        public long Id { get; set; }
        public string CompanyCode { get; set; }
        public long UserId { get; set; }
        public string Type { get; set; } = "Private";
        public string TextKey { get; set; }
        public string TextValue { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }

    public record Push(long UserId, string Token, Dictionary<string, string> Data);

    public partial class ServerState
    {
        public List<ChatTextTemplate> ChatTextTemplates { get; set; } = new();

        // The data messages sent to the users' devices (their PushTokens) through the push service.
        public List<Push> Pushes { get; } = new();

        // The most templates a user may have.
        public const int MaxChatTextTemplates = 50;
    }
}
