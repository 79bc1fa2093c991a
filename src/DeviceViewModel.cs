/*
 * Wraps a pcap capture device for display. Initialize copies its name, description and link type,
 * takes a friendly name from the device's text form, and probes whether promiscuous mode opens,
 * then closes the device. UpdatePacketCount turns the driver's cumulative received-packet
 * statistic into increments of the observable PacketCount.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using PacketDotNet;
using Serilog;
using SharpPcap;
using SharpPcap.LibPcap;

public sealed partial class DeviceViewModel : ObservableObject
{
    [ObservableProperty]
    private string _URL;

    [ObservableProperty]
    private long _packetCount;

    /// <summary>
    /// Last cumulative ReceivedPackets reading; UpdatePacketCount subtracts it from the next
    /// reading to get the delta.
    /// </summary>
    [ObservableProperty]
    private long _previousPacketCount;

    public string Name { get; set; }

    public string FriendlyName { get; set; }

    public string Description { get; set; }

    public string PacketStr { get; set; }

    public LinkLayers LinkLayerType { get; set; }

    public long ReceivedBytes { get; set; }

    public long TransmittedBytes { get; set; }

    public bool SupportsPromiscuousMode { get; set; }

    public PcapDevice Device { get; private set; }

    public void OpenDevice()
    {
        // Opens the device in promiscuous mode with a 1000 ms read timeout, the same call
        // CheckPromiscuousSupport uses as its probe.
        CaptureDeviceExtensions.Open(Device, DeviceModes.Promiscuous, 1000);
    }

    public void ReleaseDevice()
    {
        Device.Close();
    }

    private string GetFriendlyName(string text)
    {
        // A missing key leaves value null, which Initialize then replaces with Description.
        ParseFields(text).TryGetValue(StringTable.las(928560558), out string value);
        return value;
    }

    private Dictionary<string, string> ParseFields(string text)
    {
        var fields = new Dictionary<string, string>();
        foreach (string line in text.Split(new string[] { StringTable.las(928525296), StringTable.las(928536691), StringTable.las(928715018) }, StringSplitOptions.None))
        {
            // Each line is split at its first colon into a trimmed key and value; lines without a
            // colon are skipped, and a repeated key keeps the last value seen.
            int separator = line.IndexOf(':');
            if (separator > -1)
            {
                string key = line.Substring(0, separator).Trim();
                string value = line.Substring(separator + 1).Trim();
                fields[key] = value;
            }
        }
        return fields;
    }

    public void Initialize(PcapDevice device)
    {
        Device = device;
        Name = device.Name;
        Description = device.Description;
        FriendlyName = GetFriendlyName(device.ToString());
        if (string.IsNullOrWhiteSpace(FriendlyName))
        {
            FriendlyName = Description;
        }
        // LinkType is read while the device is open, so a closed device is first opened here in
        // normal mode.
        if (!device.Opened)
        {
            CaptureDeviceExtensions.Open(device, DeviceModes.None, 1000);
        }
        LinkLayerType = device.LinkType;
        ReceivedBytes = 0L;
        TransmittedBytes = 0L;
        PacketCount = 0L;
        SupportsPromiscuousMode = CheckPromiscuousSupport(device);
        // Initialize ends with the device closed, so capture needs a later OpenDevice call.
        device.Close();
    }

    private bool CheckPromiscuousSupport(PcapDevice device)
    {
        try
        {
            // Any exception from the promiscuous open counts as no support; on success the device
            // is closed again.
            CaptureDeviceExtensions.Open(device, DeviceModes.Promiscuous, 1000);
            device.Close();
            return true;
        }
        catch
        {
            return false;
        }
    }

    public void UpdatePacketCount()
    {
        try
        {
            uint received = Device.Statistics.ReceivedPackets;
            // Example: previous reading 100 and statistics now 150 give a delta of 50, so
            // PacketCount grows by 50 and 150 is stored for next time.
            long delta = received - _previousPacketCount;
            _previousPacketCount = received;
            PacketCount += delta;
        }
        catch (Exception ex)
        {
            // A failed statistics read is logged and PacketCount is left unchanged.
            Log.Error(ex, StringTable.las(928560571));
        }
    }
}
