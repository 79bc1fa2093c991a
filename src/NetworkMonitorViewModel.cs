/*
 * Backs an interface-picker and capture-control view: it lists the live capture devices as
 * DeviceViewModel items, exposes them through a filterable ICollectionView, and drives a
 * PacketCapture service with whichever device or capture file is chosen. The constructor builds
 * the list, the view and a one-second timer, then restores the saved interface or falls back to
 * the busiest one. On each tick the timer opens any device that is not started and refreshes the
 * packet counts on the UI thread. StartCapture releases all devices before attaching the selected
 * one. Changes to Started are passed to callbacks registered through AddStartedHandler.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using SharpPcap.LibPcap;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Data;

public sealed partial class NetworkMonitorViewModel : ObservableObject
{
    /// <summary> 
    /// コレクションを管理する ICollectionView 
    /// </summary>
    private ICollectionView networkInterfacesView;
    /// <summary>
    /// Default view over NetworkInterfaces, created by SetCollectionView; the Show flags hide items
    /// from bound controls without removing them from the collection.
    /// </summary>
    public ICollectionView NetworkInterfacesView
    {
        get => networkInterfacesView;
        private set => networkInterfacesView = value;
    }
    #region Properties
    #region ネットワークインターフェース
    /// <summary>
    /// ネットワークインターフェース
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<DeviceViewModel> networkInterfaces;
    /// <summary>
    /// ネットワークデータ
    /// </summary>
    private ObservableCollection<NetworkData> networkDatas;
    public ObservableCollection<NetworkData> NetworkDatas
    {
        get => networkDatas;
        set => networkDatas = value;
    }
    #endregion
    #region パケットデータ
    /// <summary>
    /// パケットデータ
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<FullUrlItem> packetDatas;
    #endregion
    /// <summary>
    /// 設定
    /// </summary>
    private AppSettings settings;
    /// <summary>
    /// キャプチャ中のデバイス
    /// </summary>
    private PcapDevice activeDevice;
    /// <summary>
    /// パケット数更新用のタイマー
    /// </summary>
    private System.Timers.Timer timer;
    #region アクティブインターフェースを表示するか
    /// <summary>
    /// アクティブインターフェースを表示するか
    /// </summary>
    [ObservableProperty]
    private bool showActiveInterfaces;
    #endregion
    #region WiFiインターフェースを表示するか
    /// <summary>
    /// WiFiインターフェースを表示するか
    /// </summary>
    [ObservableProperty]
    private bool showWiFiInterfaces;
    #endregion
    #region Bluetoothインターフェースを表示するか
    /// <summary>
    /// Bluetoothインターフェースを表示するか
    /// </summary>
    [ObservableProperty]
    private bool showBluetoothInterfaces;
    #endregion
    #region 仮想インターフェースを表示するか
    /// <summary>
    /// 仮想インターフェースを表示するか
    /// </summary>
    [ObservableProperty]
    private bool showVirtualInterfaces;
    #endregion
    #region キャプチャ
    #region キャプチャのパケットカウント
    /// <summary>
    /// キャプチャのパケットカウント
    /// </summary>
    [ObservableProperty]
    private long currentInterfacePacketCount;
    #endregion

    #region
    /// <summary>
    /// イーサネットインターフェースを表示するか
    /// </summary>
    [ObservableProperty]
    private bool showEthernetInterfaces;
    #endregion

    /// <summary>
    /// パケットキャプチャ
    /// </summary>
    public PacketCapture CaptureService;

    #region 選択したネットワークインターフェース
    /// <summary>
    /// 選択したネットワークインターフェース
    /// </summary>
    [ObservableProperty]
    DeviceViewModel _selectedNetworkInterface;
    #endregion
    #region 解析中か
    /// <summary>
    /// 解析中か
    /// </summary>
    [ObservableProperty]
    private bool started;
    #endregion
    #endregion
    /// <summary>
    /// 解析状態の変更時に呼び出されるアクション
    /// </summary>
    private Action<bool> startedHandlers;
    #endregion

    public NetworkMonitorViewModel(PacketCapture captureService)
    {
        // The collection must exist before SetNetworkDevices fills it and SetCollectionView wraps
        // it.
        this.NetworkInterfaces = new ObservableCollection<DeviceViewModel>();
        this.CaptureService = captureService;

        this.packetDatas = new ObservableCollection<FullUrlItem>();
        // ネットワークデバイスリストを作ってセットする
        SetNetworkDevices();

        // CollectionViewを作成
        SetCollectionView();

        // パケット数の更新タイマーを開始
        StartRefreshTimer();

        // Settings are read after the list is filled; SetNetworkDevices is async void but has no
        // await on its normal path, so its loop finishes before it returns here.
        this.settings = SettingsProvider.Load();
        string savedInterfaceName = this.settings.DefaultInterfaceMacAdress;

        if (!string.IsNullOrEmpty(savedInterfaceName))
        {
            // The saved value is matched against each device's Name, ignoring case; if no device
            // matches, nothing is selected and SelectBestInterface is not called, since that
            // fallback runs only when the saved value is empty.
            var device = NetworkInterfaces.FirstOrDefault(item => item.Device.Name.Equals(savedInterfaceName, StringComparison.OrdinalIgnoreCase));
            if (device is not null)
            {
                this.SelectedNetworkInterface = device;
            }
        }
        else
        {
            SelectBestInterface();
        }
    }

    /// <summary>
    /// Handlers are combined into one multicast delegate; adding the same handler twice makes it
    /// run twice per change, and each removal takes out one occurrence.
    /// </summary>
    public void AddStartedHandler(Action<bool> handler)
    {
        this.startedHandlers += handler;
    }

    public void RemoveStartedHandler(Action<bool> handler)
    {
        this.startedHandlers -= handler;
    }

    /// <summary>
    /// A null collection is ignored; otherwise the collection and the lock object shared with its
    /// users are handed together to CaptureService.BindRecords.
    /// </summary>
    public void SendNetworkDatas(ObservableCollection<NetworkData> networkDatas, object collectionLock)
    {
        if (networkDatas == null) return;
        this.CaptureService.BindRecords(networkDatas, collectionLock);
    }

    /// <summary>
    /// Both delegates are passed straight to CaptureService.SetUrlCallbacks; this class keeps no
    /// reference to them.
    /// </summary>
    public void ApplyPacketFilter(Func<string, bool> predicate, Action<string> packetProcessing)
    {
        this.CaptureService.SetUrlCallbacks(predicate, packetProcessing);
    }

    /// <summary>
    /// ネットワークデバイスの一覧を作成する
    /// </summary>
    private async void SetNetworkDevices()
    {
        try
        {
            // Each device is wrapped, initialized and opened before it is added; if Initialize or
            // OpenDevice throws, the catch blocks below end the loop and later devices are not
            // listed.
            foreach (var nwInterface in LibPcapLiveDeviceList.New())
            {
                var device = new DeviceViewModel();
                device.Initialize(nwInterface);
                device.OpenDevice();
                NetworkInterfaces.Add(device);
            }
        }
        catch (DllNotFoundException e)
        {
            Log.Warning(e.Message, "他アプリケーションからの監視がはいってるみたいです");
            // Installation starts only when the dialog returns OK; at this await the method
            // returns to its caller, so code following a SetNetworkDevices call runs before
            // installation finishes.
            if (MessageBox.Show("表示したいURLやhost,Destinationなどにマウスのポインタを乗せると表示されます、自分のサイト以外はリダイレクト注意", "情報", MessageBoxButton.OK, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                await DriverInstaller.InstallAsync();
            }
        }
        catch (Exception ex)
        {
            // Any other failure is logged and shown, and the list keeps whatever devices were
            // added before the exception.
            Log.Error(ex, "インターフェースの取得に失敗しました");
            MessageBox.Show("インターフェースの取得に失敗しました" + ex.Message, "失敗", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void SetCollectionView()
    {
        NetworkInterfacesView = CollectionViewSource.GetDefaultView(NetworkInterfaces);
        // The predicate reads the Show flags each time it runs, so the change handlers at the end
        // of the class only call Refresh. Each enabled flag narrows the result further: with
        // ShowWiFiInterfaces and ShowEthernetInterfaces both on, a device stays visible only if
        // its upper-cased Description contains both WI-FI and ETHERNET.
        NetworkInterfacesView.Filter = (item) =>
        {
            // Items that are not DeviceViewModel are always hidden.
            if (item is DeviceViewModel ni)
            {
                // アクティブのみ表示の場合はパケット数が0ならスキップ
                if (ShowActiveInterfaces && ni.PacketCount == 0)
                {
                    return false;
                }
                // ワイヤレスLANのみ表示
                if (ShowWiFiInterfaces && !ni.Description.ToUpper().Contains("WI-FI"))
                {
                    return false;
                }
                // Virtualのみ表示
                if (ShowVirtualInterfaces && !ni.Description.ToUpper().Contains("VIRTUAL"))
                {
                    return false;
                }
                // Bluetoothのみ表示
                if (ShowBluetoothInterfaces && !ni.Description.ToUpper().Contains("BLUETOOTH"))
                {
                    return false;
                }
                // Ethernetのみ表示
                if (ShowEthernetInterfaces && !ni.Description.ToUpper().Contains("ETHERNET"))
                {
                    return false;
                }

                return true;
            }
            return false;
        };
    }

    /// <summary>
    /// 監視中のインターフェースを止めて、選択したインターフェースでキャプチャを開始する
    /// </summary>
    public void StartCapture()
    {
        // Every device is released and any running one stopped before the selected device is
        // attached.
        foreach (var networkInterface in NetworkInterfaces)
        {
            networkInterface.ReleaseDevice();
            if (networkInterface.Device.Started)
            {
                networkInterface.Device.StopCapture();
            }
        }
        // ロール解除してるからここでもう１回入ってない時だけしとく
        if (this.SelectedNetworkInterface == null)
        {
            // SelectBestInterface leaves the selection unchanged when no device has counted a
            // packet, which is why null is checked again below.
            SelectBestInterface();
        }

        if (SelectedNetworkInterface == null)
        {
            MessageBox.Show("インターフェースを選択してください", "情報", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // activeDevice is kept so StopCapture can read its Started state after detaching.
        activeDevice = SelectedNetworkInterface.Device;

        // バインドが切れるからもう1回やり直す
        this.CaptureService.Attach(activeDevice);
        // Started mirrors the device state rather than being forced true; the generated setter
        // calls OnStartedChanged, and so the registered handlers, only when the value actually
        // changes.
        Started = activeDevice.Started;

        StartRefreshTimer();
    }

    /// <summary>
    /// キャプチャの停止
    /// </summary>
    public void StopCapture()
    {
        // Started is read back from the device attached by the last StartCapture or
        // OpenCaptureFile call.
        this.CaptureService.Detach();

        Started = activeDevice.Started;
    }

    /// <summary>
    /// ネットワークインターフェースの更新
    /// </summary>
    [RelayCommand]
    public void RefreshNetworkInterfaces()
    {
        // Clearing empties the list and the view first; devices reappear as SetNetworkDevices adds
        // them, and Refresh re-applies the filter to the new items.
        NetworkInterfaces.Clear();
        SetNetworkDevices();
        StartRefreshTimer();
        NetworkInterfacesView.Refresh();
    }
    public void StartRefreshTimer()
    {
        // An existing timer is unsubscribed, stopped and disposed before its replacement is
        // created, so repeated calls leave only one timer subscribed to Timer_Elapsed.
        if (this.timer != null)
        {
            StopRefreshTimer();
        }
        this.timer = new System.Timers.Timer(1000);
        this.timer.Elapsed += this.Timer_Elapsed;
        this.timer.Start();
    }

    /// <summary>
    /// The timer is used without a null check, so StartRefreshTimer must have run at least once
    /// before this is called.
    /// </summary>
    public void StopRefreshTimer()
    {
        this.timer.Elapsed -= this.Timer_Elapsed;
        this.timer.Stop();
        this.timer.Dispose();
    }
    /// <summary>
    /// 各ネットワークインターフェースのパケット数を定期的に更新する
    /// </summary>
    private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        // System.Timers.Timer raises Elapsed on a thread-pool thread, and a tick can still arrive
        // after Stop; in that case the displayed count is reset instead of polling the devices.
        if (!this.timer.Enabled)
        {
            CurrentInterfacePacketCount = 0;
            return;
        }

        // The adapters are polled on the UI thread, which alone rebuilds the list and opens or
        // releases the devices, so the poll never runs in the middle of those.
        Application.Current.Dispatcher.Invoke(() =>
        {
            foreach (DeviceViewModel networkInterface in NetworkInterfaces)
            {
                if (!networkInterface.Device.Started)
                {
                    networkInterface.OpenDevice();
                }
                networkInterface.UpdatePacketCount();
            }
        });
        // This part runs on the timer thread after Invoke has returned; the count is zero whenever
        // the selected device is not started and stays unchanged when nothing is selected.
        if (SelectedNetworkInterface != null)
        {
            if (SelectedNetworkInterface.Device.Started)
                CurrentInterfacePacketCount = SelectedNetworkInterface.PacketCount;
            else
                CurrentInterfacePacketCount = 0;
        }
    }

    /// <summary>
    /// Picks the device with the strictly highest PacketCount: for counts 0, 5, 5, 3 the first 5
    /// wins because a tie does not replace the current choice, and if every count is 0 the
    /// selection is left as it was.
    /// </summary>
    public void SelectBestInterface()
    {
        DeviceViewModel selectedInterface = null;
        long curPacketCount = 0;

        // Any exception during the scan is swallowed, leaving the previous selection in place.
        try
        {
            foreach (var networkInterface in NetworkInterfaces)
            {
                if (networkInterface.PacketCount > curPacketCount)
                {
                    curPacketCount = networkInterface.PacketCount;
                    selectedInterface = networkInterface;
                }
            }

            if (selectedInterface is not null)
            {
                this.SelectedNetworkInterface = selectedInterface;
            }
        }
        catch (Exception) { }
    }
    /// <summary>
    /// The selection is checked before StartCapture, so this command never falls back to
    /// SelectBestInterface; the focused window is closed only once StartCapture has returned.
    /// </summary>
    [RelayCommand]
    private void StartCaptureAndCloseWindow()
    {
        if (SelectedNetworkInterface == null)
        {
            MessageBox.Show("インターフェースを選択してください", "情報", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Startメソッドを実行してからwindowを閉じる
        StartCapture();
        var activeWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
        activeWindow?.Close();
    }

    /// <summary>
    /// A pcap or pcapng file is opened as a CaptureFileReaderDevice and attached to the capture
    /// service like a live device, replacing activeDevice; cancelling the dialog changes nothing,
    /// and any failure is logged and shown.
    /// </summary>
    public void OpenCaptureFile()
    {
        try
        {
            var openFileDialog = new FileOpenDialog
            {
                Filter = "Capture files (*.pcap;*.pcapng)|*.pcap;*.pcapng",
                Title = "ファイルを選択する"
            };

            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                activeDevice = new CaptureFileReaderDevice(openFileDialog.FileName);
                this.CaptureService.Attach(activeDevice);
                Started = activeDevice.Started;
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, $"出力に失敗しました");
            System.Windows.MessageBox.Show($"出力に失敗しました" + ex.Message, "失敗", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Each Show flag change re-runs the view filter, since the view does not re-evaluate it by
    /// itself when these properties change.
    /// </summary>
    partial void OnShowActiveInterfacesChanged(bool value)
    {
        NetworkInterfacesView.Refresh();
    }

    partial void OnShowWiFiInterfacesChanged(bool value)
    {
        NetworkInterfacesView.Refresh();
    }

    partial void OnShowBluetoothInterfacesChanged(bool value)
    {
        NetworkInterfacesView.Refresh();
    }

    partial void OnShowVirtualInterfacesChanged(bool value)
    {
        NetworkInterfacesView.Refresh();
    }

    partial void OnShowEthernetInterfacesChanged(bool value)
    {
        NetworkInterfacesView.Refresh();
    }

    /// <summary>
    /// Runs whenever Started takes a new value and passes it to every registered handler; with none
    /// registered nothing happens.
    /// </summary>
    partial void OnStartedChanged(bool value)
    {
        this.startedHandlers?.Invoke(value);
    }
}
