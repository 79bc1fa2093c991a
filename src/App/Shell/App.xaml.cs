/*
 * Runs a WPF application inside a .NET generic host. Main creates the application object on an STA
 * thread, then MainAsync builds and starts the host, resolves the main window and its rendering
 * mode from the container, and runs the WPF message loop until shutdown. CreateHostBuilder layers
 * the configuration files, wires Serilog from that configuration and registers the windows, view
 * models and services. The built host is kept in a static field so GetServiceProvider can hand the
 * container to code that does not receive constructor injection.
 */
using CommunityToolkit.Mvvm.Messaging;
using MaterialDesignThemes.Wpf;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System.Net;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace App.Shell
{
    public sealed partial class HostedApplication : Application
    {
        /// <summary>
        /// Set once in MainAsync and read by GetServiceProvider.
        /// </summary>
        private static IHost? AppHost;
        private static IServiceProvider? s_serviceProvider;

        /// <summary>
        /// WPF requires its UI thread to be a single-threaded apartment, so the entry point carries
        /// this attribute.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new HostedApplication();
            // Loads the application-level XAML, including its resources, before any window is
            // resolved from the container.
            app.InitializeComponent();

            // Blocks Main until MainAsync completes, and that includes the whole lifetime of the
            // message loop started by app.Run.
            MainAsync(args, app).GetAwaiter().GetResult();
        }

        private static async Task MainAsync(string[] args, HostedApplication app)
        {
            // Force .NET to consider TLS 1.1 & 1.2
#pragma warning disable SYSLIB0014 // Type or member is obsolete
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11
                                                 | SecurityProtocolType.Tls12;
#pragma warning restore SYSLIB0014 // Type or member is obsolete

            AppHost = CreateHostBuilder(args).Build();

            try
            {
                Log.Information("Starting application...");
                await AppHost.StartAsync();

                // SettingsViewModel is registered as transient, so a fresh instance is resolved
                // here only to read the GPU flag; false forces software rendering.
                bool shouldUseHardwareAcceleration = AppHost.Services.GetRequiredService<SettingsViewModel>().IsGpuAccelerationEnabled;
                var window = AppHost.Services.GetRequiredService<MainWindow>();

                // The render mode can only be set on a window that already has a Win32 source;
                // when FromVisual yields none, this step is skipped and the default mode stays.
                if (PresentationSource.FromVisual(window) is HwndSource hwndSource)
                {
                    hwndSource.CompositionTarget.RenderMode = shouldUseHardwareAcceleration
                        ? RenderMode.Default
                        : RenderMode.SoftwareOnly;
                }

                app.MainWindow = window;
                app.MainWindow.Visibility = Visibility.Visible;
                // Run blocks until the application shuts down, so the host is stopped only after
                // the UI has gone.
                app.Run();

                await AppHost.StopAsync();
                Log.Information("Application exited gracefully");
            }
            catch (Exception e)
            {
                // Any exception escaping startup or the message loop is logged as fatal and its
                // message is shown to the user, and then the finally block flushes the log.
                Log.Fatal(e, "Application terminated unexpectedly");
                MessageBox.Show("A fatal exception has occurred. Failing gracefully\n\n" + e.Message, "Crazy URL", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally { Log.CloseAndFlush(); }
        }

        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration((ctx, builder) =>
                {
                    // Sources added here follow the default builder's own sources, and later
                    // sources override earlier ones, so settings.user.json wins over
                    // appsettings.local.json, which wins over user secrets.
                    builder.AddUserSecrets(typeof(HostedApplication).Assembly);
                    // Both files are required, so building the host throws if either is missing;
                    // reloadOnChange makes edits visible through IConfiguration without a restart.
                    builder.AddJsonFile("appsettings.local.json", optional: false, reloadOnChange: true);
                    builder.AddJsonFile("settings.user.json", optional: false, reloadOnChange: true);
                })
                .UseSerilog((ctx, cfg) => cfg.ReadFrom.Configuration(ctx.Configuration, new Serilog.Settings.Configuration.ConfigurationReaderOptions(typeof(Serilog.FileLoggerConfigurationExtensions).Assembly)))
                .ConfigureServices((context, services) =>
                {
                    // Singletons are shared by every consumer for the host's lifetime, while each
                    // transient registration, such as a dialog or browser window, gives every
                    // resolve a new instance.
                    services.AddSingleton<NavigationService, WindowNavigationService>();
                    services.AddSingleton<MainWindow>();
                    services.AddSingleton<MainViewModel>();
                    services.AddSingleton<ThemeManager>();
                    services.AddSingleton<LicenseViewModel>();
                    services.AddTransient<DialogWindow>();
                    services.AddTransient<BrowserWindow>();
                    services.AddTransient<RestreamWindow>();
                    services.AddSingleton<DeviceSettings, DeviceSettingsStore>();
                    services.AddSingleton<CaptureViewModel>();
                    services.AddSingleton<IRequestStore, RequestStore>();
                    services.AddSingleton<NetworkMonitorViewModel>();
                    services.AddTransient<SettingsViewModel>();
                    services.AddTransient<ProfileService>();
                    services.AddTransient<SetupWindow>();
                    services.AddSingleton<PacketCapture>();
                    services.AddSingleton<BrowserViewModel>();
                    services.AddTransient<ExportViewModel>();
                    services.AddTransient<ThemeService>();
                    services.AddSingleton<StreamManagerViewModel>();
                    services.AddSingleton<ProxyServiceHost>();
                    services.AddSingleton<DownloadService>();
                    // These factories pass only IConfiguration to the RtmpServer and ProcessRunner
                    // constructors.
                    services.AddSingleton<RtmpServer>(provider => new RtmpServer(provider.GetRequiredService<IConfiguration>()));
                    services.AddSingleton<ProcessRunner>(provider => new ProcessRunner(provider.GetRequiredService<IConfiguration>()));
                    services.AddSingleton<WeakReferenceMessenger>();
                    // IMessenger forwards to the concrete singleton, so both service types resolve
                    // the same messenger instance.
                    services.AddSingleton<IMessenger>(provider => provider.GetRequiredService<WeakReferenceMessenger>());
                    services.AddSingleton<AndroidProxy>();

                    // This allows us to inject the dispatcher into a constructor as a service. Useful if we don't want to hold onto window references
                    services.AddSingleton(_ => Application.Current.Dispatcher);
                    // Each resolve gets its own snackbar queue, which shows messages for three
                    // seconds and dispatches through the UI dispatcher registered above.
                    services.AddTransient<ISnackbarMessageQueue>(provider => new SnackbarMessageQueue(TimeSpan.FromSeconds(3.0d), provider.GetRequiredService<Dispatcher>()));
                });
        }

        /// <summary>
        /// Caches the host's provider on the first call; before the host is built this yields null,
        /// nothing is cached, and a later call tries again.
        /// </summary>
        public static IServiceProvider GetServiceProvider() => s_serviceProvider ??= AppHost?.Services!;
    }
}
