using System;
using System.ComponentModel;

/// <summary>
/// The numeric values are explicit and have gaps, so new members must not reuse existing numbers
/// when these values are stored or exchanged.
/// </summary>
internal enum HashAlgorithm
{
    MD5 = 1,
    Sha1 = 2,
    RipeMD160 = 3,
    DoubleSha = 4,
    MD2 = 5,
    Tiger192 = 6,
    Haval5pass160 = 7,
    Sha256 = 8,
    Sha384 = 9,
    Sha512 = 10,
    Sha224 = 11,
}

public enum ProxyMode
{
    /// <summary>
    /// The Description text is what gets shown for each mode; the enum names themselves do not
    /// change.
    /// </summary>
    [Description("全局模式")]
    Global = 0,
    [Description("规则模式")]
    RuleBased = 1,
}

internal enum ContentEncoding
{
    /// <summary>
    /// Zero is the default, so an uninitialised value reads as Unsupported.
    /// </summary>
    Unsupported = 0,
    Gzip = 1,
    Deflate = 2,
    Brotli = 3,
}

internal enum ConnectionRole
{
    /// <summary>
    /// The values start at 3 rather than 0, so default(ConnectionRole) matches no named member.
    /// </summary>
    Client = 3,
    Server = 4,
}

public delegate void ErrorCallback(Exception exception);
