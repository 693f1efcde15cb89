// TEMPORARY (dropped when the dlna branch's Windows.Networking.cs is merged).
namespace Windows.Networking.Connectivity
{
    public static class NetworkInformation
    {
        public static ConnectionProfile InternetConnectionProfile = new ConnectionProfile();
        public static ConnectionProfile GetInternetConnectionProfile() => InternetConnectionProfile;
    }
    public class ConnectionProfile { public bool IsWwanConnectionProfile { get; set; } }
}
