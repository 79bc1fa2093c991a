/*
 * Starts the application on a single-threaded apartment thread and hands control to the hosted
 * application, serves localized strings from the assembly's resources, and runs update checks
 * through AutoUpdater.NET. Resource lookups share one lazily built ResourceManager and an optional
 * culture override. The updater either launches a mandatory update directly or starts a check
 * whose result arrives in OnCheckForUpdate. That handler asks the user, downloads the update and
 * shuts the application down when DownloadUpdate returns true. Its fixed messages and the update
 * feed address come from StringTable.
 */
using App.Shell;
using AutoUpdaterDotNET;
using Serilog;
using System;
using System.Net;
using System.Reflection;
using System.Windows;

internal static class Launcher {
    /// <summary>
    /// WPF requires its UI thread to use a single-threaded apartment, so the attribute sits on the
    /// entry point that forwards to the hosted application.
    /// </summary>
    [System.STAThread]
    private static void Main(string[] args) {
        HostedApplication.Main(args);
    }
}

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class Resources {
    /// <summary>
    /// Created on the first call to GetResourceManager and reused after that; the resource base
    /// name comes from StringTable.
    /// </summary>
    private static System.Resources.ResourceManager resourceManager;
    /// <summary>
    /// A null culture, the starting value, makes ResourceManager.GetString use the current UI
    /// culture.
    /// </summary>
    private static System.Globalization.CultureInfo resourceCulture;
    internal static System.Resources.ResourceManager GetResourceManager() {
        if (resourceManager == null) {
            resourceManager = new System.Resources.ResourceManager(StringTable.las(928715883), typeof(Resources).Assembly);
        }
        return resourceManager;
    }
    internal static System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    internal static void SetResourceCulture(System.Globalization.CultureInfo culture) {
        resourceCulture = culture;
    }
    /// <summary>
    /// Each GetTextNN call looks up one resource by a name taken from StringTable, under the
    /// culture override if one is set; GetString returns null for a name the resources do not
    /// contain.
    /// </summary>
    internal static string GetText01() {
        return GetResourceManager().GetString(StringTable.las(928715806), resourceCulture);
    }
    internal static string GetText02() {
        return GetResourceManager().GetString(StringTable.las(928715839), resourceCulture);
    }
    internal static string GetText03() {
        return GetResourceManager().GetString(StringTable.las(928715998), resourceCulture);
    }
    internal static string GetText04() {
        return GetResourceManager().GetString(StringTable.las(928716008), resourceCulture);
    }
    internal static string GetText05() {
        return GetResourceManager().GetString(StringTable.las(928715912), resourceCulture);
    }
    internal static string GetText06() {
        return GetResourceManager().GetString(StringTable.las(928715945), resourceCulture);
    }
    internal static string GetText07() {
        return GetResourceManager().GetString(StringTable.las(928715598), resourceCulture);
    }
    internal static string GetText08() {
        return GetResourceManager().GetString(StringTable.las(928715605), resourceCulture);
    }
    internal static string GetText09() {
        return GetResourceManager().GetString(StringTable.las(928715535), resourceCulture);
    }
    internal static string GetText10() {
        return GetResourceManager().GetString(StringTable.las(928715538), resourceCulture);
    }
    internal static string GetText11() {
        return GetResourceManager().GetString(StringTable.las(928715576), resourceCulture);
    }
    internal static string GetText12() {
        return GetResourceManager().GetString(StringTable.las(928715733), resourceCulture);
    }
    internal static string GetText13() {
        return GetResourceManager().GetString(StringTable.las(928715763), resourceCulture);
    }
    internal static string GetText14() {
        return GetResourceManager().GetString(StringTable.las(928715692), resourceCulture);
    }
    internal static string GetText15() {
        return GetResourceManager().GetString(StringTable.las(928715710), resourceCulture);
    }
    internal static string GetText16() {
        return GetResourceManager().GetString(StringTable.las(928715354), resourceCulture);
    }
    internal static string GetText17() {
        return GetResourceManager().GetString(StringTable.las(928715390), resourceCulture);
    }
    internal static string GetText18() {
        return GetResourceManager().GetString(StringTable.las(928715288), resourceCulture);
    }
    internal static string GetText19() {
        return GetResourceManager().GetString(StringTable.las(928715468), resourceCulture);
    }
    internal static string GetText20() {
        return GetResourceManager().GetString(StringTable.las(928715498), resourceCulture);
    }
    internal static string GetText21() {
        return GetResourceManager().GetString(StringTable.las(928715403), resourceCulture);
    }
    internal static string GetText22() {
        return GetResourceManager().GetString(StringTable.las(928715435), resourceCulture);
    }
    internal static string GetText23() {
        return GetResourceManager().GetString(StringTable.las(928715086), resourceCulture);
    }
}

#nullable enable

public sealed class Updater
{
        /// <summary>
        /// The feed address is read from StringTable once, when the class is first used, and both
        /// start methods pass it to the library.
        /// </summary>
        private static readonly string appCastUrl = StringTable.las(928538450);

        /// <summary>
        /// Read from ProgramVersion once at type initialization; because it is an assignable public
        /// field, a value stored later is what the next start call reports.
        /// </summary>
        public static Version CurrentVersion = ProgramVersion.GetVersion();

    public static void StartMandatoryUpdate()
    {
        AutoUpdater.TopMost = true;
        AutoUpdater.Mandatory = true;
        // The reported installed version is a new Version parsed from the string form of
        // CurrentVersion.
        AutoUpdater.InstalledVersion = new Version(CurrentVersion.ToString());
        // The cast to Assembly? selects the Start overload that takes an assembly argument.
        AutoUpdater.Start(appCastUrl, (Assembly?)null);
    }

    public static void StartUpdateCheck()
    {
        AutoUpdater.Start(appCastUrl, (Assembly?)null);
        AutoUpdater.TopMost = true;
        AutoUpdater.Mandatory = true;
        AutoUpdater.InstalledVersion = new Version(CurrentVersion.ToString());
        // OnCheckForUpdate detaches itself after it handles a result without an exception.
        AutoUpdater.CheckForUpdateEvent += OnCheckForUpdate;
    }

        private static void OnCheckForUpdate(UpdateInfoEventArgs args)
    {
        try
        {
            if (args.Error == null)
            {
                if (args.IsUpdateAvailable)
                {
                    Version installedVersion = ProgramVersion.GetVersion();
                    // An empty or missing minimum version becomes null; a string that Version
                    // cannot parse throws here and ends in the outer catch, which only logs it.
                    Version? minimumVersion = string.IsNullOrEmpty(args.Mandatory.MinimumVersion) ? null : new Version(args.Mandatory.MinimumVersion);
                    System.Windows.MessageBoxResult result;
                    // A mandatory update with installed 1.2 and minimum 1.5 takes the OK-only
                    // branch; comparing against a null minimum is false, so that case and any
                    // non-mandatory update get the Yes/No prompt.
                    if (args.Mandatory.Value && installedVersion < minimumVersion)
                    {
                        result = global::System.Windows.MessageBox.Show(StringTable.las(928538371), StringTable.las(928538570), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        string message = StringTable.las(928538585) + args.CurrentVersion + StringTable.las(928538602) + args.InstalledVersion + StringTable.las(928538509);
                        result = global::System.Windows.MessageBox.Show(message, StringTable.las(928538540), MessageBoxButton.YesNo, MessageBoxImage.Information);
                    }

                    // OK from the mandatory box and Yes from the prompt both start the download;
                    // No skips it and falls through to detaching the handler.
                    if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
                    {
                        try
                        {
                            if (AutoUpdater.DownloadUpdate(args))
                            {
                                // The application is shut down only when DownloadUpdate returns
                                // true; a false result leaves it running.
                                Application.Current.Shutdown();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed download is logged as a warning and shown with the
                            // exception type as the caption, and the check still ends normally.
                            Log.Warning(StringTable.las(928538551) + ex.Message);
                            global::System.Windows.MessageBox.Show(ex.Message, ex.GetType().ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }
                else
                {
                    global::System.Windows.MessageBox.Show(StringTable.las(928538178), StringTable.las(928538239), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else if (args.Error is WebException)
            {
                Log.Warning(StringTable.las(928538126));
                global::System.Windows.MessageBox.Show(StringTable.las(928538309), StringTable.las(928538266), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                Log.Warning(StringTable.las(928538279) + args.Error.Message);
                global::System.Windows.MessageBox.Show(args.Error.Message, args.Error.GetType().ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Reached after each of the branches above; an exception thrown before it skips this
            // and goes to the outer catch.
            AutoUpdater.CheckForUpdateEvent -= OnCheckForUpdate;
        }
        catch (Exception ex)
        {
            Log.Error(StringTable.las(928537934) + ex.Message);
        }
    }
}
