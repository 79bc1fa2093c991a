/// <summary>
/// Wraps an output stream and turns the bytes written to it into a text block. The first byte
/// written outside clear-text mode writes a header line whose label depends on that byte, then the
/// stored header entries and a blank line. Later bytes are grouped in threes, each group encoded as
/// four symbols and fed into a running Crc. Close calls Finish, which flushes the partial group,
/// writes the encoded checksum and the footer, and resets the writer so another block can follow.
/// BeginClearText passes bytes through unencoded until EndClearText; headers must be set before the
/// first encoded byte, since only that byte writes them.
/// </summary>
internal sealed class ArmoredWriter : BaseStream
{
    public static readonly string VersionHeaderKey;
    private static readonly byte[] encodingTable;

    private readonly System.IO.Stream output;
    /// <summary>
    /// Holds up to three pending input bytes as ints in 0-255; bufferCount says how many are
    /// filled.
    /// </summary>
    private int[] buffer = new int[3];
    private int bufferCount;
    /// <summary>
    /// Counts four-symbol groups written in the block; a line separator follows every 16th group,
    /// which is every 64 symbols.
    /// </summary>
    private int chunkCount;
    private int lastByte;
    private Crc crc = new Crc();
    /// <summary>
    /// True until the block header has been written; Close sets it back so the next encoded byte
    /// opens a new block.
    /// </summary>
    private bool start = true;
    /// <summary>
    /// clearText, newLine and lastByte track clear-text mode; lastByte lets a 13 followed by a 10
    /// count as one line ending.
    /// </summary>
    private bool clearText;
    private bool newLine;
    /// <summary>
    /// Label chosen from the first encoded byte's tag; while null no block has started, and Close
    /// then does nothing.
    /// </summary>
    private string type;
    private static readonly string lineSeparator;
    private static readonly string headerStart;
    private static readonly string headerTail;
    private static readonly string footerStart;
    private static readonly string footerTail;
    private static readonly string versionValue;
    /// <summary>
    /// Maps each header name to an IList of values, so one name can produce several header lines.
    /// </summary>
    private readonly System.Collections.IDictionary headers;

    public ArmoredWriter(System.IO.Stream output)
    {
        this.output = output;
        headers = ListFactory.CreateDictionary(1);
        // The version entry is seeded through SetHeader, so it follows the same replace and remove
        // rules as any other header.
        SetHeader(VersionHeaderKey, versionValue);
    }

    public ArmoredWriter(System.IO.Stream output, System.Collections.IDictionary headers)
        : this(output)
    {
        // Each supplied value becomes a one-element list that overwrites any existing entry for
        // its key, the version entry included.
        foreach (string key in headers.Keys)
        {
            System.Collections.IList values = ListFactory.CreateList(1);
            values.Add(headers[key]);
            this.headers[key] = values;
        }
    }

    /// <summary>
    /// Encodes one group of one to three bytes as four output bytes from encodingTable, each taking
    /// six bits; missing input is filled with byte 61. For data {1, 2, 3} the indices are
    /// 1&gt;&gt;2=0, (1&lt;&lt;4|2&gt;&gt;4)&amp;63=16, (2&lt;&lt;2|3&gt;&gt;6)&amp;63=8 and
    /// 3&amp;63=3.
    /// </summary>
    private static void Encode(System.IO.Stream stream, int[] data, int length)
    {
        byte[] encoded = new byte[4];
        int first = data[0];
        encoded[0] = encodingTable[first >> 2 & 63];
        switch (length)
        {
            case 1:
                // With a single byte such as 255 the indices are 63 and (255<<4)&63=48, followed
                // by two 61 bytes.
                encoded[1] = encodingTable[first << 4 & 63];
                encoded[2] = 61;
                encoded[3] = 61;
                break;
            case 2:
                int second = data[1];
                encoded[1] = encodingTable[(first << 4 | second >> 4) & 63];
                encoded[2] = encodingTable[second << 2 & 63];
                encoded[3] = 61;
                break;
            case 3:
                int middle = data[1];
                int last = data[2];
                encoded[1] = encodingTable[(first << 4 | middle >> 4) & 63];
                encoded[2] = encodingTable[(middle << 2 | last >> 6) & 63];
                encoded[3] = encodingTable[last & 63];
                break;
        }

        stream.Write(encoded, 0, encoded.Length);
    }

    /// <summary>
    /// Replaces all values for the name with this one, reusing the existing list; a null value
    /// removes the name entirely.
    /// </summary>
    public void SetHeader(string name, string value)
    {
        if (value == null)
        {
            headers.Remove(name);
            return;
        }
        System.Collections.IList values = (System.Collections.IList)headers[name];
        if (values == null)
        {
            values = ListFactory.CreateList(1);
            headers[name] = values;
        }
        else
        {
            values.Clear();
        }
        values.Add(value);
    }

    /// <summary>
    /// Appends to the name's list, creating it if needed, so repeated calls give repeated header
    /// lines; a null name or value is ignored.
    /// </summary>
    public void AddHeader(string name, string value)
    {
        if (value == null || name == null)
        {
            return;
        }
        System.Collections.IList values = (System.Collections.IList)headers[name];
        if (values == null)
        {
            values = ListFactory.CreateList(1);
            headers[name] = values;
        }
        values.Add(value);
    }

    /// <summary>
    /// Drops every header except the version entry, whose list object is put back unchanged.
    /// </summary>
    public void ResetHeaders()
    {
        System.Collections.IList versions = (System.Collections.IList)headers[VersionHeaderKey];
        headers.Clear();

        if (versions != null)
        {
            headers[VersionHeaderKey] = versions;
        }
    }

    /// <summary>
    /// Writes two text lines, the second naming the hash, then enters clear-text mode with the line
    /// state reset so the first byte counts as a line start; an algorithm outside the switch throws
    /// IOException with its name appended.
    /// </summary>
    public void BeginClearText(HashAlgorithm algorithm)
    {
        string hashName;
        switch (algorithm)
        {
            case HashAlgorithm.Sha1:
                hashName = StringTable.GetString(928653965);
                break;
            case HashAlgorithm.Sha256:
                hashName = StringTable.GetString(928653954);
                break;
            case HashAlgorithm.Sha384:
                hashName = StringTable.GetString(928653973);
                break;
            case HashAlgorithm.Sha512:
                hashName = StringTable.GetString(928653992);
                break;
            case HashAlgorithm.MD2:
                hashName = StringTable.GetString(928654011);
                break;
            case HashAlgorithm.MD5:
                hashName = StringTable.GetString(928654001);
                break;
            case HashAlgorithm.RipeMD160:
                hashName = StringTable.GetString(928653639);
                break;
            default:
                throw new System.IO.IOException(StringTable.GetString(928653655) + algorithm.ToString());
        }
        WriteText(StringTable.GetString(928654292) + lineSeparator);
        WriteText(StringTable.GetString(928653570) + hashName + lineSeparator + lineSeparator);
        clearText = true;
        newLine = true;
        lastByte = 0;
    }

    public void EndClearText()
    {
        clearText = false;
    }

    /// <summary>
    /// Once the header is out, every byte is buffered, and a full group is encoded only when the
    /// next byte arrives, so after any encoded byte Finish always has one to three bytes left to
    /// flush.
    /// </summary>
    public override void WriteByte(byte value)
    {
        if (clearText)
        {
            output.WriteByte(value);
            // At a line start a byte 45 is followed by 32 and 45, so it comes out as 45, 32, 45; a
            // 10 directly after a 13 keeps the line-start state.
            if (newLine)
            {
                if (value != 10 || lastByte != 13)
                {
                    newLine = false;
                }
                if (value == 45)
                {
                    output.WriteByte(32);
                    output.WriteByte(45);
                }
            }
            // A 13, or a 10 not preceded by 13, marks the next byte as a line start; in the pair
            // 13, 10 only the 13 sets it.
            if (value == 13 || value == 10 && lastByte != 13)
            {
                newLine = true;
            }
            lastByte = value;
            return;
        }
        if (start)
        {
            int tag;
            // With bit 64 set the tag is the low six bits, otherwise bits 2 to 5: 198 gives
            // 198&63=6, and 153 gives (153&63)>>2=25>>2=6.
            if ((value & 64) != 0)
            {
                tag = value & 63;
            }
            else
            {
                tag = (value & 63) >> 2;
            }
            switch ((PacketTag)tag)
            {
                case PacketTag.PublicKey:
                    type = StringTable.GetString(928653589);
                    break;
                case PacketTag.SecretKey:
                    type = StringTable.GetString(928653630);
                    break;
                case PacketTag.Signature:
                    type = StringTable.GetString(928653766);
                    break;
                case PacketTag.SymmetricKeyEncryptedSessionKey:
                case PacketTag.OnePassSignature:
                default:
                    type = StringTable.GetString(928653782);
                    break;
            }
            WriteText(headerStart + type + headerTail + lineSeparator);
            // Only the first version value is written, and it comes first; the loop skips that
            // name and writes every other value on its own line in dictionary order.
            System.Collections.IList versions = (System.Collections.IList)headers[VersionHeaderKey];
            if (versions != null)
            {
                WriteHeaderEntry(VersionHeaderKey, versions[0].ToString());
            }
            foreach (System.Collections.DictionaryEntry header in headers)
            {
                string name = (string)header.Key;
                if (name != VersionHeaderKey)
                {
                    foreach (string headerValue in (System.Collections.IList)header.Value)
                    {
                        WriteHeaderEntry(name, headerValue);
                    }
                }
            }
            WriteText(lineSeparator);
            start = false;
        }
        // Encoding the full buffer before storing the new byte keeps the last group buffered for
        // Finish.
        if (bufferCount == 3)
        {
            Encode(output, buffer, bufferCount);
            bufferCount = 0;
            chunkCount++;
            if ((chunkCount & 15) == 0)
            {
                WriteText(lineSeparator);
            }
        }
        // The checksum covers the raw input bytes, not the encoded text.
        crc.Update(value);
        buffer[bufferCount++] = value & 255;
    }

    /// <summary>
    /// Without a started block this returns before base.Close; otherwise it finishes the block and
    /// clears type and start so the next encoded byte opens a new one.
    /// </summary>
    public override void Close()
    {
        if (type == null)
        {
            return;
        }
        Finish();
        type = null;
        start = true;
        base.Close();
    }

    private void Finish()
    {
        if (bufferCount > 0)
        {
            Encode(output, buffer, bufferCount);
        }
        WriteText(lineSeparator + StringTable.GetString(928653800));
        // The low 24 bits of the checksum are split into three bytes and encoded as one full
        // group: 0x123456 becomes 0x12, 0x34, 0x56, giving four symbols with no fill.
        int checksum = crc.GetValue();
        buffer[0] = checksum >> 16 & 255;
        buffer[1] = checksum >> 8 & 255;
        buffer[2] = checksum & 255;
        Encode(output, buffer, 3);
        WriteText(lineSeparator);
        WriteText(footerStart);
        WriteText(type);
        WriteText(footerTail);
        WriteText(lineSeparator);
        output.Flush();
    }

    private void WriteHeaderEntry(string name, string value)
    {
        WriteText(name + StringTable.GetString(928764771) + value + lineSeparator);
    }

    /// <summary>
    /// Text goes through Base64Codec.ToBytes and straight to output, bypassing Encode and the Crc.
    /// </summary>
    private void WriteText(string text)
    {
        byte[] bytes = Base64Codec.ToBytes(text);
        output.Write(bytes, 0, bytes.Length);
    }
}
