// The program names SharpPcap's types under other names; these aliases join them to the package's own types.
// SharpPcap's struct PacketCapture (the packet-arrival argument) is reached as PacketEventArgs, because the
// program has its own class PacketCapture.
global using CaptureDevice2 = SharpPcap.LibPcap.PcapDevice;
global using RawCapture = SharpPcap.RawCapture;
global using PacketArrivalHandler = SharpPcap.PacketArrivalEventHandler;
global using PacketEventArgs = SharpPcap.PacketCapture;
global using DeviceStatusHandler = SharpPcap.CaptureStoppedEventHandler;
global using StatusEventArgs = SharpPcap.CaptureStoppedEventStatus;
global using DeviceControl = SharpPcap.CaptureDeviceExtensions;
global using CaptureOperation = SharpPcap.DeviceModes;
global using InterfaceSource = SharpPcap.LibPcap.LibPcapLiveDeviceList;
global using CaptureFile = SharpPcap.LibPcap.CaptureFileReaderDevice;
