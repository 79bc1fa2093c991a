/*
 * Prepares Android devices to send traffic through the app's capture proxy, and backs a WPF setup
 * panel. On construction it lists and ranks network interfaces and checks for ADB, downloading it
 * when the executable file is absent, before filling the device list. It also looks up a LAN
 * address and builds the current QR code URL. The QR URL, its description and the command
 * enablement are rebuilt when the QR type, the chosen interface, the LAN address, the selected
 * device or the capture view model's running flag change. The install, connect and uninstall
 * commands call AndroidProxy and report their outcome through InstallStatus and its brush.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using CrazyURL.Services;
using System.Windows;
using System.Windows.Controls;
using CrazyURL.Helpers;
using System.Windows.Media;
using System.Linq;
using System.IO;
using QRCoder;
using System.Security.Cryptography.X509Certificates;
using App.Shell;

public sealed partial class ProxySetupViewModel : ObservableObject
{
    /// <summary>
    /// Source of device lists, ADB checks, certificate data and proxy URLs for every command and QR
    /// refresh here.
    /// </summary>
    private readonly AndroidProxy _androidProxy;
    /// <summary>
    /// Supplies ListenPort and ProxyServerIsRunning, and receives IsAndroidProxyRunning and
    /// IsAndroidButtonEnabled after ConnectAsync.
    /// </summary>
    private readonly CaptureViewModel _captureViewModel;
    /// <summary>
    /// RefreshQrCode compares SelectedQrCodeType against these same MyLanguage strings, so the
    /// displayed option text doubles as the switch key.
    /// </summary>
    private readonly ObservableCollection<string> _qrCodeTypeOptions = new() { MyLanguage.QrCodeServerSmart, MyLanguage.QrCodeServerLocalHost, MyLanguage.QrCodeServerLan };

    [ObservableProperty]
    private string _selectedQrCodeType = MyLanguage.QrCodeServerSmart;

    /// <summary>
    /// RefreshQrCode sets these three together: an empty URL with a red brush when no code can be
    /// built, otherwise the URL with a green brush.
    /// </summary>
    [ObservableProperty] private string _qrCodeUrl = string.Empty; [ObservableProperty] private string _qrCodeDescription = string.Empty; [ObservableProperty] private Brush _qrCodeDescriptionBrush = Brushes.DarkGreen;
    public ObservableCollection<string> QrCodeTypeOptions => _qrCodeTypeOptions;
    /// <summary>
    /// Filled by LoadNetworkInterfaces, ordered from highest to lowest GetInterfacePriority.
    /// </summary>
    private readonly ObservableCollection<AdvancedNetworkInterface> _networkInterfaces = [];
    [ObservableProperty]
    private AdvancedNetworkInterface? _selectedNetworkInterface;
    public ObservableCollection<AdvancedNetworkInterface> NetworkInterfaces => _networkInterfaces;
    [ObservableProperty]
    private ObservableCollection<string> _devices = [];
    [ObservableProperty]
    private string _selectedDevice = string.Empty;
    [ObservableProperty]
    private bool _isBusy;
    [ObservableProperty]
    private string _installStatus = string.Empty;
    [ObservableProperty]
    private Brush _installStatusBrush = Brushes.DarkGreen;
    /// <summary>
    /// LAN host used when no interface is selected; every change rebuilds the QR code through
    /// OnLanIpChanged.
    /// </summary>
    [ObservableProperty]
    private string? _lanIp;

    public ProxySetupViewModel(AndroidProxy androidProxy, CaptureViewModel captureViewModel)
    {
        _androidProxy = androidProxy;
        _captureViewModel = captureViewModel;

        // Only ProxyServerIsRunning changes matter here; they are queued on the dispatcher so
        // command enablement and the QR rebuild run on the UI thread whichever thread raised the
        // event.
        _captureViewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(CaptureViewModel.ProxyServerIsRunning))
            {
                _ = Application.Current.Dispatcher.InvokeAsync(OnProxyRunningChanged);
            }
        };

        // Interfaces load first so SelectedNetworkInterface is already set for RefreshQrCode. The
        // device refresh and the LAN lookup are not awaited, so the QR built next can come before
        // the address, and OnLanIpChanged rebuilds it when the address arrives.
        LoadNetworkInterfaces();
        _ = RefreshDeviceListAsync();
        LoadLanIpAsync();
        RefreshQrCode();
    }


    partial void OnSelectedQrCodeTypeChanged(string value) => RefreshQrCode();

    /// <summary>
    /// Only the LAN QR type copies the interface address into LanIp; for other types the choice is
    /// kept, and RefreshQrCode reads it later. The explicit refresh covers an address equal to the
    /// current LanIp, which raises no change.
    /// </summary>
    partial void OnSelectedNetworkInterfaceChanged(AdvancedNetworkInterface? value)
    {
        if (value is not null && SelectedQrCodeType == MyLanguage.QrCodeServerLan)
        {
            LanIp = value.GetIpAddress();
            RefreshQrCode();
        }
    }

    /// <summary>
    /// CanConnect depends on SelectedDevice, so both commands must re-query CanExecute after every
    /// selection change.
    /// </summary>
    partial void OnSelectedDeviceChanged(string value)
    {
        _ = Application.Current.Dispatcher.InvokeAsync(OnDeviceSelectionChanged);
    }

    partial void OnLanIpChanged(string? value) => RefreshQrCode();

    [RelayCommand]
    private async Task RefreshDevicesAsync()
    {
        InstallStatus = MyLanguage.RefreshingDevices;
        await Application.Current.Dispatcher.InvokeAsync(() => IsBusy = true);

        List<string>? devices = await _androidProxy.ListDevicesAsync();
        // An empty list is reported as an error, and the previous Devices contents go with it, so
        // no disconnected device stays selectable.
        if (devices is null || devices.Count == 0)
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Devices.Clear();
                OnDeviceSelectionChanged();
                IsBusy = false;
                InstallStatus = MyLanguage.ErrorRefreshingDevices;
                InstallStatusBrush = Brushes.Red;
            });
            return;
        }

        // The existing collection is refilled rather than replaced, so bindings to Devices stay
        // attached; CanConnect and both commands are then re-queried against the new list.
        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            Devices.Clear();
            if (devices is not null)
            {
                foreach (string? device in devices)
                {
                    Devices.Add(device);
                }
            }

            IsBusy = false;
            OnPropertyChanged(nameof(CanConnect));
            InstallCertificateCommand.NotifyCanExecuteChanged();
            ConnectCommand.NotifyCanExecuteChanged();
        });

        InstallStatus = MyLanguage.RefreshedSuccessfuly;
        InstallStatusBrush = Brushes.DarkGreen;
    }

    [RelayCommand(CanExecute = nameof(CanConnect))]
    private async Task InstallCertificateAsync()
    {
        // Without a device the method returns before touching the busy flag or AndroidProxy.
        if (string.IsNullOrEmpty(SelectedDevice))
            return;

        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            IsBusy = true;
            InstallStatus = MyLanguage.InstallingCertificate;
        });

        // The brush is not set on either outcome, so it keeps the colour left by the previous
        // operation.
        bool result = await _androidProxy.CopyCertificate(SelectedDevice);

        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            IsBusy = false;
            if (result)
            {
                InstallStatus = MyLanguage.InstalledSuccessfuly;
            }
            else
            {
                InstallStatus = MyLanguage.InstallationError;
            }
        });
    }

    /// <summary>
    /// Points the connected phones at the running proxy (AndroidProxy.StartAsync); its message is
    /// the status, red when it starts with the error caption.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanConnect))]
    private async Task ConnectAsync()
    {
        // These assignments run directly instead of through the dispatcher as the other commands
        // do.
        IsBusy = true;
        InstallStatus = MyLanguage.ConnectingToDevice;

        string result = await _androidProxy.StartAsync(_captureViewModel.ListenPort);

        IsBusy = false;
        InstallStatus = result;
        // Success is judged only by the message prefix: any returned text not starting with that
        // caption, including an empty one, counts as success.
        bool failed = result.StartsWith(StringTable.las(928535566));
        InstallStatusBrush = failed ? Brushes.Red : Brushes.DarkGreen;
        // The state "Start phone proxy" leaves, so Stop resets the phone.
        _captureViewModel.IsAndroidProxyRunning = !failed;
        // The Android button is enabled again only after a failed start; a successful one disables
        // it and marks the phone proxy as running.
        _captureViewModel.IsAndroidButtonEnabled = failed;
    }

    [RelayCommand]
    private async Task UninstallCertificateAsync()
    {
        if (string.IsNullOrEmpty(SelectedDevice))
            return;

        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            IsBusy = true;
            InstallStatus = MyLanguage.ConnectingToDevice;
        });

        // The outcome is read from the message text. A message with either marker gets the failure
        // suffix, any other non-blank one gets the success suffix, and a blank one becomes
        // NotConnected. The brush is left unchanged.
        string message = await _androidProxy.UninstallCertificateAsync(SelectedDevice);

        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            IsBusy = false;
            if (!string.IsNullOrWhiteSpace(message))
            {
                if (message.Contains(MyLanguage.MessageCertExists) || message.Contains(MyLanguage.ErrorLoading))
                {
                    InstallStatus = $"{message} {MyLanguage.ConnectionFail}";
                }
                else
                {
                    InstallStatus = $"{message} {MyLanguage.ConnectedSuccessfuly}";
                }
            }
            else
            {
                InstallStatus = MyLanguage.NotConnected;
            }

            // The raw message is passed as a structured log argument, including when it is blank.
            Log.Information(StringTable.las(928552677), message);
        });
    }

    [RelayCommand]
    private void ShowQRCode()
    {
        // The URLs ignore the device, but the dialog still requires one to be selected.
        if (string.IsNullOrEmpty(SelectedDevice))
            return;

        int port = _captureViewModel.ListenPort;
        // All three URLs are built up front, whatever the dropdown shows. Unlike RefreshQrCode,
        // the LAN URL uses LanIp or Constants.Localhost and never SelectedNetworkInterface.
        X509Certificate2 certificate = _androidProxy.GetInstalledCertificate()!;
        string certBase64 = _androidProxy.GetCertificateBase64(certificate);
        string smartUrl = _androidProxy.CreateProxyUrl(StringTable.las(928559736), port, certBase64);
        string localHostUrl = _androidProxy.CreateProxyUrl(Constants.LocalHostAddress, port, certBase64);
        string lanUrl = _androidProxy.CreateProxyUrl(LanIp ?? Constants.Localhost, port, certBase64);

        // Modal chooser built in code: each button shows its URL's QR image in another modal
        // window, so the chooser closes only after that preview is dismissed.
        Window dialog = new()
        {
            Title = StringTable.las(928554792),
            Width = 300,
            Height = 200,
            WindowStartupLocation = WindowStartupLocation.CenterScreen
        };
        StackPanel panel = new() { Margin = new Thickness(20) };
        Button smartButton = new() { Content = MyLanguage.QrCodeServerSmart, Margin = new Thickness(0, 0, 0, 10) };
        Button localHostButton = new() { Content = MyLanguage.QrCodeServerLocalHost, Margin = new Thickness(0, 0, 0, 10) };
        Button lanButton = new() { Content = MyLanguage.QrCodeServerLan, Margin = new Thickness(0, 0, 0, 10) };
        panel.Children.Add(smartButton);
        panel.Children.Add(localHostButton);
        panel.Children.Add(lanButton);
        dialog.Content = panel;

        smartButton.Click += (_, _) =>
        {
            ShowQrCodeImage(smartUrl);
            dialog.Close();
        };
        localHostButton.Click += (_, _) =>
        {
            ShowQrCodeImage(localHostUrl);
            dialog.Close();
        };
        lanButton.Click += (_, _) =>
        {
            ShowQrCodeImage(lanUrl);
            dialog.Close();
        };

        _ = dialog.ShowDialog();
    }

    private void ShowQrCodeImage(string url)
    {
        try
        {
            using QRCodeGenerator qrGenerator = new();
            using QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q);
            using QRCode qrCode = new(qrCodeData);
            using System.Drawing.Bitmap qrCodeImage = qrCode.GetGraphic(20); // 20 is the pixel size per module
            // The preview is shown modally inside the using scope, so the bitmap is disposed only
            // after the window closes.
            ImagePreviewWindow imagePreviewWindow = new();
            imagePreviewWindow.ShowBitmap(qrCodeImage);
            _ = imagePreviewWindow.ShowDialog();
        }
        catch (Exception ex)
        {
            // Any failure while generating or showing the code is logged and reported in a message
            // box instead of propagating to the click handler.
            Log.Error(ex, MyLanguage.ExportErrorTitle);
            _ = MessageBox.Show($"{MyLanguage.ErrorSaving}: {ex.Message}", MyLanguage.ExportErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void RefreshQrCode()
    {
        // Checks run in order: a stopped proxy gives the not-running text, a missing root
        // certificate gives the no-certificate text, and only then is a URL built for the selected
        // type, for example the LAN type with the proxy running and a certificate present.
        if (!_captureViewModel.ProxyServerIsRunning)
        {
            QrCodeUrl = string.Empty;
            QrCodeDescription = MyLanguage.QrCodeProxyNotRunning;
            QrCodeDescriptionBrush = Brushes.Red;
            return;
        }

        int port = _captureViewModel.ListenPort;
        X509Certificate2 certificate = _androidProxy.GetInstalledCertificate()!;
        if (certificate is null)
        {
            QrCodeUrl = string.Empty;
            QrCodeDescription = MyLanguage.QrCodeNoRootCert;
            QrCodeDescriptionBrush = Brushes.Red;
            return;
        }

        string certBase64 = _androidProxy.GetCertificateBase64(certificate);
        string url = string.Empty;
        string description = string.Empty;

        switch (SelectedQrCodeType)
        {
            // An unmatched type string falls to default and yields an empty URL and description,
            // still with the green brush.
            case string s when s == MyLanguage.QrCodeServerSmart:
                url = _androidProxy.CreateProxyUrl(StringTable.las(928559736), port, certBase64);
                description = MyLanguage.QrCodeSmart;
                break;
            case string s when s == MyLanguage.QrCodeServerLocalHost:
                url = _androidProxy.CreateProxyUrl(Constants.LocalHostAddress, port, certBase64);
                description = MyLanguage.QrCodeLocalhost;
                break;
            case string s when s == MyLanguage.QrCodeServerLan:
                // LAN host precedence: the selected interface's address first, then LanIp, then
                // Constants.Localhost.
                string? lanSource = SelectedNetworkInterface is not null
                    ? SelectedNetworkInterface.GetIpAddress()
                    : LanIp ?? Constants.Localhost;
                url = _androidProxy.CreateProxyUrl(lanSource, port, certBase64);
                description = MyLanguage.QrCodeLAN;
                break;
            default:
                url = string.Empty;
                description = string.Empty;
                break;

        }

        QrCodeUrl = url;
        QrCodeDescription = description; QrCodeDescriptionBrush = Brushes.DarkGreen;
    }

    private void LoadNetworkInterfaces()
    {
        try
        {
            // Interfaces without an address are skipped; the rest get a category prefix written
            // into their own Name, so "Wi-Fi 2" becomes the WiFi label followed by "Wi-Fi 2".
            // GetInterfacePriority later reads these prefixed names.
            NetworkInterfaces.Clear();
            string name;
            foreach (AdvancedNetworkInterface? networkInterface in NetworkHelper.GetPhysicalNetworkInterfaces())
            {
                if (string.IsNullOrEmpty(networkInterface.GetIpAddress()))
                    continue;
                name = networkInterface.Name;
                if (name.Contains("Wi-Fi") || name.Contains("WiFi") || name.Contains("Wireless") || name.Contains(StringTable.las(928557232)))
                {
                    name = $"{MyLanguage.WiFi} {name}";
                }
                else if (name.StartsWith("Local Area Connection") || name.Contains("Local Area"))
                {
                    name = $"{MyLanguage.LAN} {name}";
                }
                else if (name.Contains("USB") || name.Contains("RNDIS") || name.Contains("NDIS") || name.Contains(StringTable.las(928552905)))
                {
                    name = $"{MyLanguage.USB} {name}";
                }

                networkInterface.Name = name ?? string.Empty;
                NetworkInterfaces.Add(networkInterface);
            }

            if (NetworkInterfaces.Count > 0)
            {
                // Sorting is materialised into a list first because OrderByDescending is lazy and
                // the collection is cleared next. The sort is stable, so interfaces of equal
                // priority keep their discovery order.
                List<AdvancedNetworkInterface> sortedNetworkInterfaces = [.. NetworkInterfaces.OrderByDescending(GetInterfacePriority)];
                NetworkInterfaces.Clear();
                foreach (AdvancedNetworkInterface? ni in sortedNetworkInterfaces)
                {
                    NetworkInterfaces.Add(ni);
                }

                // Select the first (best) interface
                SelectedNetworkInterface = NetworkInterfaces[0];
            }
        }
        catch (Exception ex)
        {
            // Interfaces added before an exception stay in the list; only the status reports the
            // failure.
            Log.Error(ex, "Error loading interfaces");
            InstallStatus = MyLanguage.QrErrorLoadingNetworkInterfaces;
            InstallStatusBrush = Brushes.Red;
        }
    }

    /// <summary>
    /// Assigning LanIp raises OnLanIpChanged, which rebuilds the QR code with the resolved address.
    /// </summary>
    private async Task LoadLanIpAsync() => LanIp = await _androidProxy.GetLocalLanIpAddressAsync();

    /// <summary>
    /// Ranks 3 for wireless-like names, 2 for wired, 1 for USB-like, 0 otherwise; the first
    /// matching tier wins, so "Ethernet 2" scores 2 and a name matching both wireless and USB terms
    /// scores 3.
    /// </summary>
    private static int GetInterfacePriority(AdvancedNetworkInterface ni)
    {
        if (ni.Name.Contains(StringTable.las(928557247)) || ni.Name.Contains(StringTable.las(928557232)) || ni.Name.Contains("Wi-Fi") || ni.Name.Contains(StringTable.las(928552793)))
            return 3;
        if (ni.Name.Contains("Ethernet") || ni.Name.Contains("Local Area Connection") || ni.Name.Contains("Local Area"))
            return 2;
        if (ni.Name.Contains(StringTable.las(928552707)) || ni.Name.Contains("USB") || ni.Name.Contains("RNDIS") || ni.Name.Contains("NDIS") || ni.Name.Contains(StringTable.las(928552905)))
            return 1;
        return 0;
    }

    /// <summary>
    /// If ADB is available, the devices are refreshed. If not and the executable file is missing,
    /// ADB is downloaded and checked again. If the file exists but ADB is unavailable, it is
    /// checked once more. Each failure branch ends with a red status and IsBusy false, and each
    /// success hands off to RefreshDevicesAsync, which clears IsBusy.
    /// </summary>
    private async Task RefreshDeviceListAsync()
    {
        bool hasADB = await _androidProxy.IsADBAvailableAsync();
        if (hasADB)
        {
            IsBusy = false;
            InstallStatus = MyLanguage.Ready;
            await RefreshDevicesAsync();
        }
        else
        {
            IsBusy = false;
            InstallStatus = MyLanguage.FErrorLoadingADB;
            InstallStatusBrush = Brushes.Red;

            if (!File.Exists(AndroidProxy.ADBPath))
            {
                InstallStatus = MyLanguage.FtLoadingADB;
                // IsBusy stays true across the download and the recheck until a failure branch or
                // RefreshDevicesAsync clears it.
                IsBusy = true;
                bool downloaded = await _androidProxy.DownloadAdbAsync();
                // After a successful download, an unavailable bridge is reported as not available.
                if (downloaded)
                {
                    InstallStatus = StringTable.las(928551605);
                    bool isAvailable = await _androidProxy.IsADBAvailableAsync();
                    if (isAvailable)
                    {
                        InstallStatus = StringTable.las(928551280);
                        InstallStatusBrush = Brushes.DarkGreen;
                        await RefreshDevicesAsync();
                    }
                    else
                    {
                        IsBusy = false;
                        InstallStatus = MyLanguage.FErrorLoadingADB;
                        InstallStatusBrush = Brushes.Red;
                    }
                }
                else
                {
                    IsBusy = false;
                    InstallStatus = StringTable.las(928551223);
                    InstallStatusBrush = Brushes.Red;
                }
            }
            else
            {
                InstallStatus = StringTable.las(928551398);
                bool isAvailable = await _androidProxy.IsADBAvailableAsync();
                if (isAvailable)
                {
                    await RefreshDevicesAsync();
                }
                else
                {
                    IsBusy = false;
                    InstallStatus = StringTable.las(928551297);
                    InstallStatusBrush = Brushes.Red;
                }
            }
        }
    }

    /// <summary>
    /// Same steps as OnDeviceSelectionChanged: both inputs of CanConnect can change here, and the
    /// QR text depends on whether the proxy is running.
    /// </summary>
    private void OnProxyRunningChanged()
    {
        OnPropertyChanged(nameof(CanConnect));
        InstallCertificateCommand.NotifyCanExecuteChanged();
        ConnectCommand.NotifyCanExecuteChanged();
        RefreshQrCode();
    }

    private void OnDeviceSelectionChanged()
    {
        OnPropertyChanged(nameof(CanConnect));
        InstallCertificateCommand.NotifyCanExecuteChanged();
        ConnectCommand.NotifyCanExecuteChanged();
        RefreshQrCode();
    }

    /// <summary>
    /// Shared CanExecute for installing and connecting: an empty SelectedDevice gives false
    /// whatever the proxy state, while a selected device with the proxy running gives true.
    /// </summary>
    public bool CanConnect => !string.IsNullOrEmpty(SelectedDevice) && _captureViewModel.ProxyServerIsRunning;
}
