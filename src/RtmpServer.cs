using Microsoft.Extensions.Configuration;
using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// The local RTMP server (nginx with its RTMP module) that restreamed pull URLs are pushed to. Its
/// program is <c>Nginx:Path</c> (relative to the program folder, or absolute) and its RTMP port
/// <c>Nginx:RtmpPort</c>, the port its nginx.conf listens on.
/// </summary>
public sealed class RtmpServer
{
    private readonly IConfiguration _config;
    private Process? _nginx;

    public RtmpServer(IConfiguration config)
    {
        _config = config;
    }

    /// <summary>
    /// The configured RTMP port, or -1 when none is set.
    /// </summary>
    public int GetRtmpPort()
    {
        return _config.GetValue("Nginx:RtmpPort", -1);
    }

    /// <summary>
    /// Starts nginx in its own folder, where it finds conf/nginx.conf, unless the nginx started here
    /// still runs. A missing path key throws, as in ProcessRunner.
    /// </summary>
    public void StartNginx()
    {
        if (_nginx is { HasExited: false })
            return;

        var nginxPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _config.GetValue<string>("Nginx:Path")!);
        _nginx = Process.Start(new ProcessStartInfo
        {
            FileName = nginxPath,
            WorkingDirectory = Path.GetDirectoryName(nginxPath),
            UseShellExecute = false,
            CreateNoWindow = true
        });
    }

    /// <summary>
    /// Ends the nginx started here with its worker processes; nothing happens when none runs.
    /// </summary>
    public void StopNginx()
    {
        if (_nginx is { HasExited: false })
        {
            _nginx.Kill(true);
            _nginx.WaitForExit();
        }
    }
}
