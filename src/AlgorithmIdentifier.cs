/// <summary>
/// Holds an algorithm object identifier with optional parameters, and converts between that pair
/// and a sequence of up to two encoded elements. Instances come from the constructors or from
/// GetInstance2. GetInstance2 returns an existing instance unchanged, passes null through, and
/// otherwise parses the object as a sequence. ToAsn1Object writes both fields back into a new
/// sequence.
/// </summary>
internal sealed class AlgorithmIdentifier : BaseNode
{
    private readonly ObjectIdentifier algorithm;
    private readonly Asn1Encodable parameters;

    public AlgorithmIdentifier(ObjectIdentifier algorithm, Asn1Encodable parameters)
    {
        this.algorithm = algorithm;
        this.parameters = parameters;
    }

    [System.Obsolete("Use GetInstance() instead")]
    public AlgorithmIdentifier(ArrayValue sequence)
    {
        if (sequence.GetCount() == 2)
        {
            algorithm = ObjectIdentifier.GetInstance(sequence[0]);
            parameters = Asn1Encodable.GetInstance(sequence[1]);
            return;
        }

        if (sequence.GetCount() == 1)
        {
            // When there is one element, an object identifier becomes the algorithm; any other
            // element is kept as the parameters and the algorithm is left null.
            if (sequence[0].ToAsn1Object() is ObjectIdentifier)
            {
                algorithm = ObjectIdentifier.GetInstance(sequence[0]);
                parameters = null;
                return;
            }

            algorithm = null;
            parameters = Asn1Encodable.GetInstance(sequence[0]);
            return;
        }

        if (sequence.GetCount() == 0)
        {
            algorithm = null;
            parameters = null;
            return;
        }

        // A sequence with more than two elements is rejected, and its count is appended to the
        // exception message.
        throw new System.ArgumentException(StringTable.GetString(928714250) + sequence.GetCount().ToString());
    }

    public static AlgorithmIdentifier GetInstance2(object obj)
    {
        if (obj is AlgorithmIdentifier)
        {
            return (AlgorithmIdentifier)obj;
        }

        if (obj == null)
        {
            return null;
        }

        return new AlgorithmIdentifier(ArrayValue.GetInstance(obj));
    }

    public ObjectIdentifier GetAlgorithm()
    {
        return algorithm;
    }

    public Asn1Encodable GetParameters()
    {
        return parameters;
    }

    public override Asn1Object ToAsn1Object()
    {
        ChunkBuilder builder = new ChunkBuilder();
        builder.Add(new BaseNode[] { algorithm, parameters });
        return new BufferAdapter(builder);
    }
}
