// Stand-in for the Autoupdater.NET.Official package (not served), written from its callers in src/Program.cs.
// Start fetches the update feed at the URL it is given (an XML <item> with <version>, <url> and
// <mandatory minVersion="...">), compares its version with InstalledVersion (else the assembly's version) and
// raises CheckForUpdateEvent on the thread that called Start; a failed fetch or an unreadable feed comes back as
// args.Error (a network failure as a WebException). Without a subscriber the outcome is only logged: the library's
// own update dialog is not reproduced, and TopMost has nothing to act on. DownloadUpdate saves the file at the feed's
// <url> to the temp folder and starts it.
#nullable enable
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Linq;
using Serilog;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public class Mandatory
    {
        public bool Value { get; set; }

        public string? MinimumVersion { get; set; }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public Exception? Error { get; set; }

        public bool IsUpdateAvailable { get; set; }

        public string? CurrentVersion { get; set; }

        public Version? InstalledVersion { get; set; }

        public string? DownloadURL { get; set; }

        public Mandatory Mandatory { get; set; } = new Mandatory();
    }

    public static class AutoUpdater
    {
        public static bool TopMost { get; set; }

        public static bool Mandatory { get; set; }

        public static Version? InstalledVersion { get; set; }

        public static event CheckForUpdateEventHandler? CheckForUpdateEvent;

        public static void Start(string appCast, Assembly? myAssembly = null)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            Assembly? assembly = myAssembly ?? Assembly.GetEntryAssembly();
            Task.Run(() =>
            {
                UpdateInfoEventArgs args = new UpdateInfoEventArgs();
                try
                {
                    string feed;
                    using (WebClient client = new WebClient())
                    {
                        feed = client.DownloadString(appCast);
                    }
                    XElement item = XDocument.Parse(feed).Root!;
                    XElement? mandatory = item.Element("mandatory");
                    args.CurrentVersion = (string?)item.Element("version") ?? throw new FormatException("The update feed has no <version>.");
                    args.DownloadURL = (string?)item.Element("url");
                    args.Mandatory.Value = Mandatory || (mandatory != null && bool.Parse(mandatory.Value.Trim()));
                    args.Mandatory.MinimumVersion = (string?)mandatory?.Attribute("minVersion");
                }
                catch (Exception ex)
                {
                    args.Error = ex;
                }
                dispatcher.BeginInvoke(() => Report(args, assembly));
            });
        }

        private static void Report(UpdateInfoEventArgs args, Assembly? assembly)
        {
            // Read here, not in Start: the callers may set the version after starting the check.
            args.InstalledVersion = InstalledVersion ?? assembly?.GetName().Version;
            if (args.Error == null)
            {
                try
                {
                    args.IsUpdateAvailable = new Version(args.CurrentVersion!) > args.InstalledVersion;
                }
                catch (Exception ex)
                {
                    args.Error = ex;
                }
            }
            CheckForUpdateEventHandler? handler = CheckForUpdateEvent;
            if (handler != null)
            {
                handler(args);
            }
            else if (args.Error != null)
            {
                Log.Warning("Update check failed: {Error}", args.Error.Message);
            }
            else
            {
                Log.Information("Update check: installed {Installed}, feed {Current}, update available: {Available}", args.InstalledVersion, args.CurrentVersion, args.IsUpdateAvailable);
            }
        }

        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            if (string.IsNullOrEmpty(args.DownloadURL))
            {
                Log.Warning("Update not downloaded: the update feed has no <url>.");
                return false;
            }
            Uri uri = new Uri(args.DownloadURL);
            string file = Path.Combine(Path.GetTempPath(), Path.GetFileName(uri.LocalPath));
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(uri, file);
            }
            Process.Start(new ProcessStartInfo { FileName = file, UseShellExecute = true });
            return true;
        }
    }
}
