
/// <summary>
/// Wraps several encoded structures as nodes that each turn back into an Asn1Object.
/// AlternativeValue decodes a choice from a tagged reader, and ProtocolHeader decodes a sequence
/// whose optional parts are recognised by their runtime type. Both are built through GetInstance,
/// which returns an existing instance unchanged and parses anything else, while ToAsn1Object
/// re-encodes the fields. ResultProvider must have Load called before CreateReader, because the
/// engine is only set there. FieldDescriptorList keeps a shared adapter list in step with the
/// current field sources, and WellKnownIds derives each identifier from a parent.
/// </summary>
internal sealed class AlternativeValue : BaseNode, IChoiceValue
{
    private readonly AttributeInfo first;

    private readonly AttributeInfo second;

    /// <summary>
    /// The reader's tag picks the field: tag 0 fills first and tag 1 fills second. Any other tag
    /// throws, and the message includes that tag. Since this is the only constructor, exactly one
    /// of the two fields is non-null afterwards.
    /// </summary>
    private AlternativeValue(WireReader reader)
    {
        switch (reader.__nc3987b0ba7e28908c744df86())
        {
            case 0:
                first = AttributeInfo.vtv(reader, true);
                break;
            case 1:
                second = AttributeInfo.vtv(reader, true);
                break;
            default:
                throw new ArgumentException(StringTable.las(928711944) + reader.__nc3987b0ba7e28908c744df86().ToString());
        }
    }

    /// <summary>
    /// A null value matches neither type check, so it ends in the ArgumentException rather than a
    /// null result.
    /// </summary>
    public static AlternativeValue GetInstance(object value)
    {
        AlternativeValue result;
        if (value is AlternativeValue)
        {
            result = (AlternativeValue)value;
        }
        else
        {
            if (value is WireReader)
            {
                result = new AlternativeValue((WireReader)value);
            }
            else
            {
                throw new ArgumentException(StringTable.las(928710795) + ListFactory.whv(value), StringTable.las(928767241));
            }
        }

        return result;
    }

    public AttributeInfo GetSecondValue()
    {
        return second;
    }

    public AttributeInfo GetFirstValue()
    {
        return first;
    }

    /// <summary>
    /// This mirrors the constructor: a non-null first is written with tag 0, and otherwise second
    /// is written with tag 1. It relies on exactly one of the two fields being set.
    /// </summary>
    public override Asn1Object ToAsn1Object()
    {
        Asn1Object result;
        if (first != null)
        {
            result = new WireValue(true, 0, first);
        }
        else
        {
            result = new WireValue(true, 1, second);
        }

        return result;
    }
}

internal sealed class ProtocolHeader : BaseNode
{
    private readonly IntegerValue version;

    private readonly SignerInfo owner;

    private readonly Identifier policy;

    private readonly IntegerValue subject;

    private readonly LabelInfo label;

    private readonly CacheOptions extra;

    /// <summary>
    /// The first two elements are always read, in order, as version and owner. Every later element
    /// is sorted by its runtime type, so a second element of the same type overwrites the earlier
    /// one. A WireReader whose tag is not 0 is skipped silently.
    /// </summary>
    private ProtocolHeader(ArrayValue values)
    {
        int count = values.__nd65f186a27e95efe31bf52f7();
        int index = 0;
        version = IntegerValue.plk(values[index++]);
        owner = SignerInfo.mlz(values[index++]);
        int i;
        for (i = index; i < count; i++)
        {
            if (values[i] is Identifier)
            {
                policy = Identifier.aedq(values[i]);
            }
            else if (values[i] is IntegerValue)
            {
                subject = IntegerValue.plk(values[i]);
            }
            else if (values[i] is LabelInfo)
            {
                label = LabelInfo.fko(values[i]);
            }
            else if (values[i] is WireReader)
            {
                WireReader reader = (WireReader)values[i];
                if (reader.__nc3987b0ba7e28908c744df86() == 0)
                {
                    extra = CacheOptions.abyq(reader, false);
                }
            }
        }
    }

    public ProtocolHeader(SignerInfo owner, Identifier policy, IntegerValue subject, LabelInfo label, CacheOptions extra)
    {
        // Headers built by this constructor always carry version 1, whatever the caller passes.
        version = new IntegerValue(1);
        this.owner = owner;
        this.policy = policy;
        this.subject = subject;
        this.label = label;
        this.extra = extra;
    }

    public static ProtocolHeader GetInstance(object value)
    {
        if (value is ProtocolHeader result)
        {
            return result;
        }

        // Unlike AlternativeValue.GetInstance, null is passed through here as a null result
        // instead of throwing.
        if (value == null)
        {
            return null;
        }

        return new ProtocolHeader(ArrayValue.ueo(value));
    }

    public IntegerValue Version => version;

    public SignerInfo GetOwner()
    {
        return owner;
    }

    public Identifier GetPolicy()
    {
        return policy;
    }

    public IntegerValue GetSubject()
    {
        return subject;
    }

    public LabelInfo GetLabel()
    {
        return label;
    }

    public CacheOptions GetExtra()
    {
        return extra;
    }

    public override Asn1Object ToAsn1Object()
    {
        // Version and owner always head the output in that order, which matches the fixed
        // positions the parsing constructor expects.
        ChunkBuilder builder = new ChunkBuilder(new BaseNode[] { version, owner });
        builder.xix(new BaseNode[] { policy, subject });
        // The label is written only when it is present and its fkp check returns true.
        if (label != null)
        {
            if (label.fkp())
            {
                builder.xiw(label);
            }
        }

        // Extra goes out under tag 0, the same tag the parsing constructor accepts for
        // CacheOptions.
        builder.xiy(false, 0, extra);
        return new BufferAdapter(builder);
    }
}

internal sealed class ResultProvider : Operation
{
    /// <summary>
    /// This stays null until Load runs.
    /// </summary>
    private CipherEngine engine;

    public void Load(LoadContext context)
    {
        engine = context.mxu();
    }

    /// <summary>
    /// Each call creates a fresh ReaderState from whatever engine the last Load supplied.
    /// </summary>
    public Reader CreateReader()
    {
        ReaderState state = new ReaderState(engine);
        return new Reader(state.zss(), state);
    }
}

internal sealed class FieldDescriptorList : ReadOnlyCollection<PlatformAdapter>
{
    private static FieldDescriptorList instance;

    /// <summary>
    /// The base starts with an empty List, and Merge fills it. The indexer's cast to List depends
    /// on this exact type.
    /// </summary>
    private FieldDescriptorList()
        : base(new List<PlatformAdapter>())
    {
        Merge();
    }

    public static FieldDescriptorList GetInstance()
    {
        // The shared instance is created on the first call and reused afterwards. CreateNew
        // instead returns an independent list that is not cached.
        instance ??= new FieldDescriptorList();

        return instance;
    }

    public static FieldDescriptorList CreateNew()
    {
        return new FieldDescriptorList();
    }

    /// <summary>
    /// Every call wraps each current FieldSource in a new adapter, so the result never shares
    /// objects with Items.
    /// </summary>
    private static List<PlatformAdapter> LoadCurrent()
    {
        List<PlatformAdapter> list = new List<PlatformAdapter>();
        foreach (FieldSource item in FieldSource.abks())
        {
            list.Add(new PlatformAdapter(item));
        }

        return list;
    }

    /// <summary>
    /// Merge runs three passes under a lock on this list. Pass one copies two values into each
    /// existing adapter whose name matches, keeping the existing object. Pass two appends adapters
    /// with unseen names, and pass three removes names that are no longer current. For example,
    /// with existing {A, B} and current {B, C}, B is updated, C is added and A is dropped, leaving
    /// {B, C}.
    /// </summary>
    public void Merge()
    {
        lock (this)
        {
            List<PlatformAdapter> list = LoadCurrent();
            foreach (PlatformAdapter item in list)
            {
                foreach (PlatformAdapter existing in Items)
                {
                    if (item.Name == existing.Name)
                    {
                        existing.old().abkq(item.old().abkp());
                        existing.old().abkn(item.old().abkm());
                        break;
                    }
                }
            }

            foreach (PlatformAdapter item in list)
            {
                bool found = false;
                foreach (PlatformAdapter existing in Items)
                {
                    if (existing.Name == item.Name)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    Items.Add(item);
                }
            }

            // Stale entries are gathered first because removing from Items while enumerating it
            // would throw.
            List<PlatformAdapter> stale = new List<PlatformAdapter>();
            foreach (PlatformAdapter existing in Items)
            {
                bool found = false;
                foreach (PlatformAdapter item in list)
                {
                    if (existing.Name == item.Name)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    stale.Add(existing);
                }
            }

            foreach (PlatformAdapter existing in stale)
            {
                Items.Remove(existing);
            }
        }
    }

    public PlatformAdapter this[string name]
    {
        get
        {
            lock (this)
            {
                List<PlatformAdapter> list = (List<PlatformAdapter>)Items;
                // Name is tried before Description, so an entry whose Name matches wins over an
                // earlier entry whose Description matches.
                PlatformAdapter item = list.Find((PlatformAdapter entry) => entry.Name == name) ?? list.Find((PlatformAdapter entry) => entry.Description == name);
                if (item == null)
                {
                    throw new IndexOutOfRangeException();
                }

                return item;
            }
        }
    }
}

internal abstract class WellKnownIds
{
    /// <summary>
    /// Static fields initialise in the order they are written, so each parent must stay above the
    /// identifiers built from it. Level1 to Level3 form a chain built with the same argument,
    /// Branch1 to Branch5 all derive from Level2Id, and Leaf1Id derives from Branch5Id.
    /// </summary>
    public static readonly Identifier RootId = new Identifier(StringTable.las(928730914));

    public static readonly Identifier Level1Id = RootId.__n609083ddf292ebf49e316940(StringTable.las(928716980));

    public static readonly Identifier Level2Id = Level1Id.__n609083ddf292ebf49e316940(StringTable.las(928716980));

    public static readonly Identifier Level3Id = Level2Id.__n609083ddf292ebf49e316940(StringTable.las(928716980));

    public static readonly Identifier Branch1Id = Level2Id.__n609083ddf292ebf49e316940(StringTable.las(928712548));

    public static readonly Identifier Branch2Id = Level2Id.__n609083ddf292ebf49e316940(StringTable.las(928712476));

    public static readonly Identifier Branch3Id = Level2Id.__n609083ddf292ebf49e316940(StringTable.las(928712468));

    public static readonly Identifier Branch4Id = Level2Id.__n609083ddf292ebf49e316940(StringTable.las(928712015));

    public static readonly Identifier Branch5Id = Level2Id.__n609083ddf292ebf49e316940(StringTable.las(928712007));

    public static readonly Identifier Leaf1Id = Branch5Id.__n609083ddf292ebf49e316940(StringTable.las(928716980));
}
