/*
 * Two-element encoded structure that pairs a byte source with an integer value. It is either built
 * from raw bytes and an int, or parsed from an array value. FromObject is the parsing entry point:
 * it passes null and existing instances through, wraps array values, and rejects anything else.
 * ToAsn1Object writes the elements in the same order they are read, bytes first and integer
 * second, so parsing its output gives an equivalent instance.
 */
using System;

/// <summary>
/// Two-element structure holding key bytes and an integer key value.
/// </summary>
internal sealed class KeyMaterialInfo : BaseNode
{
    #region Fields

    private readonly ByteSource2 keyBytes;
    private readonly IntegerValue keyMaterial;

    #endregion

    #region Constructor

    private KeyMaterialInfo(ArrayValue sequence)
    {
        // Any element count other than exactly 2 is rejected before indexing, so a one-element
        // array never reaches sequence[1].
        if (sequence.__nd65f186a27e95efe31bf52f7() != 2)
        {
            throw new ArgumentException(StringTable.GetString(928737091), StringTable.GetString(928756332));
        }
        keyBytes = ByteSource2.FromObject((object)sequence[0]);
        keyMaterial = IntegerValue.plk((object)sequence[1]);
    }

    public KeyMaterialInfo(byte[] keyBytes, int keyMaterial)
    {
        this.keyBytes = new MemoryByteSource(keyBytes);
        this.keyMaterial = new IntegerValue(keyMaterial);
    }

    #endregion

    #region Members

    public static KeyMaterialInfo FromObject(object obj)
    {
        if (obj == null || obj is KeyMaterialInfo)
        {
            // Null comes back as null rather than throwing.
            return (KeyMaterialInfo)obj;
        }
        if (obj is ArrayValue)
        {
            return new KeyMaterialInfo((ArrayValue)obj);
        }
        // The error message includes a description of the rejected object.
        throw new ArgumentException(StringTable.GetString(928711053) + ListFactory.whv(obj), StringTable.GetString(928756321));
    }

    public byte[] GetKeyBytes()
    {
        return keyBytes.GetOctets();
    }

    public dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd GetKeyMaterial()
    {
        return keyMaterial.plm();
    }

    public override Asn1Object ToAsn1Object()
    {
        BaseNode[] elements = new BaseNode[2];
        elements[0] = keyBytes;
        elements[1] = keyMaterial;
        return new BufferAdapter(elements);
    }

    #endregion
}
