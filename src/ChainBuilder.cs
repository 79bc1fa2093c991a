internal sealed class ChainBuilder
{

    private global::System.Collections.IList entries = global::ListFactory.CreateList();

    private global::System.String label;

    private global::SymmetricAlgorithmId algorithmId;

    private global::HashAlgorithm hashAlgorithm;

    private global::System.Int32 version;

    private global::System.Byte[] payload;

    private global::System.Boolean flag;

    private global::Snapshot snapshot;

    private global::AttributeProvider signedAttributes;

    private global::AttributeProvider unsignedAttributes;

    private global::CipherEngine engine;

    public ChainBuilder(
        global::System.Int32 version,
        global::Snapshot snapshot,
        global::System.String label,
        global::SymmetricAlgorithmId algorithmId,
        global::System.Byte[] payload,
        global::System.Boolean flag,
        global::AttributeProvider signedAttributes,
        global::AttributeProvider unsignedAttributes,
        global::CipherEngine engine)
    {
        this.version = version;
        this.snapshot = snapshot;
        this.label = label;
        this.algorithmId = algorithmId;
        this.payload = payload;
        this.flag = flag;
        this.signedAttributes = signedAttributes;
        this.unsignedAttributes = unsignedAttributes;
        this.engine = engine;
        entries.Add(
            new global::Section(
                version,
                snapshot,
                label,
                algorithmId,
                payload,
                false,
                flag,
                signedAttributes,
                unsignedAttributes,
                engine));
    }

    public ChainBuilder(
        global::System.Int32 version,
        global::Snapshot snapshot,
        global::System.String label,
        global::SymmetricAlgorithmId algorithmId,
        global::HashAlgorithm hashAlgorithm,
        global::System.Byte[] payload,
        global::System.Boolean flag,
        global::AttributeProvider signedAttributes,
        global::AttributeProvider unsignedAttributes,
        global::CipherEngine engine)
    {
        this.version = version;
        this.snapshot = snapshot;
        this.label = label;
        this.algorithmId = algorithmId;
        this.payload = payload;
        this.flag = flag;
        this.signedAttributes = signedAttributes;
        this.unsignedAttributes = unsignedAttributes;
        this.engine = engine;
        this.hashAlgorithm = hashAlgorithm;
        entries.Add(
            new global::Section(
                version,
                snapshot,
                label,
                algorithmId,
                hashAlgorithm,
                payload,
                false,
                flag,
                signedAttributes,
                unsignedAttributes,
                engine));
    }

    public void Sign(
        global::Snapshot target)
    {
        Sign(
            target,
            signedAttributes,
            unsignedAttributes);
    }

    public void Sign(
        global::Snapshot target,
        global::HashAlgorithm hash)
    {
        Sign(
            target,
            signedAttributes,
            unsignedAttributes,
            hash);
    }

    public void Sign(
        global::Snapshot target,
        global::HashAlgorithm hash,
        global::HashAlgorithm innerHash)
    {
        Sign(
            target,
            signedAttributes,
            unsignedAttributes,
            hash,
            innerHash);
    }

    public void Sign(
        global::Snapshot target,
        global::AttributeProvider signedAttrs,
        global::AttributeProvider unsignedAttrs)
    {
        Sign(
            target,
            signedAttrs,
            unsignedAttrs,
            global::HashAlgorithm.Sha1);
    }

    public void Sign(
        global::Snapshot target,
        global::AttributeProvider signedAttrs,
        global::AttributeProvider unsignedAttrs,
        global::HashAlgorithm hash)
    {
        global::Signer signer;
        global::System.Collections.IList results;
        try
        {
            signer = new global::Signer(
                snapshot.GetSession().GetId(),
                hash);
            signer.AddField(24, snapshot.GetRecord());
            signer.SetSignedAttributes(signedAttrs);
            signer.SetUnsignedAttributes(unsignedAttrs);
            results = global::ListFactory.CreateList();

            results.Add(
                signer.Generate(
                    snapshot.GetSession(),
                    target.GetSession()));
            entries.Add(
                new global::Section(
                    target.GetRecord(),
                    new global::Tracker(
                        target.GetSession(),
                        (global::Identifier)null,
                        results),
                    algorithmId,
                    payload,
                    false,
                    flag,
                    engine,
                    false));
        }
        catch (global::CompressionException)
        {
            throw;
        }
        catch (global::System.Exception ex)
        {
            throw new global::CompressionException(
                global::StringTable.GetString(
                    928656215),
                ex);
        }
    }

    public void Sign(
        global::Snapshot target,
        global::AttributeProvider signedAttrs,
        global::AttributeProvider unsignedAttrs,
        global::HashAlgorithm hash,
        global::HashAlgorithm innerHash)
    {
        global::Signer outer, inner;
        global::AttributeTableBuilder builder;
        try
        {
            outer = new global::Signer(
                snapshot.GetSession().GetId(),
                hash);
            outer.AddField(24, snapshot.GetRecord());
            inner = new global::Signer(
                target.GetSession().GetId(),
                innerHash);
            inner.AddField(25, target.GetRecord());
            builder = new global::AttributeTableBuilder(
                signedAttrs);

            builder.Add(
                false,
                inner.Generate(
                    snapshot.GetSession(),
                    target.GetSession()));
            outer.SetSignedAttributes(
                builder.ToAttributes());
            outer.SetUnsignedAttributes(unsignedAttrs);
            global::System.Collections.IList results = global::ListFactory.CreateList();

            results.Add(
                outer.Generate(
                    snapshot.GetSession(),
                    target.GetSession()));
            entries.Add(
                new global::Section(
                    target.GetRecord(),
                    new global::Tracker(
                        target.GetSession(),
                        (global::Identifier)null,
                        results),
                    algorithmId,
                    payload,
                    false,
                    flag,
                    engine,
                    false));
        }
        catch (global::CompressionException)
        {
            throw;
        }
        catch (global::System.Exception ex)
        {
            throw new global::CompressionException(
                global::StringTable.GetString(
                    928656215),
                ex);
        }
    }

    public global::Record3 Build()
    {
        return new global::Record3(
            entries);
    }

    public global::EntryList CloneEntries()
    {
        global::System.Collections.IList result = global::ListFactory.CreateList();
        global::System.Collections.IEnumerator enumerator = entries.GetEnumerator();
        enumerator.MoveNext();
        global::Section section = (global::Section)enumerator.Current;
        result.Add(
            section.GetValue());
        while (enumerator.MoveNext())
        {
            section = (global::Section)enumerator.Current;
            global::Tracker tracker = new global::Tracker(
                section.GetValue());
            tracker.Details = new global::DetailsRecord(
                tracker.GetId(),
                tracker.GetDescriptor(),
                tracker.Details.Clone());
            result.Add(
                tracker);
        }
        return new global::EntryList(
            result);
    }
}
