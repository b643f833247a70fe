// Stand-in for Plugin.Connectivity (CrossConnectivity.Current.IsConnected).
namespace Plugin.Connectivity
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }

    public static class CrossConnectivity
    {
        public static ConnectivityStandIn Current { get; } = new ConnectivityStandIn();
    }

    public class ConnectivityStandIn : IConnectivity
    {
        // The device program switches the network with this.
        public bool IsConnected { get; set; } = true;
    }
}
