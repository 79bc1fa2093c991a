using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;
using PacketDotNet;
using SharpPcap;
using SharpPcap.LibPcap;
using Xunit;

public class PacketCaptureTests
{
    // One Ethernet/IPv4/TCP frame from 127.0.0.1 to 127.0.0.1 per destination port.
    private static string WriteCaptureFile(params ushort[] ports)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcap");
        var writer = new CaptureFileWriterDevice(path, FileMode.Create);
        writer.Open(LinkLayers.Ethernet);
        foreach (ushort port in ports)
        {
            var tcp = new TcpPacket(50000, port) { PayloadData = "x"u8.ToArray() };
            var ip = new IPv4Packet(IPAddress.Loopback, IPAddress.Loopback) { PayloadPacket = tcp };
            var mac = new PhysicalAddress(new byte[6]);
            writer.Write(new EthernetPacket(mac, mac, EthernetType.IPv4) { PayloadPacket = ip }.Bytes);
        }
        writer.Close();
        return path;
    }

    [Fact]
    public void CaptureFileOpensAsADeviceAndGivesBackTheWrittenPackets()
    {
        string path = WriteCaptureFile(80, 1935);
        try
        {
            var device = new DeviceViewModel();
            // OpenCaptureFile's device type; Initialize probes it and leaves it closed.
            device.Initialize(new CaptureFileReaderDevice(path));
            Assert.Equal(LinkLayers.Ethernet, device.LinkLayerType);
            Assert.True(device.SupportsPromiscuousMode);
            Assert.False(device.Device.Opened);

            device.OpenDevice();
            var ports = new List<int>();
            while (device.Device.GetNextPacket(out SharpPcap.PacketCapture e) == GetPacketStatus.PacketRead)
            {
                ports.Add(e.GetPacket().GetPacket().Extract<TcpPacket>().DestinationPort);
            }
            Assert.Equal(new[] { 80, 1935 }, ports);
            device.ReleaseDevice();
            Assert.False(device.Device.Opened);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ApplyingAFilterLosesNoRecordTheOwnerAddsUnderTheSharedLock()
    {
        // The owner (the capture list) adds rows under the lock it shares through BindRecords while
        // the settings apply a filter that lets every row through.
        var items = new ObservableCollection<NetworkData>();
        var collectionLock = new object();
        var capture = new PacketCapture();
        capture.BindRecords(items, collectionLock);
        const int count = 2000;
        for (int i = 0; i < count / 2; i++)
        {
            items.Add(new FullUrlItem { Url = "http://example.com/" + i });
        }
        var adder = Task.Run(() =>
        {
            for (int i = count / 2; i < count; i++)
            {
                lock (collectionLock)
                {
                    items.Add(new FullUrlItem { Url = "http://example.com/" + i });
                }
                Thread.Yield();
            }
        });
        while (!adder.IsCompleted)
        {
            capture.ApplyFilter(new FilterExpression());
        }
        adder.Wait();
        Assert.Equal(count, items.Count);
        Assert.Equal(count, items.Select(item => item.Url).Distinct().Count());
    }

    [Fact]
    public void HostOfAUrlOnItsSchemesDefaultPortHasNoPortSuffix()
    {
        // The RTMP row's Host: an rtmp URL has no default port, http(s) drop 80/443.
        Assert.Equal("live.example.com", RecordFactory.GetHostWithPort("rtmp://live.example.com/app"));
        Assert.Equal("example.com", RecordFactory.GetHostWithPort("https://example.com:443/a"));
        Assert.Equal(string.Empty, RecordFactory.GetHostWithPort(null));
    }
}
