using System.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace App.Shell;

/// <summary>
/// The restream window: the RTMP push streams of the StreamManagerViewModel singleton and its
/// commands.
/// </summary>
public sealed partial class RestreamWindow : Window
{
    public RestreamWindow(RtmpServer rtmpServer, ProcessRunner processRunner)
    {
        InitializeComponent();
        DataContext = HostedApplication.GetServiceProvider().GetRequiredService<StreamManagerViewModel>();
    }
}
