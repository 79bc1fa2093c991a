// Stand-in for the proxy library's certificate manager and TLS hello records, which the build lacks:
// a root CA and per-host server certificates made with .NET's CertificateRequest and kept through
// FileCertificateStore, the ClientHello/ServerHello records TlsHelloReader fills, and the platform
// checks. Written from the callers in src/; only the members they use.
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

internal interface ICertificateStore
{
    X509Certificate2? LoadNamedCertificate(string certificateFileName, X509KeyStorageFlags storeFlags);

    void SaveNamedCertificate(string certificateFileName, X509Certificate2 certificate);

    void DeleteCertificateFolder();
}

public sealed class CertificateManager
{
    // No host name turns into this file name (a wildcard's '*' becomes '_', followed by '.').
    private const string RootFileName = "_root";
    private const string RootSubject = "CN=Capture Proxy Root CA";
    private const X509KeyStorageFlags StorageFlags = X509KeyStorageFlags.Exportable;

    private readonly ICertificateStore store;
    private readonly ConcurrentDictionary<string, X509Certificate2> certificates = new ConcurrentDictionary<string, X509Certificate2>(StringComparer.OrdinalIgnoreCase);
    private readonly object rootLock = new object();
    private X509Certificate2? rootCertificate;

    internal CertificateManager(ICertificateStore store)
    {
        this.store = store;
    }

    /// <summary>The certificate that signs every intercepted host's certificate, loaded or made when first asked for.</summary>
    public X509Certificate2? RootCertificate
    {
        get
        {
            EnsureRootCertificate();
            return rootCertificate;
        }
    }

    /// <summary>Loads the kept root certificate, or makes and keeps a new one (the old host certificates then go).</summary>
    internal void EnsureRootCertificate()
    {
        lock (rootLock)
        {
            if (rootCertificate != null)
            {
                return;
            }
            X509Certificate2? root = store.LoadNamedCertificate(RootFileName, StorageFlags);
            if (root == null || !root.HasPrivateKey || root.NotAfter <= DateTime.Now)
            {
                store.DeleteCertificateFolder();
                X509Certificate2 created = CreateRootCertificate();
                store.SaveNamedCertificate(RootFileName, created);
                root = store.LoadNamedCertificate(RootFileName, StorageFlags) ?? created;
            }
            rootCertificate = root;
        }
    }

    /// <summary>The server certificate for a host name (or a "*." wildcard name or an IP address).</summary>
    internal X509Certificate2 GetCertificate(string hostName)
    {
        EnsureRootCertificate();
        return certificates.GetOrAdd(hostName, name =>
        {
            string fileName = string.Concat(name.Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_'));
            // One host's file is made and written once even when its first clients come together.
            lock (rootLock)
            {
                X509Certificate2? certificate = store.LoadNamedCertificate(fileName, StorageFlags);
                if (certificate == null || certificate.NotAfter <= DateTime.Now)
                {
                    X509Certificate2 created = CreateServerCertificate(name, rootCertificate!);
                    store.SaveNamedCertificate(fileName, created);
                    certificate = store.LoadNamedCertificate(fileName, StorageFlags) ?? created;
                }
                return certificate;
            }
        });
    }

    private static X509Certificate2 CreateRootCertificate()
    {
        using RSA key = RSA.Create(2048);
        CertificateRequest request = new CertificateRequest(RootSubject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign | X509KeyUsageFlags.DigitalSignature, true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
    }

    private static X509Certificate2 CreateServerCertificate(string name, X509Certificate2 root)
    {
        using RSA key = RSA.Create(2048);
        CertificateRequest request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        SubjectAlternativeNameBuilder alternativeNames = new SubjectAlternativeNameBuilder();
        if (IPAddress.TryParse(name, out IPAddress? address))
        {
            alternativeNames.AddIpAddress(address);
        }
        else
        {
            alternativeNames.AddDnsName(name);
        }
        request.CertificateExtensions.Add(alternativeNames.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(root, true, false));
        byte[] serialNumber = RandomNumberGenerator.GetBytes(16);
        serialNumber[0] &= 0x7F;
        DateTimeOffset notAfter = DateTimeOffset.UtcNow.AddYears(1);
        if (notAfter > root.NotAfter)
        {
            notAfter = root.NotAfter;
        }
        using X509Certificate2 issued = request.Create(root, DateTimeOffset.UtcNow.AddDays(-1), notAfter, serialNumber);
        return issued.CopyWithPrivateKey(key);
    }
}

/// <summary>What a TLS ClientHello tells.</summary>
internal sealed record ClientHelloInfo(int HandshakeVersion, int MajorVersion, int MinorVersion, byte[] Random, byte[] SessionId, int[] Ciphers, int Length)
{
    internal int ExtensionsStartPosition { get; private set; }

    internal byte[]? CompressionData { get; set; }

    internal Dictionary<string, TlsExtension>? Extensions { get; set; }

    internal void SetExtensionsStartPosition(int value) => ExtensionsStartPosition = value;

    /// <summary>The host name the client asks for (server_name, extension 0), if any.</summary>
    internal string? GetServerName() => Extensions?.Values.FirstOrDefault(extension => extension.GetType() == 0)?.GetValue();
}

/// <summary>What a TLS ServerHello tells.</summary>
internal sealed record ServerHelloInfo(int HandshakeVersion, int MajorVersion, int MinorVersion, byte[] Random, byte[] SessionId, int CipherSuite, int Length)
{
    internal byte CompressionMethod { get; private set; }

    internal int ExtensionsStartPosition { get; private set; }

    internal Dictionary<string, TlsExtension>? Extensions { get; set; }

    internal void SetCompressionMethod(byte value) => CompressionMethod = value;

    internal void SetExtensionsStartPosition(int value) => ExtensionsStartPosition = value;
}

internal static class PlatformDetector
{
    internal static bool IsWindows() => OperatingSystem.IsWindows();

    internal static bool IsLinux() => OperatingSystem.IsLinux();

    internal static bool IsOsx() => OperatingSystem.IsMacOS();

    /// <summary>This desktop program is not shipped as a Windows package, so on Windows it is unpackaged.</summary>
    internal static bool IsUnpackagedWindows() => OperatingSystem.IsWindows();
}
