// Stand-in for Plugin.Connectivity (CrossConnectivity.Current.IsConnected).
namespace Plugin.Connectivity
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }

    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation : IConnectivity
    {
        // The device program switches the network with this.
        public bool IsConnected { get; set; } = true;
    }
}
