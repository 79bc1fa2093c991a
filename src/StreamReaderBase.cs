/// <summary>
/// Parses BER/DER-encoded ASN.1 objects from a stream. ReadObject reads a tag and a length and then
/// builds the object: through BuildObject when the length is definite, or through dedicated parsers
/// when constructed content has an indefinite length. Constructed contents are re-read by a nested
/// reader bounded by their byte count. Primitive contents become typed values in
/// CreateUniversalObject. limit caps the declared long-form lengths, and ByteCache is passed to
/// every nested reader so that same-sized small buffers are reused.
/// </summary>
internal class StreamReaderBase : StreamBase2 {
    private readonly int limit;
    internal readonly byte[][] ByteCache;
    internal StreamReaderBase(System.IO.Stream input, int limit, byte[][] byteCache) : base(input) {
        this.limit = limit;
        ByteCache = byteCache;
    }
    /// <summary>
    /// Gives a stream's byte budget: a StreamHolder's buffer size, another reader's limit, or a
    /// MemoryStream's unread count, with int.MaxValue otherwise. Example: a 100-byte MemoryStream
    /// positioned at 30 yields 70.
    /// </summary>
    internal static int GetRemainingLength(System.IO.Stream input) {
        if (input is StreamHolder holder) {
            return holder.GetBufferSize();
        }
        if (input is StreamReaderBase reader) {
            return reader.GetLimit();
        }
        if (input is System.IO.MemoryStream mem) {
            return (int)(mem.Length - mem.Position);
        }
        return int.MaxValue;
    }
    private Asn1Object BuildObject(int tagHeader, int tagNumber, int contentLength) {
        // Bit 32 of the identifier byte marks constructed encoding; bits 64 and 128 hold the tag
        // class, and zero means universal.
        bool constructed = (tagHeader & 32) != 0;
        LimitedStream content = new LimitedStream(this, contentLength, limit);
        if ((tagHeader & 192) != 0) {
            // With bit 64 set (application or private class), the whole contents go into an
            // ImplicitTaggedObject. With only bit 128 set, the contents are parsed again by a
            // fresh Asn1InputStream sized to their remaining length.
            if ((tagHeader & 64) != 0) {
                return new ImplicitTaggedObject(constructed, tagNumber, content.abkb());
            }
            return new Asn1InputStream(content, content.abjz(), ByteCache).ahqo(constructed, tagNumber);
        }
        if (!constructed) {
            return CreateUniversalObject(tagNumber, content, ByteCache);
        }
        // The constructed universal tags accepted here are 3, 4, 16, 17 and 8, and each first
        // reads its contents as a sequence of children. Any other tag number raises an IOException
        // that names the tag.
        switch (tagNumber) {
        case 3:
            return ReadCertificateArray(ReadDefiniteSequence(content));
        case 4:
            return ReadAttributeArray(ReadDefiniteSequence(content));
        case 16:
            return ReadDerSequence(content);
        case 17:
            return ReadDerSet(content);
        case 8:
            return new Asn1OctetString(ReadDefiniteSequence(content));
        default:
            throw new System.IO.IOException(StringTable.GetString(928718744) + tagNumber.ToString() + StringTable.GetString(928718757));
        }
    }
    /// <summary>
    /// Adds objects to a builder until ReadObject returns null at end of stream; if the first read
    /// already returns null, ChunkBuilder(0) is returned instead.
    /// </summary>
    internal virtual ChunkBuilder ReadSequence() {
        Asn1Object current = ReadObject();
        if (current == null) {
            return new ChunkBuilder(0);
        }
        ChunkBuilder builder = new ChunkBuilder();
        do {
            builder.xiw((BaseNode)current);
            current = ReadObject();
        } while (current != null);
        return builder;
    }
    internal virtual ChunkBuilder ReadDefiniteSequence(LimitedStream input) {
        // A child reader whose limit is the remaining byte count parses the contents, so
        // children's long-form lengths are checked against the parent's size. Zero remaining bytes
        // return an empty builder without creating that reader.
        int remaining = input.abjz();
        if (remaining < 1) {
            return new ChunkBuilder(0);
        }
        return new StreamReaderBase(input, remaining, ByteCache).ReadSequence();
    }
    internal virtual BufferAdapter ReadDerSequence(LimitedStream input) {
        return BufferAdapter.adlv(ReadDefiniteSequence(input));
    }
    internal virtual DerSetValue ReadDerSet(LimitedStream input) {
        return DerSetValue.vlw(ReadDefiniteSequence(input), false);
    }
    public Asn1Object ReadObject() {
        // ReadByte returns -1 at end of stream, which ends reading with null; a header byte of 0
        // is rejected rather than parsed.
        int tagHeader = ReadByte();
        if (tagHeader <= 0) {
            if (tagHeader == 0) {
                throw new System.IO.IOException(StringTable.GetString(928718770));
            }
            return null;
        }
        int tagNumber = ReadTagLength(this, tagHeader);
        Asn1InputStream input;
        int contentLength = ReadDefiniteLength(this, limit, false);
        Asn1Object result;
        if (contentLength >= 0) {
            try {
                result = BuildObject(tagHeader, tagNumber, contentLength);
            } catch (System.ArgumentException e) {
                throw new Asn1ParsingException(StringTable.GetString(928718442), e);
            }
        } else {
            // An indefinite length is accepted only for constructed encodings.
            if ((tagHeader & 32) == 0) {
                throw new System.IO.IOException(StringTable.GetString(928718346));
            }
            // Indefinite contents have no byte count, so children are read from a
            // DefiniteLengthStream over this reader, and the nested stream keeps this reader's
            // limit and cache.
            input = new Asn1InputStream(new DefiniteLengthStream(this, limit), limit, ByteCache);
            if ((tagHeader & 192) != 0) {
                if ((tagHeader & 64) != 0) {
                    return new IndefiniteSequenceParser(tagNumber, input).ToAsn1Object();
                }
                return new StreamOpener(true, tagNumber, input).ToAsn1Object();
            }
            // The indefinite constructed universal tags accepted here are 4, 16, 17 and 8, which
            // is the definite set without 3.
            switch (tagNumber) {
            case 4:
                return BerOctetStringParser.ParseSource(input);
            case 16:
                return BmpStringParser.ygj(input);
            case 17:
                return SetParser.uja(input);
            case 8:
                return OctetStringBuilder.yyu(input);
            default:
                throw new System.IO.IOException(StringTable.GetString(928718387));
            }
        }
        return result;
    }
    internal virtual ResponseReader ReadCertificateArray(ChunkBuilder items) {
        // Every element must be a ResponseReader. The first one that is not aborts with
        // Asn1ParsingException, so a partial array is never returned.
        ResponseReader[] result = new ResponseReader[items.xjb()];
        for (int i = 0; i != result.Length; i++) {
            ResponseReader item = items[i] as ResponseReader;
            if (item == null) {
                throw new Asn1ParsingException(StringTable.GetString(928718574) + ListFactory.whv(items[i]));
            }
            result[i] = item;
        }
        return new BerBitString(result);
    }
    internal virtual ByteSource2 ReadAttributeArray(ChunkBuilder items) {
        // Same check as ReadCertificateArray, except that each element must be a ByteSource2 and
        // the result is an AttributeSequence.
        ByteSource2[] result = new ByteSource2[items.xjb()];
        for (int i = 0; i != result.Length; i++) {
            ByteSource2 item = items[i] as ByteSource2;
            if (item == null) {
                throw new Asn1ParsingException(StringTable.GetString(928718481) + ListFactory.whv(items[i]));
            }
            result[i] = item;
        }
        return new AttributeSequence(result);
    }
    internal virtual int GetLimit() {
        return limit;
    }
    internal static int ReadTagLength(System.IO.Stream input, int tagHeader) {
        // The low five bits give the tag number. If all five are set (31), the number continues in
        // the following bytes, seven bits per byte, and bit 128 marks that more follow. Example:
        // 0x1F, 0x81, 0x00 gives 1, shifted left 7 to 128, then OR 0, for tag 128.
        int tagNumber = tagHeader & 31;
        if (tagNumber == 31) {
            tagNumber = 0;
            int next = input.ReadByte();
            // A first continuation byte below 31 is rejected, since such tag numbers fit the short
            // form; -1 here means the stream ended.
            if (next < 31) {
                if (next < 0) {
                    throw new System.IO.EndOfStreamException(StringTable.GetString(928718162));
                }
                throw new System.IO.IOException(StringTable.GetString(928718192));
            }
            // A first byte of 0x80 would add a leading zero group, so it is rejected.
            if ((next & 127) == 0) {
                throw new System.IO.IOException(StringTable.GetString(928718140));
            }
            while ((next & 128) != 0) {
                // Stops before the next 7-bit shift could push bits past the int's sign bit.
                if (tagNumber >>> 24 != 0) {
                    throw new System.IO.IOException(StringTable.GetString(928718309));
                }
                tagNumber |= next & 127;
                tagNumber <<= 7;
                next = input.ReadByte();
                if (next < 0) {
                    throw new System.IO.EndOfStreamException(StringTable.GetString(928718162));
                }
            }
            tagNumber |= next & 127;
        }
        return tagNumber;
    }
    internal static int ReadDefiniteLength(System.IO.Stream input, int limit, bool allowOverLimit) {
        int result = input.ReadByte();
        // Short form: a byte from 0 to 127 is the length itself. -1 from end of stream is not
        // caught here, because -1 >>> 7 is nonzero; it falls through to the result < 0 check.
        if (result >>> 7 == 0) {
            return result;
        }
        // 0x80 signals an indefinite length and is returned as -1; 0xFF is reserved and rejected
        // below.
        if (128 == result) {
            return -1;
        }
        if (result < 0) {
            throw new System.IO.EndOfStreamException(StringTable.GetString(928718210));
        }
        if (255 == result) {
            throw new System.IO.IOException(StringTable.GetString(928718269));
        }
        // Long form: the low seven bits count the length bytes that follow, most significant
        // first. Example: 0x82, 0x01, 0x00 gives 256.
        int octetCount = result & 127;
        int count = 0;
        result = 0;
        do {
            int next = input.ReadByte();
            if (next < 0) {
                throw new System.IO.EndOfStreamException(StringTable.GetString(928717904));
            }
            // Refuses another byte once result uses more than 23 bits, which keeps the shifted sum
            // below 2^31 and non-negative.
            if (result >>> 23 != 0) {
                throw new System.IO.IOException(StringTable.GetString(928717937));
            }
            result = (result << 8) + next;
            count++;
        } while (count < octetCount);
        // A length equal to limit also fails, unless allowOverLimit is true.
        if (result >= limit && !allowOverLimit) {
            throw new System.IO.IOException(StringTable.GetString(928717887) + result.ToString() + StringTable.GetString(928718723) + limit.ToString());
        }
        return result;
    }
    private static byte[] GetBuffer(LimitedStream input, byte[][] cache) {
        // Contents shorter than cache.Length reuse one array per size, so a later read of the same
        // size overwrites the bytes returned here, and the value built from them must be complete
        // before that read. Larger contents come from input.abkb().
        int size = input.abjz();
        if (size >= cache.Length) {
            return input.abkb();
        }
        byte[] buffer = cache[size];
        if (buffer == null) {
            buffer = new byte[size];
            cache[size] = buffer;
        }
        input.abka(buffer);
        return buffer;
    }
    private static char[] CreateBmpCharBuffer(LimitedStream input) {
        // Contents are big-endian 16-bit units, so an odd byte count is rejected. Example: 10
        // bytes give 5 chars, 4 from one 8-byte block and 1 from the 2-byte remainder.
        int remaining = input.abjz();
        if ((remaining & 1) != 0) {
            throw new System.IO.IOException(StringTable.GetString(928718057));
        }
        char[] chars = new char[remaining / 2];
        int position = 0;
        byte[] buffer = new byte[8];
        for (; remaining >= 8; remaining -= 8) {
            if (StreamCopier.aeee(input, buffer, 0, 8) != 8) {
                throw new System.IO.EndOfStreamException(StringTable.GetString(928717978));
            }
            chars[position] = (char)(buffer[0] << 8 | buffer[1] & 255);
            chars[position + 1] = (char)(buffer[2] << 8 | buffer[3] & 255);
            chars[position + 2] = (char)(buffer[4] << 8 | buffer[5] & 255);
            chars[position + 3] = (char)(buffer[6] << 8 | buffer[7] & 255);
            position += 4;
        }
        if (remaining > 0) {
            if (StreamCopier.aeee(input, buffer, 0, remaining) != remaining) {
                throw new System.IO.EndOfStreamException(StringTable.GetString(928717978));
            }
            int index = 0;
            do {
                int high = buffer[index++] << 8;
                int low = buffer[index++] & 255;
                chars[position++] = (char)(high | low);
            } while (index < remaining);
        }
        // Final consistency check: all contents must have been consumed and every char slot
        // filled.
        if (input.abjz() != 0 || chars.Length != position) {
            throw new System.InvalidOperationException();
        }
        return chars;
    }
    internal static Asn1Object CreateUniversalObject(int tagNumber, LimitedStream input, byte[][] cache) {
        // Tags 30, 1, 10 and 6 are handled first because they decode characters from the stream or
        // go through the shared buffer cache; every other tag reads its whole contents at once.
        switch (tagNumber) {
        case 30:
            return new BmpString(CreateBmpCharBuffer(input));
        case 1:
            return LabelInfo.fkq(GetBuffer(input, cache));
        case 10:
            return IntegerValue2.ncd(GetBuffer(input, cache));
        case 6:
            return Identifier.aedx(GetBuffer(input, cache), true);
        }
        byte[] data = input.abkb();
        switch (tagNumber) {
        case 3:
            return ResponseReader.abuj(data);
        case 24:
            return new TimeStamp(data);
        case 27:
            return new EnumeratedValue(data);
        case 25:
            return new GeneralizedTimeValue(data);
        case 22:
            return new UtcTimeValue(data);
        case 2:
            return new IntegerValue(data, false);
        case 5:
            // Tag 5 must have empty contents, and the result is the shared EmptyMarker.nwx rather
            // than a new object.
            if (data.Length != 0) {
                throw new System.InvalidOperationException(StringTable.GetString(928717645));
            }
            return EmptyMarker.nwx;
        case 18:
            return new ObjectDescriptor(data);
        case 4:
            return new MemoryByteSource(data);
        case 19:
            return new CharacterStringValue(data);
        case 20:
            return new ExternalValue(data);
        case 28:
            return new RealValue(data);
        case 23:
            return new DateTimeEncoding(data);
        case 12:
            return new Utf8StringValue(data);
        case 21:
            return new NumericStringValue(data);
        case 26:
            return new PrintableStringValue(data);
        // An unknown primitive universal tag fails with an IOException that includes the tag
        // number.
        default:
            throw new System.IO.IOException(StringTable.GetString(928718744) + tagNumber.ToString() + StringTable.GetString(928718757));
        }
    }
}
