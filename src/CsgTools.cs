/// <summary>
/// Field order in the reading constructor must match WriteTo: version byte, algorithm byte, body,
/// then everything left over as payload.
/// </summary>
internal sealed class EncryptedKeyPacket : BinarySerializable
{
    private int version;
    private SymmetricAlgorithmId algorithm;
    private TaggedItem body;
    private readonly byte[]
        payload;
    public EncryptedKeyPacket(PacketReader reader)
    {
        version = reader.
            ReadByte();
        algorithm = (SymmetricAlgorithmId)reader.
            ReadByte();
        body =
            new
                TaggedItem(reader);
        payload = reader.
            ReadAll();
    }
    public EncryptedKeyPacket(SymmetricAlgorithmId algorithm,
        TaggedItem body,
        byte[] payload)
    {
        // Packets built here always carry version 4. The reading constructor keeps whatever byte
        // it read.
        version = 4;
        this.algorithm = algorithm;
        this.body = body;
        this.payload = payload;
    }
    public SymmetricAlgorithmId GetAlgorithm()
    {
        return
            algorithm;
    }
    public TaggedItem GetBody()
    {
        return
            body;
    }
    public byte[]
    GetPayload()
    {
        return
            payload;
    }
    public int Version
    {
        get
        {
            return
                version;
        }
    }
    public override void
    WriteTo(PacketStream
        stream)
    {
        // The body is written to a memory buffer first, so its full length is known when the
        // packet is written.
        System.IO.
            MemoryStream
            outputStream =
            new
                System.IO.
                    MemoryStream
                    ();
        PacketStream
            packetStream =
                new
                    PacketStream(outputStream);
        packetStream.
            Write(new
                byte[]
                {
                    (byte)version,
                    (byte)algorithm
                });
        packetStream.
            WriteObject(body);
        // A null payload and an empty payload serialize identically, with nothing after body.
        if (payload != null)
        {
            if (payload.Length != 0)
            {
                packetStream.
                    Write(payload);
            }
        }
        stream.WritePacket(
            PacketTag.
            SymmetricKeyEncryptedSessionKey,
            outputStream.ToArray(),
            true);
    }
}
internal sealed class TextCipher
{
    /// <summary>
    /// The result is derived output, not ciphertext. text is the password input and the decoded
    /// passPhrase is the salt, with 2048 iterations. DecryptText cannot reverse it. Equal inputs
    /// always give the same string, and changing the count or digest changes every result.
    /// </summary>
    public static string EncryptText(string text,
        string passPhrase)
    {
        byte[]
            bytes =
                System.Text.Encoding.
                    UTF8.
                    GetBytes(text);
        HashDigest
            digest =
                new
                    HashDigest
                    ();
        Pbkdf2Generator
            generator =
                new
                    Pbkdf2Generator
                    (digest);
        generator.
            Init
            (bytes,
                Base64Helper.
                    FromBase64(passPhrase),
                2048);
        // The requested length is the digest size times 8, for example 256 for a 32-byte digest.
        return
            Base64Helper.
                ToBase64(((CipherParameters)generator.
                    GenerateBytes(digest.GetDigestSize() *
                        8)).
                    GetKey());
    }
    /// <summary>
    /// Reverses TransformText. str is Base64 ciphertext, and passPhrase and salt must be the same
    /// Base64 strings used to encrypt, including a null or empty salt.
    /// </summary>
    public static string DecryptText(string
        str,
        string
        passPhrase,
        string salt)
    {
        byte[]
            enc =
                CreateCipher(false,
                    passPhrase,
                    salt).
                    DoFinal
                    (Base64Helper.
                        FromBase64(str));
        return
            System.Text.Encoding.
                UTF8.
                GetString(enc,
                    0,
                    enc.Length);
    }
    public static string TransformText(string text,
        string passPhrase,
        string salt)
    {
        bool
            encrypt =
                true;
        byte[]
            bytes =
                CreateCipher(encrypt,
                    passPhrase,
                    salt).
                    DoFinal
                    (System.Text.
                        Encoding.
                        UTF8.
                        GetBytes(text));
        return
            Base64Helper.
                ToBase64(bytes);
    }
    /// <summary>
    /// Returns size random bytes as Base64, using 4 characters per started group of 3 bytes. For
    /// example, 16 bytes give 24 characters.
    /// </summary>
    public static string GenerateRandomString(int size)
    {
        byte[]
            randomBytes =
                new
                    byte[size];
        CipherEngine.
            GetInstance(StringTable.GetString(928636027), true).
            NextBytes(randomBytes);
        return
            Base64Helper.
                ToBase64(randomBytes);
    }
    private static IBufferedCipher
    CreateCipher(bool
        encrypt,
        string
        passPhrase,
        string
        salt)
    {
        IBufferedCipher
            cipher =
                new
                    PaddedBufferedCipher
                        (new
                            CipherWrapper
                            (new
                                BlockEngine
                                ()),
                        new
                            BlockPadding
                            ());
        // The decoded passPhrase is used directly as key bytes with no stretching, so its decoded
        // length must suit the block engine.
        CipherParameters
            keyParameter =
                new
                    CipherParameters
                        (Base64Helper.FromBase64(passPhrase));
        ICipherParameters
            key =
                keyParameter;
        // A null or empty salt means no IV parameter. Both directions must make the same choice,
        // or decryption yields different bytes.
        if (salt != null)
        {
            if (salt.
                    Length >=
                    1)
            {
                key =
                    new
                        IvParameters
                            (keyParameter,
                            Base64Helper.
                                FromBase64(salt));
            }
        }
        ICipherParameters
            param = key;
        cipher.
            Init
            (encrypt,
                param);
        return
            cipher;
    }
}
/// <summary>
/// Changes the current user's proxy settings. The values seen before the first change are kept in
/// savedConfig so that SaveCachedEntry can write them back.
/// </summary>
internal sealed class RegistryKeyStore
{
    private ProxyConfig
        savedConfig;
    internal void
    ApplyRule(string
        serverAddress,
        int
        serverPort,
        ProxyMode2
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
                List<KeyEntry>
                proxyServerList =
                    ProxyConfig.
                        ParseServers(proxyServerStr);
            // Existing entries for any requested protocol are dropped first, so calling again
            // replaces the address instead of adding a second one.
            proxyServerList.
                RemoveAll
                (entry => (protocol & entry.GetProtocol()) != 0);
            if ((protocol &
                ProxyMode2.Http) !=
                0)
            {
                proxyServerList.
                    Add(new
                        KeyEntry(serverAddress,
                            serverPort,
                            ProxyMode2.Http));
            }
            if ((protocol &
                ProxyMode2.Https) !=
                0)
            {
                proxyServerList.
                    Add(new
                        KeyEntry(serverAddress,
                            serverPort,
                            ProxyMode2.Https));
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
    UpdateFlags(ProxyMode2 protocol,
        bool
        appendMode)
    {
        System.Collections.Generic.
            List<KeyEntry>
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
            // appendMode only decides whether the current state is cached. The removal below runs
            // either way.
            if (appendMode)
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
    DisableEntry()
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
    SetLabel(string
        host)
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
            // Writes into the value that LoadEntry and SaveCachedEntry treat as the PAC URL.
            rk.
                SetValue
                (StringTable.
                    GetString(928629863),
                    host);
            NotifySettingsChanged();
        }
    }
    internal
    void
    SetAlternate(string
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
            // Writes into the value that LoadEntry and SaveCachedEntry treat as the bypass list.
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
    SaveCachedEntry()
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
                            GetDefaultPort();
                if (enable.
                        HasValue)
                {
                    rk.
                        SetValue
                        (StringTable.
                            GetString(928629875),
                            config.
                                GetDefaultPort().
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
        // 0. ApplyRule therefore never merges into entries left over from a disabled setting. A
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
        SaveCachedEntry();
    }
    /// <summary>
    /// Restores only for value 2, and returns false in every case.
    /// </summary>
    private
    bool
    HandleConsoleEvent(int
        proxyFlags)
    {
        if (proxyFlags !=
            2)
        {
            return
                false;
        }
        SaveCachedEntry
            ();
        return
            false;
    }
}
