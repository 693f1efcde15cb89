/*
 * Shared static helpers: a fixed lookup from three DLNA interface kinds to their GUIDs, and the
 * local address of the adapter behind the current internet connection profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Networking.Connectivity;

namespace LanbeLix
{
    internal static class Global
    {
        public const string PKEY_PNPX_ServiceControlUrl = "{656A3BB3-ECC0-43FD-8477-4AE0404A96CD},16388";

        
        /// <summary>
        /// Fixed table; only these three interface kinds have a GUID.
        /// </summary>
        private static Dictionary<DLNAInterface, Guid> dlnaGuids = new Dictionary<DLNAInterface, Guid>()
        {
            {DLNAInterface.RenderingControl, new Guid("8660e926-ff3d-580c-959e-8b8af44d7cde") },
            {DLNAInterface.ConnectionManager, new Guid("ae9eb9c4-8819-51d8-879d-9a42ffb89d4e") },
            {DLNAInterface.AVTransport, new Guid("4c38e836-6a2f-5949-9406-1788ea20d1d5") }
        };

        public static Guid GetDLNAInterfaceGuid(DLNAInterface interf) {
            if(dlnaGuids.ContainsKey(interf))
                return dlnaGuids[interf];
            // Any interface kind missing from the table ends here, so the caller gets an exception
            // rather than an empty GUID.
            throw new NullReferenceException("There is no GUID for this interface");
        }

        public static string CurrentIPAddress()
        {
            ConnectionProfile icp = NetworkInformation.GetInternetConnectionProfile();

            // With no internet profile, or a profile without an adapter, control falls through to
            // the exception below.
            if (icp != null && icp.NetworkAdapter != null)
            {
                // The first host name of that adapter is taken, e.g. of an IPv4 and an IPv6 one.
                var hostname = NetworkInformation.GetHostNames().FirstOrDefault(
                        hn => hn.IPInformation != null && hn.IPInformation.NetworkAdapter != null
                            && hn.IPInformation.NetworkAdapter.NetworkAdapterId == icp.NetworkAdapter.NetworkAdapterId
                    );

                if (hostname != null)
                {
                    // For an IP host name the canonical name is its address text.
                    return hostname.CanonicalName;
                }
            }
            throw new InvalidOperationException("Unable to get local IP address");
        }
    }
}
