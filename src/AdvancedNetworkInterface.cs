using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CrazyURL.Helpers;

/// <summary>
/// A network interface as the Android proxy window lists it: a name it may relabel and the IPv4
/// address a phone on that network uses for the proxy.
/// </summary>
public sealed class AdvancedNetworkInterface
{
    private readonly NetworkInterface _networkInterface;

    public AdvancedNetworkInterface(NetworkInterface networkInterface)
    {
        _networkInterface = networkInterface;
        Name = networkInterface.Name;
    }

    public string Name { get; set; }

    /// <summary>
    /// The first IPv4 unicast address, or an empty string when the interface has none.
    /// </summary>
    public string GetIpAddress()
    {
        return _networkInterface.GetIPProperties().UnicastAddresses
            .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
            .Select(a => a.Address.ToString())
            .FirstOrDefault() ?? string.Empty;
    }
}
