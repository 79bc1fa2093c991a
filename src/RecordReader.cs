/*
 * Pulls one armored record out of a byte stream. Lines are skipped until ListFactory.wht matches
 * either begin marker, the lines up to an end marker are joined, and that text is base64-decoded
 * and parsed; the result has to be a sequence.
 */
using System.IO;
using System.Text;

internal sealed class RecordReader
{
    private readonly string beginMarker;
    private readonly string altBeginMarker;
    private readonly string endMarker;
    private readonly string altEndMarker;

    internal RecordReader(string label)
    {
        beginMarker = StringTable.las(928643811) + label + StringTable.las(928654045);
        altBeginMarker = StringTable.las(928638709) + label + StringTable.las(928654045);
        endMarker = StringTable.las(928643825) + label + StringTable.las(928654045);
        altEndMarker = StringTable.las(928638622) + label + StringTable.las(928654045);
    }

    /// <summary>
    /// Bytes are widened to char one at a time, and empty lines, including the gap between CR and
    /// LF, are skipped. End of stream yields null, even when a final line with no terminator had
    /// content.
    /// </summary>
    private string ReadLine(Stream input)
    {
        int c;
        StringBuilder line = new StringBuilder();
        do
        {
            while ((c = input.ReadByte()) != 13 && c != 10 && c >= 0)
            {
                line.Append((char)c);
            }
        }
        while (c >= 0 && line.Length == 0);
        if (c < 0)
        {
            return null;
        }
        return line.ToString();
    }

    internal ArrayValue ReadRecord(Stream input)
    {
        string line;
        StringBuilder content = new StringBuilder();
        // With no begin marker, the whole stream is consumed here and the method ends up returning
        // null.
        while ((line = ReadLine(input)) != null)
        {
            if (ListFactory.wht(line, beginMarker) || ListFactory.wht(line, altBeginMarker))
            {
                break;
            }
        }
        while ((line = ReadLine(input)) != null)
        {
            if (ListFactory.wht(line, endMarker) || ListFactory.wht(line, altEndMarker))
            {
                break;
            }
            content.Append(line);
        }
        if (content.Length != 0)
        {
            Asn1Object parsed = Asn1Object.lel(Base64Helper.FromBase64(content.ToString()));
            ArrayValue sequence = parsed as ArrayValue;
            if (sequence == null)
            {
                throw new IOException(StringTable.las(928638633));
            }
            return sequence;
        }
        return null;
    }
}
