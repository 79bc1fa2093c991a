using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace CrazyURL.Helpers;

public static class NetworkHelper
{
    /// <summary>
    /// The interfaces that are up, without loopback and tunnel interfaces.
    /// </summary>
    public static IEnumerable<AdvancedNetworkInterface> GetPhysicalNetworkInterfaces()
    {
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
            .Select(n => new AdvancedNetworkInterface(n));
    }
}
