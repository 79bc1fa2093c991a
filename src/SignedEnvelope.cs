/*
 * Holds exactly three parts, an azw header, a CacheStrategy algorithm and a ResponseReader
 * signature, and converts them to and from a three-element sequence in that order. FromObject
 * returns null for null and passes an existing instance through. Otherwise it converts the object
 * via ArrayValue.ueo, and the private constructor then checks the count.
 */
using System;

internal sealed class SignedEnvelope : BaseNode
{
    private readonly azw header;
    private readonly CacheStrategy algorithm;
    private readonly ResponseReader signature;

    public SignedEnvelope(azw header, CacheStrategy algorithm, ResponseReader signature)
    {
        this.header = header;
        this.algorithm = algorithm;
        this.signature = signature;
    }

    private SignedEnvelope(ArrayValue sequence)
    {
        // Any count other than three throws ArgumentException with the actual count appended, e.g.
        // a two-element sequence reports 2.
        if (sequence.__nd65f186a27e95efe31bf52f7() != 3)
        {
            throw new ArgumentException(StringTable.GetString(928714250) + sequence.__nd65f186a27e95efe31bf52f7());
        }
        header = azw.roh(sequence[0]);
        algorithm = CacheStrategy.qfd(sequence[1]);
        signature = ResponseReader.abui(sequence[2]);
    }

    public static SignedEnvelope FromObject(object obj)
    {
        if (obj is SignedEnvelope envelope)
        {
            return envelope;
        }
        if (obj != null)
        {
            return new SignedEnvelope(ArrayValue.ueo(obj));
        }
        return null;
    }

    public azw GetHeader()
    {
        return header;
    }

    public CacheStrategy GetAlgorithm()
    {
        return algorithm;
    }

    public ResponseReader GetSignature()
    {
        return signature;
    }

    public byte[] GetSignatureBytes()
    {
        return signature.__n32c388ab90544312a7df30c2();
    }

    public override Asn1Object ToAsn1Object()
    {
        return new BufferAdapter(new BaseNode[] { header, algorithm, signature });
    }
}
