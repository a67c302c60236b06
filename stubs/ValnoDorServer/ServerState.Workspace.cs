// Stand-in for the ValnoDor server: what the group workspace needs of its state besides folders and files.
namespace ValnoDorServer
{
    public partial class ServerState
    {
        // The address the server answers on (as the directory hands it out): the host of the files
        // that stand in a contact's folders for the other side's own (master_host), and of the links it hands out.
        public string Host { get; set; } = "";
    }
}
