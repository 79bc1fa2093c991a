/// <summary>
/// Changes the current user's proxy settings. The values seen before the first change are kept in
/// savedConfig so that RestoreOriginalSettings can write them back.
/// </summary>
internal sealed class SystemProxyManager
{
    private ProxyConfig
        savedConfig;
    internal SystemProxyManager()
    {
        // Puts the user's own settings back when the process ends.
        System.AppDomain.CurrentDomain.ProcessExit += OnExit;
    }
    internal void
    SetProxy(string
        serverAddress,
        int
        serverPort,
        ProxyProtocolType
        protocol)
    {
        Microsoft.Win32.
            RegistryKey
            rk =
                OpenSettingsKey();
        try
        {
            if (rk ==
                null)
            {
                return;
            }
            // Caching happens before EnsureDefaults writes anything. Values that were originally
            // absent are therefore recorded as null and deleted again on restore, rather than kept
            // as defaults.
            CacheOriginal(rk);
            EnsureDefaults
                (rk);
            string
                proxyServerStr =
                    rk.
                        GetValue(StringTable.
                            GetString(928629849)) as
                        string;
            System.Collections.Generic.
                List<HttpSystemProxyValue>
                proxyServerList =
                    ProxyConfig.
                        ParseServers(proxyServerStr);
            // Existing entries for any requested protocol are dropped first, so calling again
            // replaces the address instead of adding a second one.
            proxyServerList.
                RemoveAll
                (entry => (protocol & entry.GetProtocol()) != 0);
            if ((protocol &
                ProxyProtocolType.Http) !=
                0)
            {
                proxyServerList.
                    Add(new
                        HttpSystemProxyValue(serverAddress,
                            serverPort,
                            ProxyProtocolType.Http));
            }
            if ((protocol &
                ProxyProtocolType.Https) !=
                0)
            {
                proxyServerList.
                    Add(new
                        HttpSystemProxyValue(serverAddress,
                            serverPort,
                            ProxyProtocolType.Https));
            }
            // Removes the value that LoadEntry reads as the PAC URL. savedConfig still holds the
            // original if one was set.
            rk.
                DeleteValue
                (StringTable.
                    GetString(928629863),
                    false);
            rk.
                SetValue
                (StringTable.
                    GetString(928629875),
                    1);
            rk.
                SetValue
                (StringTable.
                    GetString(928629849),
                    string.
                        Join
                        (StringTable.
                            GetString(928635460),
                            System.Linq.
                                Enumerable.
                                ToArray
                                (System.Linq.
                                    Enumerable.
                                    Select
                                        (proxyServerList,
                                            entry => entry.ToString()))));
            NotifySettingsChanged();
        }
        finally
        {
            if (rk !=
                null)
            {
                rk.
                    Dispose();
            }
        }
    }
    internal
    void
    RemoveProxy(ProxyProtocolType protocol,
        bool
        saveOriginalSettings)
    {
        System.Collections.Generic.
            List<HttpSystemProxyValue>
            proxyServerList;
        Microsoft.Win32.
            RegistryKey
            rk =
                OpenSettingsKey();
        try
        {
            if (rk ==
                null)
            {
                return;
            }
            // saveOriginalSettings only decides whether the current state is cached. The removal below runs
            // either way.
            if (saveOriginalSettings)
            {
                CacheOriginal(rk);
            }
            // If no server list value exists, nothing is written, but a change is still announced.
            if (rk.
                    GetValue(StringTable.
                        GetString(928629849)) !=
                null)
            {
                string
                    proxyServerStr =
                        rk.
                            GetValue(StringTable.
                                GetString(928629849)) as
                        string;
                proxyServerList =
                    ProxyConfig.
                        ParseServers(proxyServerStr);
                proxyServerList.
                    RemoveAll
                    (entry => (protocol & entry.GetProtocol()) != 0);
                // Entries for other protocols stay active. Once none remain, the flag goes to 0
                // and the list is emptied.
                if (proxyServerList.
                        Count !=
                    0)
                {
                    rk.
                        SetValue
                        (StringTable.
                            GetString(928629875),
                            1);
                    rk.
                        SetValue
                        (StringTable.
                            GetString(928629849),
                            string.
                                Join
                                (StringTable.
                                    GetString(928635460),
                                    System.Linq.
                                        Enumerable.
                                        ToArray
                                        (System.Linq.
                                            Enumerable.
                                            Select
                                                (proxyServerList,
                                                    entry => entry.ToString()))));
                }
                else
                {
                    rk.
                        SetValue
                        (StringTable.
                            GetString(928629875),
                            0);
                    rk.
                        SetValue
                        (StringTable.
                            GetString(928629849),
                            string.
                                Empty);
                }
            }
            NotifySettingsChanged();
        }
        finally
        {
            if (rk !=
                null)
            {
                rk.
                    Dispose();
            }
        }
    }
    internal
    void
    DisableAllProxies()
    {
        using (Microsoft.Win32.
                RegistryKey
                rk =
                    OpenSettingsKey())
        {
            if (rk ==
                null)
            {
                return;
            }
            CacheOriginal
                (rk);
            // The PAC value and the bypass list are left as they are.
            rk.
                SetValue
                (StringTable.
                    GetString(928629875),
                    0);
            rk.
                SetValue
                (StringTable.
                    GetString(928629849),
                    string.
                        Empty);
            NotifySettingsChanged();
        }
    }
    internal
    void
    SetAutoConfigUrl(string
        url)
    {
        using (Microsoft.Win32.
                RegistryKey
                rk =
                    OpenSettingsKey())
        {
            if (rk ==
                null)
            {
                return;
            }
            CacheOriginal
                (rk);
            // Writes into the value that LoadEntry and RestoreOriginalSettings treat as the PAC URL.
            rk.
                SetValue
                (StringTable.
                    GetString(928629863),
                    url);
            NotifySettingsChanged();
        }
    }
    internal
    void
    SetBypassList(string
        domain)
    {
        using (Microsoft.Win32.
                RegistryKey
                rk =
                    OpenSettingsKey())
        {
            if (rk ==
                null)
            {
                return;
            }
            CacheOriginal
                (rk);
            // Writes into the value that LoadEntry and RestoreOriginalSettings treat as the bypass list.
            rk.
                SetValue
                (StringTable.
                    GetString(928629761),
                    domain);
            NotifySettingsChanged();
        }
    }
    /// <summary>
    /// Does nothing until something has been cached. Each saved value is written back, or deleted
    /// when it was originally absent. savedConfig is then cleared, so a second call does nothing.
    /// </summary>
    internal
    void
    RestoreOriginalSettings()
    {
        if (savedConfig ==
            null)
        {
        }
        else
        {
            using (Microsoft.Win32.
                RegistryKey
                rk =
                    Microsoft.Win32.
                        Registry.
                        CurrentUser.
                        OpenSubKey
                        (StringTable.
                            GetString(928629805),
                            true))
            {
                if (rk ==
                    null)
                {
                    return;
                }
                ProxyConfig
                    config =
                        savedConfig;
                if (config.
                        GetPacUrl() !=
                    null)
                {
                    rk.
                        SetValue
                        (StringTable.
                            GetString(928629863),
                            config.
                                GetPacUrl());
                }
                else
                {
                    rk.
                        DeleteValue
                        (StringTable.
                            GetString(928629863),
                            false);
                }
                System.Nullable<int>
                    enable =
                        config.
                            GetProxyEnabled();
                if (enable.
                        HasValue)
                {
                    rk.
                        SetValue
                        (StringTable.
                            GetString(928629875),
                            config.
                                GetProxyEnabled().
                                Value);
                }
                else
                {
                    rk.
                        DeleteValue
                        (StringTable.
                            GetString(928629875),
                            false);
                }
                if (config.
                        GetProxyServers() !=
                    null)
                {
                    rk.
                        SetValue
                        (StringTable.
                            GetString(928629849),
                            config.
                                GetProxyServers());
                }
                else
                {
                    rk.
                        DeleteValue
                        (StringTable.
                            GetString(928629849),
                            false);
                }
                if (config.
                        GetBypassList() !=
                    null)
                {
                    rk.
                        SetValue
                        (StringTable.
                            GetString(928629761),
                            config.
                                GetBypassList());
                }
                else
                {
                    rk.
                        DeleteValue
                        (StringTable.
                            GetString(928629761),
                            false);
                }
                rk.
                    Flush();
                savedConfig =
                    null;
                System.Version
                    osVersion =
                        new
                            System.Version
                                (6,
                                    1);
                // The change is announced only when the OS version is above 6.1 or
                // GetSystemMetrics(8192) returns zero.
                if (System.Environment.
                        OSVersion.
                        Version >
                    osVersion ||
                    NativeMethods.
                        GetSystemMetrics
                            (8192) ==
                    0)
                {
                    NotifySettingsChanged();
                }
            }
        }
    }
    internal ProxyConfig LoadEntry()
    {
        using (Microsoft.Win32.
                RegistryKey
                rk =
                    OpenSettingsKey())
        {
            if (rk ==
                null)
            {
                return
                    null;
            }
            return
                LoadEntry
                (rk);
        }
    }
    private ProxyConfig
    LoadEntry(Microsoft.Win32.
        RegistryKey
        rk)
    {
        // A missing value, or one stored as a different registry type than the cast expects,
        // becomes null. The first argument is always null.
        ProxyConfig
            data =
                new
                    ProxyConfig
                        (default(System.Nullable<bool>),
                            rk.
                                GetValue(StringTable.
                                    GetString(928629863)) as
                            string,
                            rk.
                                GetValue(StringTable.
                                    GetString(928629875)) as
                            System.Nullable<int>,
                            rk.
                                GetValue(StringTable.
                                    GetString(928629849)) as
                            string,
                            rk.
                                GetValue(StringTable.
                                    GetString(928629761)) as
                            string);
        return
            data;
    }
    /// <summary>
    /// Only the first call stores anything. Later changes leave the earliest snapshot in place.
    /// </summary>
    private
    void
    CacheOriginal(Microsoft.Win32.
        RegistryKey
        rk)
    {
        if (savedConfig !=
            null)
        {
        }
        else
        {
            savedConfig =
                LoadEntry(rk);
        }
    }
    private
    static
    void
    EnsureDefaults(Microsoft.Win32.
        RegistryKey
        rk)
    {
        if (rk.
                GetValue(StringTable.
                    GetString(928629875)) ==
            null)
        {
            rk.
                SetValue
                (StringTable.
                    GetString(928629875),
                    0);
        }
        // The server list is cleared when it is missing, or when the flag is present and exactly
        // 0. SetProxy therefore never merges into entries left over from a disabled setting. A
        // flag stored as a non-integer type leaves the list as it is.
        bool
            clearServer;
        if (rk.
                GetValue(StringTable.
                    GetString(928629849)) !=
            null)
        {
            System.Nullable<int>
                enable =
                    rk.
                        GetValue(StringTable.
                            GetString(928629875)) as
                    System.Nullable<int>;
            clearServer =
                enable.GetValueOrDefault() ==
                0 &
                enable.HasValue;
        }
        else
        {
            clearServer = true;
        }
        if (clearServer)
        {
            rk.
                SetValue
                (StringTable.
                    GetString(928629849),
                    string.
                        Empty);
        }
    }
    /// <summary>
    /// Return values are ignored, so a failed notification never undoes the registry writes made
    /// before it.
    /// </summary>
    private
    static
    void
    NotifySettingsChanged()
    {
        NativeMethods.
            InternetSetOption
            (System.IntPtr.Zero,
                39,
                System.IntPtr.Zero,
                0);
        NativeMethods.
            InternetSetOption
            (System.IntPtr.Zero,
                37,
                System.IntPtr.Zero,
                0);
    }
    private
    static
    Microsoft.Win32.
    RegistryKey
    OpenSettingsKey()
    {
        // The key is opened writable. A missing key gives null, and every caller then returns
        // without caching or notifying.
        Microsoft.Win32.
            RegistryKey
            rk =
                Microsoft.Win32.
                    Registry.
                    CurrentUser?.
                    OpenSubKey
                    (StringTable.
                        GetString(928629805),
                        true);
        return
            rk;
    }
    private
    void
    OnExit(
        object
        sender,
        System.EventArgs
        e)
    {
        RestoreOriginalSettings();
    }
    /// <summary>
    /// Restores only for value 2, and returns false in every case.
    /// </summary>
    private
    bool
    HandleConsoleEvent(int
        eventType)
    {
        if (eventType !=
            2)
        {
            return
                false;
        }
        RestoreOriginalSettings
            ();
        return
            false;
    }
}
