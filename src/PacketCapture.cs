/*
 * Captures packets from a pcap device, turns TCP payloads into URL records and adds them to a
 * collection shown on screen. Attach subscribes the handlers and starts capture, and each arriving
 * packet goes through ProcessCapturedPacket on the capture thread. Payloads to ports other than
 * 1935 are resolved into a record directly, while port 1935 traffic builds one record from state
 * gathered over several packets. Records go to the UI thread, where FilterAndAddResult applies the
 * advanced filter and the domain callback under the shared lock. BindRecords must run before
 * packets arrive, since building and adding records reads _items.
 */
using Serilog;
using PacketDotNet;
using SharpPcap;
using SharpPcap.LibPcap;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Windows;

public sealed class PacketCapture
{
    /// <summary>
    /// Null until BindRecords supplies the owner's collection; the owner's lock replaces the
    /// default _collectionLock at the same time.
    /// </summary>
    private ObservableCollection<NetworkData> _items;
    private PcapDevice _device;
    private BlockingCollection<RawCapture> _capturedPackets;
    private CancellationTokenSource _analysisToken;
    private Task _analysisTask;
    /// <summary>
    /// _currentUrl and _currentPath carry port 1935 state from one packet to the next and are read
    /// and written only by packet processing.
    /// </summary>
    private string _currentUrl;
    private string _currentPath;
    private string _hpsUrl;
    private string _currentMimeType;
    private int _currentPort;
    private PacketArrivalEventHandler _packetArrivalHandler;
    private CaptureStoppedEventHandler _statusHandler;
    private FilterExpression _advFilterExpression;
    private Func<string, bool> _domainFilterHandler;
    private Action<string> _updateAction;
    private readonly object _syncLock = new();
    private object _collectionLock = new();
    private ConcurrentDictionary<long, StringBuilder> _streamBuffers = new();
    private static readonly ILogger _logger = Serilog.Log.Logger;

    public PacketCapture()
    {
        _capturedPackets = new BlockingCollection<RawCapture>();
        _currentPort = 0;
        // With no saved advanced filter, an empty FilterExpression is used.
        AppSettings settings = SettingsProvider.Load();
        _advFilterExpression = settings.AdvFilterExpression ?? new FilterExpression();
    }

    public void BindRecords(ObservableCollection<NetworkData> items, object collectionLock)
    {
        _items = items;
        _collectionLock = collectionLock;
    }

    /// <summary>
    /// A domain filter returning true means the URL is excluded; updateAction receives each added
    /// URL while the lock is still held.
    /// </summary>
    public void SetUrlCallbacks(Func<string, bool> domainFilter, Action<string> updateAction)
    {
        _domainFilterHandler = domainFilter;
        _updateAction = updateAction;
    }

    public void Attach(PcapDevice device)
    {
        _device = device;
        // The handlers are kept in fields so the same delegate instances can be unsubscribed
        // later, and they are attached before Open and StartCapture so no early packet goes
        // unhandled.
        _packetArrivalHandler = new PacketArrivalEventHandler(HandleTcpPacket);
        _device.OnPacketArrival += _packetArrivalHandler;
        _statusHandler = new CaptureStoppedEventHandler(HandleCaptureStatus);
        _device.OnCaptureStopped += _statusHandler;
        CaptureDeviceExtensions.Open(_device, DeviceModes.None, 1000);
        _device.StartCapture();
    }

    public void Detach()
    {
        // Any exception during teardown is swallowed, so Detach never throws to its caller.
        try
        {
            DisposeResources();
            if (_device != null)
            {
                _device.OnPacketArrival -= new PacketArrivalEventHandler(HandleTcpPacket);
                _device.StopCapture();
                _device.Close();
                _analysisToken.Cancel();
                _analysisTask.Wait();
                _capturedPackets.Add(null);
                _device = null;
            }
        }
        catch (Exception)
        {
            // Ignoring
        }
    }

    private void DisposeResources()
    {
        if (_device != null)
        {
            _device.StopCapture();
            _device.Close();
            _device.OnPacketArrival -= _packetArrivalHandler;
            _device.OnCaptureStopped -= _statusHandler;
            _device = null;
        }
    }

    private void HandleCaptureStatus(object sender, CaptureStoppedEventStatus e)
    {
    }

    private void HandleTcpPacket(object sender, SharpPcap.PacketCapture e)
    {
        // GetPacket turns the event into a RawCapture on the capture thread.
        ProcessCapturedPacket(e.GetPacket());
    }

    private void ProcessCapturedPacket(RawCapture rawCapture)
    {
        FullUrlItem logItem = null;
        try
        {
            // Processing stops early for a null capture, a non-Ethernet frame, no IP layer, a
            // non-TCP payload, or message text that is empty after control bytes are stripped.
            if (rawCapture == null) return;
            Packet packet = Packet.ParsePacket(rawCapture.LinkLayerType, rawCapture.Data);
            if (!(packet is EthernetPacket)) return;
            IPPacket ip = packet.Extract<IPPacket>();
            if (ip == null) return;
            TcpPacket tcp = ip.PayloadPacket as TcpPacket;
            if (tcp == null) return;
            byte[] payload = tcp.PayloadData;
            if (payload == null) return;
            int destinationPort = tcp.DestinationPort;
            // Two decodings are kept: the stripped text feeds record resolution and the URL, while
            // the full UTF-8 text is searched for the query path.
            string messageText = ExtractMessageText(payload);
            string headerText = Encoding.UTF8.GetString(payload);
            if (string.IsNullOrEmpty(messageText)) return;
            if (destinationPort != 1935)
            {
                logItem = RecordFactory.Resolve(messageText);
                if (logItem != null)
                {
                    logItem.Port = destinationPort;
                }
            }
            // Port 1935 traffic is labelled RTMP below and handled as a small state machine across
            // packets.
            if (destinationPort == 1935)
            {
                if (string.IsNullOrEmpty(_currentUrl))
                {
                    _currentUrl = RecordFactory.ExtractEmbeddedUrl(messageText);
                    return;
                }
                if (string.IsNullOrWhiteSpace(_currentPath))
                {
                    _currentPath = RecordFactory.ExtractQueryUrl(headerText);
                    return;
                }
                if (!string.IsNullOrWhiteSpace(_currentUrl) && !string.IsNullOrWhiteSpace(_currentPath))
                {
                    string fullUrl = _currentUrl + @"/" + _currentPath;
                    logItem = new FullUrlItem
                    {
                        ContentType = @"video",
                        Url = fullUrl,
                        Id = _items.Count + 1,
                        Protocol = @"RTMP",
                        Path = _currentPath,
                        HeaderText = string.Empty,
                        StatusCode = string.Empty,
                        Port = destinationPort,
                        Host = RecordFactory.GetHostWithPort(_currentUrl)
                    };
                    if (_currentUrl.Contains(@".gif"))
                    {
                        logItem.Description = @"Image response: " + _currentUrl + @" Path: " + _currentPath;
                    }
                    // Clearing both fields lets the next stream start over with a new URL.
                    _currentUrl = string.Empty;
                    _currentPath = string.Empty;
                }
            }
            if (logItem != null)
            {
                // The list is bound to the screen, so the record is filtered and added on the UI
                // thread; the callback only queues it there and does not wait, so a Detach on the UI
                // thread (which waits for this capture thread) cannot deadlock with it.
                _ = Application.Current.Dispatcher.InvokeAsync(() => FilterAndAddResult(logItem));
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, @"Error processing captured packet");
        }
    }

    private void FilterAndAddResult(FullUrlItem record)
    {
        // Runs on the UI thread. With 4 items present the record gets Id 5, set before filtering,
        // so a rejected record still had an Id computed.
        record.Id = _items.Count + 1;
        // A record is added only if it matches the advanced filter and, when it has a URL and a
        // domain handler is set, the handler returns false.
        if (FilterMatcher.MatchesRequest(record, _advFilterExpression))
        {
            bool shouldAdd = true;
            if (_domainFilterHandler != null && !string.IsNullOrEmpty(record.Url))
            {
                shouldAdd = !_domainFilterHandler(record.Url);
            }
            if (shouldAdd)
            {
                lock (_collectionLock)
                {
                    _items.Add(record);
                    _updateAction?.Invoke(record.Url);
                }
            }
        }
    }

    private string ExtractMessageText(byte[] bytes)
    {
        var messageBuilder = new StringBuilder();
        // Bytes are decoded one at a time, so each byte of 0x80 or above becomes its own character
        // rather than joining a multi-byte UTF-8 character.
        foreach (var b in bytes)
        {
            switch (b)
            {
                case 0x00: // NUL
                case 0x02: // STX
                case 0x05: // ENQ
                // The control bytes and 0xC8 are dropped from the text entirely.
                case 0xC8: continue;
            }
            messageBuilder.Append(Encoding.UTF8.GetString(new[] { b }));
        }
        return messageBuilder.ToString();
    }

    public void ApplyFilter(FilterExpression advFilter)
    {
        // The new filter applies to later records and also prunes the current list; removed items
        // are not restored if the filter is later loosened, and kept items keep their Ids.
        _advFilterExpression = advFilter;
        RefreshFilteredCollection();
    }

    private void RefreshFilteredCollection()
    {
        // The matches are copied out with ToList before Clear, because the query is lazy and would
        // otherwise read the emptied collection. Snapshot, Clear and re-add all run under the shared
        // lock, so a record the owner adds meanwhile is neither lost nor added mid-enumeration.
        lock (_collectionLock)
        {
            List<NetworkData> filteredItems = _items.Where(item => FilterMatcher.MatchesRequest(item, _advFilterExpression)).ToList();
            _items.Clear();
            foreach (NetworkData filteredItem in filteredItems)
            {
                _items.Add(filteredItem);
            }
        }
    }
}
