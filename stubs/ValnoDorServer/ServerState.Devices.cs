// Stand-in for the ValnoDor server: what the administration writes about a user's phone.
namespace ValnoDorServer
{
    public partial class ServerState
    {
        // The administration's description of a user's device, by "user id|device id".
        public Dictionary<string, string> DeviceDescriptions { get; } = new();
    }
}
