// Stand-in for Plugin.Connectivity: IsConnected from the machine's network interfaces.
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new MachineConnectivity();
    }

    class MachineConnectivity : IConnectivity
    {
        // True when an interface other than loopback or a tunnel is up.
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
    }
}
