// Stand-in for the ValnoDor server: the pictures of the users' icons, as uploaded.
namespace ValnoDorServer
{
    public partial class ServerState
    {
        // By user id: the icon's file name and bytes.
        public Dictionary<long, (string Name, byte[] Bytes)> UserIcons { get; } = new();
    }
}
