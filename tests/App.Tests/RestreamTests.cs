using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace App.Tests;

/// <summary>
/// Restreaming a pull URL: the local RTMP server (nginx) from its keys, the ffmpeg push process and its
/// end event, and the ffmpeg download, each with a fake program or a loopback server.
/// </summary>
public sealed class RestreamTests
{
    private static IConfiguration Config(params (string Key, string Value)[] values) =>
        new ConfigurationBuilder().AddInMemoryCollection(values.Select(v => new KeyValuePair<string, string>(v.Key, v.Value))).Build();

    [Fact]
    public async Task NginxStartsOnceInItsFolderFromItsKeysAndStops()
    {
        string folder = Directory.CreateTempSubdirectory("nginx-").FullName;
        try
        {
            string log = Path.Combine(folder, "started.txt");
            string nginx = FakeProgram.Write(Path.Combine(folder, "nginx.exe"), $"echo $$ \"$(pwd)\" >> '{log}'\nexec sleep 30");
            var server = new RtmpServer(Config(("Nginx:Path", nginx), ("Nginx:RtmpPort", "1940")));

            server.StartNginx();
            server.StartNginx();
            string[] started = await FakeProgram.ReadWhenWrittenAsync(log);
            server.StopNginx();

            Assert.Equal(1940, server.GetRtmpPort());
            Assert.Equal(-1, new RtmpServer(Config()).GetRtmpPort());
            string[] pidAndFolder = Assert.Single(started).Split(' ', 2);
            Assert.Equal(folder, pidAndFolder[1]);
            Assert.Throws<ArgumentException>(() => Process.GetProcessById(int.Parse(pidAndFolder[0])));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public async Task PushStreamRunsFfmpegAndReportsItsEndByPid()
    {
        string args = Path.GetFullPath("ffmpeg-args.txt");
        try
        {
            FakeProgram.Write(Path.Combine("FFmpeg", "ffmpeg.exe"), $"printf '%s\\n' \"$@\" > '{args}'\nexec sleep 30");
            var streams = new ProcessRunner(Config(("SelfUpdate:UpdateScriptDirectory", "update")));
            var ended = new TaskCompletionSource<StreamStateEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            streams.AddCompletedHandler((_, e) => ended.TrySetResult(e));

            int pid = await streams.StartPushRtmpStream("http://127.0.0.1:9/live/a.m3u8", "rtmp://127.0.0.1:1935/live/a_20240101120000");
            string[] arguments = await FakeProgram.ReadWhenWrittenAsync(args);
            streams.KillProcess(pid);
            StreamStateEventArgs end = await ended.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal(new[] { "-re", "-i", "http://127.0.0.1:9/live/a.m3u8", "-c", "copy", "-f", "flv", "rtmp://127.0.0.1:1935/live/a_20240101120000" }, arguments);
            Assert.Equal(pid, end.GetProcessId());
            Assert.False(end.IsRunning());
        }
        finally
        {
            File.Delete(args);
            Directory.Delete("FFmpeg", true);
        }
    }

    [Fact]
    public async Task FfmpegZipIsDownloadedAndExtracted()
    {
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        using (var entry = new StreamWriter(archive.CreateEntry("ffmpeg.exe").Open()))
        {
            entry.Write("binary");
        }
        byte[] body = zip.ToArray();
        using var origin = new LoopbackOrigin((head, _) =>
            Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/zip\r\nContent-Length: {body.Length}\r\n\r\n").Concat(body).ToArray());
        string folder = Directory.CreateTempSubdirectory("ffmpeg-").FullName;
        var progress = new Recorder();
        try
        {
            await FfmpegDownloader.DownloadAndExtract($"http://127.0.0.1:{origin.Port}/ffmpeg.zip", folder, progress);

            Assert.Equal("binary", File.ReadAllText(Path.Combine(folder, "ffmpeg.exe")));
            Assert.Equal(100d, progress.Values.Last());
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    private sealed class Recorder : IProgress<double>
    {
        internal List<double> Values { get; } = new();

        public void Report(double value) => Values.Add(value);
    }
}
