// Stand-in for the ValnoDor server: the pictures of the users' icons, as uploaded; the users'
// two-factor secrets.
namespace ValnoDorServer
{
    public partial class ServerState
    {
        // By user id: the icon's file name and bytes.
        public Dictionary<long, (string Name, byte[] Bytes)> UserIcons { get; } = new();
        // By user id: the two-factor secret (the key an authenticator app is given).
        public Dictionary<long, string> TfaSecrets { get; } = new();
    }
}
