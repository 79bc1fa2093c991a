/*
 * Turns one TLS handshake extension, given as a type number, its raw bytes and its index in the
 * list it was read from, into readable text. The constructor resolves the extension's name once.
 * GetValue, GetProtocols and GetVersions re-parse the stored bytes on every call. GetValue sends
 * the bytes through FormatNumber, which picks a parser by type number and falls back to hex for
 * types it does not decode. Each parser skips the list's length prefix and reads entries until the
 * data runs out. None of them throws on truncated or short input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Text;

/// <summary>
/// TLS 握手扩展：扩展类型编号、扩展数据及位置，并提供可读的格式化结果。
/// </summary>
public sealed class TlsExtension
{
    /// <summary>
    /// Byte patterns that ParseProtocols compares against entry bytes so that known protocol names
    /// map to the shared SslApplicationProtocol instances.
    /// </summary>
    internal static readonly byte[] Http11Bytes = "http/1.1"u8.ToArray();

    internal static readonly byte[] Http2Bytes = "h2"u8.ToArray(); // 68 32

    internal static readonly byte[] Http3Bytes = "h3"u8.ToArray(); // 68 33

    /// <summary>
    /// Raw extension body, without the type and length header; every parser reads it from its first
    /// byte as the list's own length prefix.
    /// </summary>
    private ReadOnlyMemory<byte> content;

    /// <summary>创建 TLS 扩展</summary>
    public TlsExtension(int number, ReadOnlyMemory<byte> content, int position)
    {
        this.number = number;
        this.content = content;
        // The name is resolved once here, so Name never repeats the lookup.
        name = LookupRegistryName(number);
        // The position is the extension's index in the list it was read from.
        this.position = position;
    }

    /// <summary>获取扩展类型编号</summary>
    public new int GetType() { return number; }
    private readonly int number;

    /// <summary>获取扩展类型名称</summary>
    public string Name => name;
    private readonly string name;

    /// <summary>获取扩展内容的可读文本</summary>
    public string GetValue()
    {
        int number = GetType();
        // Nothing is cached; each call formats the current bytes again.
        return FormatNumber(number, content.Span);
    }
    internal List<SslApplicationProtocol> GetProtocols()
    {
        return ParseProtocols(content.Span);
    }
    internal List<string> GetVersions()
    {
        return ParseVersions(content.Span);
    }
    /// <summary>获取扩展位置</summary>
    public int GetPosition() { return position; }
    private readonly int position;

    /// <summary>
    /// 按扩展类型格式化扩展数据
    /// </summary>
    static string FormatNumber(int number, ReadOnlySpan<byte> localSpan)
    {
        switch (number)
        {
            case 0x00:
                return ParseServerName(localSpan);
            case 0x05:
                // Only the exact five-byte body 01 00 00 00 00 gets the fixed label; any other
                // length or byte value falls through to hex.
                if (localSpan.Length == 5 && localSpan[0] == 1 && localSpan[1] == 0 && localSpan[2] == 0 && localSpan[3] == 0 && localSpan[4] == 0)
                {
                    return StringTable.las(928541476);
                }
                return ByteFormatter.ToHexString(localSpan);
            case 0x0a:
                return ParseGroups(localSpan);
            case 0x0b:
                return ParsePointFormats(localSpan);
            case 0x0d:
                return ParseSignatureAlgorithms(localSpan);
            case 0x10:
                // ALPN entries are decoded as UTF-8 and joined, so known and unknown protocols
                // print the same way.
                return string.Join(StringTable.las(928724042), ParseProtocols(localSpan).Select(protocol => Encoding.UTF8.GetString(protocol.Protocol.Span)));
            case 0x15:
                // Any non-zero byte switches to hex. An all-zero or empty body prints only its
                // length with a suffix, e.g. three zero bytes give the formatted 3.
                for (int i = 0; i < localSpan.Length; i++)
                {
                    if (localSpan[i] != 0) return ByteFormatter.ToHexString(localSpan);
                }
                return localSpan.Length.ToString(StringTable.las(928541636)) + StringTable.las(928541659);
            case 0x2b:
                return string.Join(StringTable.las(928724042), ParseVersions(localSpan));
            case 0x32:
                // Type 0x32 shares the list layout of type 0x0d, so both use one parser.
                return ParseSignatureAlgorithms(localSpan);
            case 0x8b47:
                // Only the length of this type's body is shown; its bytes are never printed.
                return localSpan.Length + StringTable.las(928708120);
            default:
                return ByteFormatter.ToHexString(localSpan);
        }
    }

    /// <summary>
    /// 解析服务器名称 - SNI 主机名列表
    /// </summary>
    static string ParseServerName(ReadOnlySpan<byte> localSpan)
    {
        StringBuilder sb = new();
        // Starts at 2 to skip the two-byte list length. Each entry is then a one-byte type, a
        // two-byte big-endian length and the name bytes, e.g. 00 00 03 'a' 'b' 'c' yields "abc"
        // and advances offset by 6.
        for (int offset = 2; offset < localSpan.Length;)
        {
            // A truncated header or a name longer than the remaining bytes ends parsing, and
            // whatever names were collected so far are returned.
            if (offset + 3 > localSpan.Length) break;
            int nameType = localSpan[offset];
            int nameLength = (localSpan[offset + 1] << 8) + localSpan[offset + 2];
            if (nameLength > localSpan.Length - offset - 3) break;
            string serverName = Encoding.ASCII.GetString(localSpan.Slice(offset + 3, nameLength));
            // Entries of other types are still stepped over by their length but add no text.
            if (nameType == 0)
            {
                if (sb.Length > 0) sb.Append(StringTable.las(928616057));
                sb.Append(serverName);
            }
            offset += 3 + nameLength;
        }
        return sb.ToString();
    }

    /// <summary>
    /// 解析支持的密钥交换组
    /// </summary>
    static string ParseGroups(ReadOnlySpan<byte> localSpan)
    {
        List<string> groups = new();
        if (localSpan.Length < 2) return string.Empty;
        // Skips the two-byte list length and reads big-endian pairs; the bound Length - 1 drops a
        // trailing odd byte instead of reading past the end.
        for (int offset = 2; offset < localSpan.Length - 1; offset += 2)
        {
            int group = (localSpan[offset] << 8) + localSpan[offset + 1];
            string? groupName = group switch
            {
                1 => StringTable.las(928541673),
                2 => StringTable.las(928541683),
                3 => StringTable.las(928541597),
                4 => StringTable.las(928541607),
                5 => StringTable.las(928541617),
                6 => StringTable.las(928541275),
                7 => StringTable.las(928541285),
                8 => StringTable.las(928541199),
                9 => StringTable.las(928541209),
                10 => StringTable.las(928541219),
                11 => StringTable.las(928541389),
                12 => StringTable.las(928541399),
                13 => StringTable.las(928541409),
                14 => StringTable.las(928541323),
                15 => StringTable.las(928541333),
                16 => StringTable.las(928541375),
                17 => StringTable.las(928541000),
                18 => StringTable.las(928541009),
                19 => StringTable.las(928541050),
                20 => StringTable.las(928540931),
                21 => StringTable.las(928540972),
                22 => StringTable.las(928540981),
                23 => StringTable.las(928541150),
                24 => StringTable.las(928541159),
                25 => StringTable.las(928541168),
                26 => StringTable.las(928541081),
                27 => StringTable.las(928541116),
                28 => StringTable.las(928540767),
                29 => StringTable.las(928540770),
                30 => StringTable.las(928540686),
                256 => StringTable.las(928540700),
                257 => StringTable.las(928540707),
                258 => StringTable.las(928540874),
                259 => StringTable.las(928540881),
                260 => StringTable.las(928540920),
                0xff01 => StringTable.las(928540831),
                0xff02 => StringTable.las(928540848),
                _ => null
            };
            // Because + binds tighter than ??, the whole concatenation is the fallback, so an
            // unknown group becomes prefix + formatted number + suffix.
            groups.Add(groupName ?? StringTable.las(928524986) + group.ToString(StringTable.las(928524658)) + StringTable.las(928716948));
        }
        return string.Join(StringTable.las(928724042), groups.ToArray());
    }

    /// <summary>
    /// 解析椭圆曲线点格式
    /// </summary>
    static string ParsePointFormats(ReadOnlySpan<byte> localSpan)
    {
        List<string> formats = new();
        if (localSpan.Length < 1) return string.Empty;
        // Starts at 1 to skip the one-byte list length; every later byte is one format, mapped 0,
        // 1 and 2 to names and anything else to a formatted number.
        for (int offset = 1; offset < localSpan.Length; offset++)
        {
            formats.Add(localSpan[offset] switch
            {
                0 => StringTable.las(928536417),
                1 => StringTable.las(928536328),
                2 => StringTable.las(928536354),
                _ => StringTable.las(928524986) + localSpan[offset].ToString(StringTable.las(928524616)) + StringTable.las(928716948)
            });
        }
        return string.Join(StringTable.las(928724042), formats.ToArray());
    }

    /// <summary>
    /// 解析支持的 TLS 版本
    /// </summary>
    static List<string> ParseVersions(ReadOnlySpan<byte> localSpan)
    {
        List<string> versions = new();
        if (localSpan.Length < 2) return versions;
        // A body longer than two bytes is read as a one-byte length followed by version pairs (04
        // 03 04 03 03 gives 0x0304, 0x0303). A body of exactly two bytes is read as one version.
        int offset = localSpan.Length > 2 ? 1 : 0;
        for (; offset + 1 < localSpan.Length; offset += 2)
        {
            int version = localSpan[offset] << 8 | localSpan[offset + 1];
            switch (version)
            {
                case 0x0300:
                    versions.Add(StringTable.las(928536540));
                    break;
                case 0x0301:
                    versions.Add(StringTable.las(928536559));
                    break;
                case 0x0302:
                    versions.Add(StringTable.las(928536546));
                    break;
                case 0x0303:
                    versions.Add(StringTable.las(928536565));
                    break;
                case 0x0304:
                    versions.Add(StringTable.las(928525224));
                    break;
                default:
                    string label = StringTable.las(928609032);
                    // Matches values whose two bytes are equal and both have the 0x0a bits set:
                    // 0x1a1a gives 0x1a1a & 0x0a0a = 0x0a0a, and its high byte 0x1a equals its low
                    // byte.
                    if ((version & 0x0a0a) == 0x0a0a && version >> 8 == (version & 0xff))
                    {
                        label = StringTable.las(928536456);
                    }
                    else if ((version & 0x7f00) == 0x7f00)
                    {
                        label = StringTable.las(928536475) + (version & 0xff).ToString();
                    }
                    // Every unrecognised version, whatever its label, is also shown with its
                    // number formatted between fixed strings.
                    versions.Add(label + StringTable.las(928536488) + version.ToString(StringTable.las(928536509)) + StringTable.las(928716948));
                    break;
            }
        }
        return versions;
    }

    /// <summary>
    /// 解析签名算法列表
    /// </summary>
    static string ParseSignatureAlgorithms(ReadOnlySpan<byte> localSpan)
    {
        if (localSpan.Length < 2) return string.Empty;
        // The declared list length bounds the loop together with the span length, so neither extra
        // trailing bytes nor a length larger than the data is read.
        int listLength = (localSpan[0] << 8) + localSpan[1];
        StringBuilder sb = new();
        for (int offset = 2; offset < listLength + 2 && offset + 1 < localSpan.Length; offset += 2)
        {
            int hash = localSpan[offset];
            int signature = localSpan[offset + 1];
            // The two bytes are first looked up as one combined code. Only when that fails are
            // they described separately, signature part then hash part, with a fixed separator
            // between them.
            string? scheme = ((hash << 8) + signature) switch
            {
                0x0201 => StringTable.las(928612361),
                0x0203 => StringTable.las(928612372),
                0x0401 => StringTable.las(928612387),
                0x0403 => StringTable.las(928612606),
                0x0501 => StringTable.las(928612556),
                0x0503 => StringTable.las(928612481),
                0x0601 => StringTable.las(928612565),
                0x0603 => StringTable.las(928612516),
                0x0804 => StringTable.las(928612672),
                0x0805 => StringTable.las(928612710),
                0x0806 => StringTable.las(928612620),
                0x0807 => StringTable.las(928613002),
                0x0808 => StringTable.las(928613020),
                0x0809 => StringTable.las(928612626),
                0x080a => StringTable.las(928612665),
                0x080b => StringTable.las(928612800),
                _ => null
            };
            if (scheme != null)
            {
                sb.Append(scheme);
            }
            else
            {
                // Signature bytes 7 and 8 reuse the same text as the combined codes 0x0807 and
                // 0x0808.
                switch (signature)
                {
                    case 0:
                        sb.Append(StringTable.las(928613082));
                        break;
                    case 1:
                        sb.Append(StringTable.las(928613098));
                        break;
                    case 2:
                        sb.Append(StringTable.las(928613088));
                        break;
                    case 3:
                        sb.Append(StringTable.las(928613110));
                        break;
                    case 7:
                        sb.Append(StringTable.las(928613002));
                        break;
                    case 8:
                        sb.Append(StringTable.las(928613020));
                        break;
                    case 64:
                        sb.Append(StringTable.las(928613008));
                        break;
                    case 65:
                        sb.Append(StringTable.las(928613048));
                        break;
                    default:
                        // Values of 224 and above use a different format string from other unknown
                        // values; the byte itself is the format argument.
                        sb.AppendFormat(signature >= 224 ? StringTable.las(928536156) : StringTable.las(928536501), signature);
                        break;
                }
                sb.AppendFormat(StringTable.las(928536179));
                switch (hash)
                {
                    case 0:
                        sb.Append(StringTable.las(928592056));
                        break;
                    case 1:
                        sb.Append(StringTable.las(928595789));
                        break;
                    case 2:
                        sb.Append(StringTable.las(928595779));
                        break;
                    case 3:
                        sb.Append(StringTable.las(928595800));
                        break;
                    case 4:
                        sb.Append(StringTable.las(928595819));
                        break;
                    case 5:
                        sb.Append(StringTable.las(928595838));
                        break;
                    case 6:
                        sb.Append(StringTable.las(928595825));
                        break;
                    case 8:
                        sb.Append(StringTable.las(928619249));
                        break;
                    default:
                        sb.AppendFormat(hash >= 224 ? StringTable.las(928536156) : StringTable.las(928536501), hash);
                        break;
                }
            }
            // A separator follows every entry, including the last one.
            sb.AppendFormat(StringTable.las(928724042));
        }
        if (sb.Length > 1) sb.Length -= 2;
        return sb.ToString();
    }

    /// <summary>
    /// 解析 ALPN 应用层协议列表
    /// </summary>
    static List<SslApplicationProtocol> ParseProtocols(ReadOnlySpan<byte> localSpan)
    {
        List<SslApplicationProtocol> protocols = new();
        // Skips the two-byte list length; each entry is a one-byte length followed by that many
        // bytes. An entry longer than the remaining data stops the loop, and the entries collected
        // so far are returned.
        for (int offset = 2; offset < localSpan.Length;)
        {
            int protocolLength = localSpan[offset];
            if (protocolLength > localSpan.Length - offset - 1) break;
            ReadOnlySpan<byte> proto = localSpan.Slice(offset + 1, protocolLength);
            if (Http11Bytes.AsSpan().SequenceEqual(proto))
            {
                protocols.Add(SslApplicationProtocol.Http11);
            }
            else if (Http2Bytes.AsSpan().SequenceEqual(proto))
            {
                protocols.Add(SslApplicationProtocol.Http2);
            }
            else if (Http3Bytes.AsSpan().SequenceEqual(proto))
            {
                protocols.Add(SslApplicationProtocol.Http3);
            }
            else
            {
                // Unrecognised names are wrapped from an array built from the slice, so the result
                // does not point into the extension's buffer.
                protocols.Add(new SslApplicationProtocol(proto.ToArray()));
            }
            offset += 1 + protocolLength;
        }
        return protocols;
    }

    /// <summary>
    /// 查找扩展类型名称
    /// </summary>
    static string LookupRegistryName(int number)
    {
        // Numbers without a case get a prefix plus the number formatted with a format string, so
        // every type number yields a non-null name.
        return number switch
        {
            0 => StringTable.las(928620480),
            1 => StringTable.las(928620526),
            2 => StringTable.las(928620532),
            3 => StringTable.las(928620439),
            4 => StringTable.las(928620449),
            5 => StringTable.las(928620108),
            6 => StringTable.las(928620119),
            7 => StringTable.las(928620132),
            8 => StringTable.las(928620145),
            9 => StringTable.las(928620062),
            10 => StringTable.las(928620078),
            11 => StringTable.las(928620087),
            12 => StringTable.las(928620224),
            13 => StringTable.las(928620246),
            14 => StringTable.las(928620283),
            15 => StringTable.las(928617523),
            16 => StringTable.las(928635020),
            17 => StringTable.las(928620223),
            18 => StringTable.las(928619847),
            19 => StringTable.las(928619876),
            20 => StringTable.las(928619782),
            21 => StringTable.las(928619816),
            22 => StringTable.las(928619834),
            23 => StringTable.las(928619971),
            24 => StringTable.las(928620006),
            25 => StringTable.las(928620018),
            26 => StringTable.las(928536075),
            35 => StringTable.las(928536106),
            40 => StringTable.las(928619648),
            41 => StringTable.las(928619955),
            42 => StringTable.las(928619614),
            43 => StringTable.las(928619629),
            44 => StringTable.las(928619636),
            45 => StringTable.las(928619527),
            46 => StringTable.las(928536114),
            47 => StringTable.las(928619562),
            48 => StringTable.las(928619724),
            49 => StringTable.las(928619738),
            0x0a0a or 0x1a1a or 0x2a2a or 0x3a3a or 0x4a4a or 0x5a5a or 0x6a6a or 0x7a7a
                or 0x8a8a or 0x9a9a or 0xaaaa or 0xbaba or 0xcaca or 0xdada or 0xeaea or 0xfafa => StringTable.las(928536277),
            0x3374 => StringTable.las(928536317),
            0x754f => StringTable.las(928536221),
            0x7550 => StringTable.las(928536232),
            0x8b47 => StringTable.las(928536247),
            0xff01 => StringTable.las(928619664),
            0xff02 => StringTable.las(928535899),
            _ => StringTable.las(928535932) + number.ToString(StringTable.las(928630387))
        };
    }
}
