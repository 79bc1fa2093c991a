/*
 * Parses data as a ccu and re-encodes it. EncryptPayload also rebuilds the content and its
 * protection block before encoding.
 */
using System;
using System.IO;

internal sealed class PayloadCodec
{
    public static byte[] Serialize(byte[] data)
    {
        return ccu.xzj(data).vde(StringTable.GetString(928718639));
    }

    public static byte[] EncryptPayload(byte[] data, char[] password)
    {
        ccu source = ccu.xzj(data);
        ContentWrapper content = source.xzk();
        Asn1Object inner = Asn1Object.lel(ByteSource2.FromObject(content.GetBody()).GetOctets());
        // The body octets are parsed and re-encoded, so the value computed below covers the
        // re-encoded bytes. This rebuild must happen before the body is read again for
        // Descriptor.aayc.
        content = new ContentWrapper(content.ContentType, new MemoryByteSource(inner.vde(StringTable.GetString(928718639))));
        cpi protection = source.xzl();
        try
        {
            int iterations = protection.aayx().ajbq();
            byte[] encoded = ByteSource2.FromObject(content.GetBody()).GetOctets();
            byte[] digest = Descriptor.aayc(protection.aayv().aaus().__ne84a3ec1405b12a8c27c619d(), protection.aayw(), iterations, password, false, encoded);
            protection = new cpi(new cou(new CacheStrategy(protection.aayv().aaus().__ne84a3ec1405b12a8c27c619d(), EmptyMarker.nwx), digest), protection.aayw(), iterations);
        }
        catch (Exception ex)
        {
            // Any failure while recomputing surfaces as an IOException with the inner exception's
            // text appended.
            throw new IOException(StringTable.GetString(928583587) + ex.ToString());
        }
        ccu result = new ccu(content, protection);
        return result.vde(StringTable.GetString(928718639));
    }
}
