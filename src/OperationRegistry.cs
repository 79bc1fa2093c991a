/*
 * Maps curve names and Identifier keys to objects that build curve parameter sets, and builds one
 * such set per nested holder. The static constructor fills three dictionaries once: upper-cased
 * name to Identifier, Identifier to the name as given, and Identifier to a holder instance. No
 * curve is built there. Public lookups go from name to key to holder, and GetHandler asks that
 * holder for its CurveParameters through GetParameters. Each nested holder overrides BuildResult:
 * it decodes the order, builds a PrimeCurve or BinaryCurve that takes that order and a cofactor,
 * decodes and registers a base point on that curve, and wraps the result in CurveParameters,
 * sometimes with extra seed bytes.
 */
using System.Collections;

internal sealed class OperationRegistry
{
    /// <summary>
    /// Keys here are the upper-cased names that Register stores, so any lookup must upper-case in
    /// the same invariant way to match regardless of the caller's casing.
    /// </summary>
    private static readonly IDictionary namesToKeys;
    /// <summary>
    /// Values are holder instances, not built parameters; the parameters come from a holder only
    /// when GetHandler asks for them.
    /// </summary>
    private static readonly IDictionary keysToHolders;
    /// <summary>
    /// Keeps each name exactly as Register received it, so GetNameByKey and GetAllNames return the
    /// original spelling rather than the upper-cased lookup form.
    /// </summary>
    private static readonly IDictionary keysToNames;

    /// <summary>
    /// Runs once before the class is first used. The three dictionaries are created before any
    /// Register call because Register writes into all of them. If any Register call throws, type
    /// initialization fails and every later use of the class fails with it.
    /// </summary>
    static OperationRegistry()
    {
        namesToKeys = ListFactory.CreateDictionary();
        keysToHolders = ListFactory.CreateDictionary();
        keysToNames = ListFactory.CreateDictionary();

        // There are 23 entries: seven prime-curve holders and sixteen binary-curve holders. Each
        // entry pairs a StringTable name with an Identifier and a holder's static Instance.
        // Reading Instance only touches an already constructed holder object; BuildResult is not
        // called here.
        Register(StringTable.Get(928655276), CurveIdentifiers.Prime192v1, Prime192v1Holder.Instance);
        Register(StringTable.Get(928655291), CurveIdentifiers.Prime192v2, Prime192v2Holder.Instance);
        Register(StringTable.Get(928654922), CurveIdentifiers.Prime192v3, Prime192v3Holder.Instance);
        Register(StringTable.Get(928654937), CurveIdentifiers.Prime239v1, Prime239v1Holder.Instance);
        Register(StringTable.Get(928654952), CurveIdentifiers.Prime239v2, Prime239v2Holder.Instance);
        Register(StringTable.Get(928654967), CurveIdentifiers.Prime239v3, Prime239v3Holder.Instance);
        Register(StringTable.Get(928654854), CurveIdentifiers.Prime256v1, Prime256v1Holder.Instance);
        Register(StringTable.Get(928654869), CurveIdentifiers.C2Pnb163v1, C2Pnb163v1Holder.Instance);
        Register(StringTable.Get(928654884), CurveIdentifiers.C2Pnb163v2, C2Pnb163v2Holder.Instance);
        Register(StringTable.Get(928654899), CurveIdentifiers.C2Pnb163v3, C2Pnb163v3Holder.Instance);
        Register(StringTable.Get(928655042), CurveIdentifiers.C2Pnb176w1, C2Pnb176w1Holder.Instance);
        Register(StringTable.Get(928655057), CurveIdentifiers.C2Tnb191v1, C2Tnb191v1Holder.Instance);
        Register(StringTable.Get(928655072), CurveIdentifiers.C2Tnb191v2, C2Tnb191v2Holder.Instance);
        Register(StringTable.Get(928654991), CurveIdentifiers.C2Tnb191v3, C2Tnb191v3Holder.Instance);
        Register(StringTable.Get(928655006), CurveIdentifiers.C2Pnb208w1, C2Pnb208w1Holder.Instance);
        Register(StringTable.Get(928655021), CurveIdentifiers.C2Tnb239v1, C2Tnb239v1Holder.Instance);
        Register(StringTable.Get(928655036), CurveIdentifiers.C2Tnb239v2, C2Tnb239v2Holder.Instance);
        Register(StringTable.Get(928654667), CurveIdentifiers.C2Tnb239v3, C2Tnb239v3Holder.Instance);
        Register(StringTable.Get(928654682), CurveIdentifiers.C2Pnb272w1, C2Pnb272w1Holder.Instance);
        Register(StringTable.Get(928654697), CurveIdentifiers.C2Pnb304w1, C2Pnb304w1Holder.Instance);
        Register(StringTable.Get(928654712), CurveIdentifiers.C2Tnb359v1, C2Tnb359v1Holder.Instance);
        Register(StringTable.Get(928654599), CurveIdentifiers.C2Pnb368w1, C2Pnb368w1Holder.Instance);
        Register(StringTable.Get(928654614), CurveIdentifiers.C2Tnb431r1, C2Tnb431r1Holder.Instance);
    }

    /// <summary>
    /// Shared by every builder. It decodes the hex into bytes and wraps them in an EncodedPoint
    /// bound to the given curve, so the caller must pass the curve it just built. The decoded point
    /// is handed to PointMultiplier.ConfigureBasePoint as a side effect, and the EncodedPoint
    /// itself is returned for CurveParameters.
    /// </summary>
    private static EncodedPoint ConfigureBasePoint(Curve curve, string hex)
    {
        EncodedPoint encoded = new EncodedPoint(curve, HexEncoding.Decode(hex));
        PointMultiplier.ConfigureBasePoint(encoded.GetPoint());
        return encoded;
    }

    private static Curve ConfigureCurve(Curve curve)
    {
        return curve;
    }

    /// <summary>
    /// Used for every order and for every decoded curve coefficient. The Prime192 holders also
    /// decode their prime through here, whereas the Prime239 holders and Prime256v1Holder pass
    /// their prime string to BigNumber's string constructor instead.
    /// </summary>
    private static BigNumber FromHex(string hex)
    {
        return new BigNumber(1, HexEncoding.Decode(hex));
    }

    /// <summary>
    /// IDictionary.Add rejects a key that is already present, so two names that are equal after
    /// invariant upper-casing, or a reused Identifier, make the static constructor throw.
    /// Upper-casing with the invariant culture keeps matching independent of the current culture.
    /// </summary>
    private static void Register(string name, Identifier key, CurveParametersHolder holder)
    {
        namesToKeys.Add(ListFactory.ToUpperInvariant(name), key);
        keysToNames.Add(key, name);
        keysToHolders.Add(key, holder);
    }

    /// <summary>
    /// Two-step lookup. An unknown name yields a null key, and the method then returns null without
    /// consulting keysToHolders.
    /// </summary>
    public static CurveParameters GetHandlerByName(string name)
    {
        Identifier key = GetKeyByName(name);
        return key == null ? null : GetHandler(key);
    }

    /// <summary>
    /// The cast holds because Register only accepts CurveParametersHolder values. A key that was
    /// never registered is expected to read back as null, which this method returns as null.
    /// Otherwise the holder supplies the result; its protected BuildResult is reachable only
    /// through the holder's base class.
    /// </summary>
    public static CurveParameters GetHandler(Identifier key)
    {
        CurveParametersHolder holder = (CurveParametersHolder)keysToHolders[key];
        return holder == null ? null : holder.GetParameters();
    }

    /// <summary>
    /// Upper-cases the same way Register did, so a lower-case and an upper-case spelling of a
    /// registered name resolve to the same Identifier.
    /// </summary>
    public static Identifier GetKeyByName(string name)
    {
        return (Identifier)namesToKeys[ListFactory.ToUpperInvariant(name)];
    }

    /// <summary>
    /// Returns the spelling passed to Register, not the upper-cased form used as a lookup key.
    /// </summary>
    public static string GetNameByKey(Identifier key)
    {
        return (string)keysToNames[key];
    }

    /// <summary>
    /// Wraps keysToNames.Values so callers can enumerate the registered names without getting the
    /// dictionary itself. The order is whatever that Values collection yields.
    /// </summary>
    public static IEnumerable GetAllNames()
    {
        return new ReadOnlyEnumerable(keysToNames.Values);
    }

    /// <summary>
    /// Binary-field builder using the two-integer BinaryCurve form (239, 36) with cofactor 4 and no
    /// seed bytes. Every Tnb-named holder uses this two-integer form; every Pnb-named holder uses
    /// the four-integer form.
    /// </summary>
    internal sealed class C2Tnb239v1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Tnb239v1Holder();

        /// <summary>
        /// The order is decoded first because both the curve constructor and the final
        /// CurveParameters take it. The curve must exist before ConfigureBasePoint can interpret
        /// the point bytes against it.
        /// </summary>
        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928658821));
            BigNumber cofactor = BigNumber.ValueOf(4L);
            Curve curve = ConfigureCurve(new BinaryCurve(239, 36, FromHex(StringTable.Get(928658498)), FromHex(StringTable.Get(928658463)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928658652));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    /// <summary>
    /// Uses the four-integer form (163, 1, 2, 8), which all three C2Pnb163 holders share, with
    /// cofactor BigNumber.Two. Unlike C2Pnb163v1Holder, it passes no seed bytes.
    /// </summary>
    internal sealed class C2Pnb163v3Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Pnb163v3Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928763637));
            BigNumber cofactor = BigNumber.Two;
            Curve curve = ConfigureCurve(new BinaryCurve(163, 1, 2, 8, FromHex(StringTable.Get(928763556)), FromHex(StringTable.Get(928763219)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928763138));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    internal sealed class Prime239v1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new Prime239v1Holder();

        protected override CurveParameters BuildResult()
        {
            // Prime-field builder. It is one of three (this one, Prime239v3Holder and Prime239v2Holder)
            // that share the same prime and first coefficient strings, and only the second
            // coefficient, base point, order and seed differ.
            BigNumber order = FromHex(StringTable.Get(928660622));
            BigNumber cofactor = BigNumber.One;
            // The prime string goes to BigNumber's string constructor, not through FromHex, so
            // this code does not read that string as hex.
            Curve curve = ConfigureCurve(new PrimeCurve(new BigNumber(StringTable.Get(928660299)), FromHex(StringTable.Get(928660252)), FromHex(StringTable.Get(928660441)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928660374));
            // Every prime builder ends with this five-argument CurveParameters call, adding
            // decoded seed bytes; its cofactor is BigNumber.One.
            return new CurveParameters(curve, basePoint, order, cofactor, HexEncoding.Decode(StringTable.Get(928660049)));
        }
    }

    /// <summary>
    /// Shares the integers (191, 9) with the other two C2Tnb191 holders. Its cofactor is 4, where
    /// C2Tnb191v1Holder uses 2 and C2Tnb191v3Holder uses 6.
    /// </summary>
    internal sealed class C2Tnb191v2Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Tnb191v2Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928659009));
            BigNumber cofactor = BigNumber.ValueOf(4L);
            Curve curve = ConfigureCurve(new BinaryCurve(191, 9, FromHex(StringTable.Get(928658954)), FromHex(StringTable.Get(928658995)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928659196));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    /// <summary>
    /// Like the Prime239 holders, it reads its prime with the string constructor. None of its
    /// strings are reused by another holder in this class.
    /// </summary>
    internal sealed class Prime256v1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new Prime256v1Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928659470));
            BigNumber cofactor = BigNumber.One;
            Curve curve = ConfigureCurve(new PrimeCurve(new BigNumber(StringTable.Get(928659655)), FromHex(StringTable.Get(928659602)), FromHex(StringTable.Get(928655211)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928655140));
            return new CurveParameters(curve, basePoint, order, cofactor, HexEncoding.Decode(StringTable.Get(928655355)));
        }
    }

    /// <summary>
    /// Same integers (239, 36) as C2Tnb239v1Holder and C2Tnb239v2Holder. Only the strings and the
    /// cofactor differ: 10 here, against 4 and 6 there.
    /// </summary>
    internal sealed class C2Tnb239v3Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Tnb239v3Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928658345));
            BigNumber cofactor = BigNumber.ValueOf(10L);
            Curve curve = ConfigureCurve(new BinaryCurve(239, 36, FromHex(StringTable.Get(928658022)), FromHex(StringTable.Get(928657955)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928658144));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    internal sealed class Prime192v2Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new Prime192v2Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928660826));
            BigNumber cofactor = BigNumber.One;
            // The prime and first coefficient strings are shared with Prime192v1Holder and
            // Prime192v3Holder. Unlike Prime239v1Holder's group, the prime is hex-decoded here.
            Curve curve = ConfigureCurve(new PrimeCurve(FromHex(StringTable.Get(928754549)), FromHex(StringTable.Get(928661104)), FromHex(StringTable.Get(928660739)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928660940));
            // Passes seed bytes, as every prime builder does, and cofactor One.
            return new CurveParameters(curve, basePoint, order, cofactor, HexEncoding.Decode(StringTable.Get(928660979)));
        }
    }

    /// <summary>
    /// The (191, 9) group member with cofactor 6. It passes no seed bytes, unlike C2Tnb191v1Holder.
    /// </summary>
    internal sealed class C2Tnb191v3Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Tnb191v3Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928659107));
            BigNumber cofactor = BigNumber.ValueOf(6L);
            Curve curve = ConfigureCurve(new BinaryCurve(191, 9, FromHex(StringTable.Get(928658796)), FromHex(StringTable.Get(928658709)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928658910));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    /// <summary>
    /// Same four integers (163, 1, 2, 8) as C2Pnb163v3Holder. It has different order, coefficient
    /// and point strings, and also omits seed bytes.
    /// </summary>
    internal sealed class C2Pnb163v2Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Pnb163v2Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928763835));
            BigNumber cofactor = BigNumber.Two;
            Curve curve = ConfigureCurve(new BinaryCurve(163, 1, 2, 8, FromHex(StringTable.Get(928763498)), FromHex(StringTable.Get(928763417)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928763592));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    /// <summary>
    /// Uses the four-integer form (208, 1, 2, 83) with cofactor 65096, built through
    /// BigNumber.ValueOf.
    /// </summary>
    internal sealed class C2Pnb208w1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Pnb208w1Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928762883));
            BigNumber cofactor = BigNumber.ValueOf(65096L);
            // The first coefficient is BigNumber.Zero passed directly. This is the only builder
            // that does not decode that coefficient from a string.
            Curve curve = ConfigureCurve(new BinaryCurve(208, 1, 2, 83, BigNumber.Zero, FromHex(StringTable.Get(928763082)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928763023));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    /// <summary>
    /// Four-integer form (272, 1, 3, 56). It is the only Pnb builder whose third integer is 3
    /// rather than 2. Its cofactor is 65286.
    /// </summary>
    internal sealed class C2Pnb272w1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Pnb272w1Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928763058));
            BigNumber cofactor = BigNumber.ValueOf(65286L);
            Curve curve = ConfigureCurve(new BinaryCurve(272, 1, 3, 56, FromHex(StringTable.Get(928762633)), FromHex(StringTable.Get(928762846)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928762771));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    /// <summary>
    /// The Prime192 group decodes its prime with FromHex, unlike the Prime239 group. This holder
    /// differs from the other two only in its second coefficient, order, point and seed strings.
    /// </summary>
    internal sealed class Prime192v1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new Prime192v1Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928661063));
            BigNumber cofactor = BigNumber.One;
            Curve curve = ConfigureCurve(new PrimeCurve(FromHex(StringTable.Get(928754549)), FromHex(StringTable.Get(928661104)), FromHex(StringTable.Get(928661049)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928661218));
            return new CurveParameters(curve, basePoint, order, cofactor, HexEncoding.Decode(StringTable.Get(928661161)));
        }
    }

    /// <summary>
    /// The (239, 36) builder with cofactor 6 and no seed bytes.
    /// </summary>
    internal sealed class C2Tnb239v2Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Tnb239v2Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928658583));
            BigNumber cofactor = BigNumber.ValueOf(6L);
            Curve curve = ConfigureCurve(new BinaryCurve(239, 36, FromHex(StringTable.Get(928658260)), FromHex(StringTable.Get(928658193)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928658414));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    /// <summary>
    /// Four-integer form (368, 1, 2, 85) with cofactor 65392 and no seed bytes.
    /// </summary>
    internal sealed class C2Pnb368w1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Pnb368w1Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928762170));
            BigNumber cofactor = BigNumber.ValueOf(65392L);
            Curve curve = ConfigureCurve(new BinaryCurve(368, 1, 2, 85, FromHex(StringTable.Get(928762265)), FromHex(StringTable.Get(928761974)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928762067));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    /// <summary>
    /// Follows the same five-step pattern as Prime239v1Holder: order, cofactor One, curve, base
    /// point, then CurveParameters with seed bytes.
    /// </summary>
    internal sealed class Prime239v3Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new Prime239v3Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928659720));
            BigNumber cofactor = BigNumber.One;
            Curve curve = ConfigureCurve(new PrimeCurve(new BigNumber(StringTable.Get(928660299)), FromHex(StringTable.Get(928660252)), FromHex(StringTable.Get(928659909)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928659842));
            return new CurveParameters(curve, basePoint, order, cofactor, HexEncoding.Decode(StringTable.Get(928659549)));
        }
    }

    /// <summary>
    /// Two-integer form (359, 68) with cofactor 76. It is the only Tnb builder whose integers are
    /// not shared with another holder here.
    /// </summary>
    internal sealed class C2Tnb359v1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Tnb359v1Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928658107));
            BigNumber cofactor = BigNumber.ValueOf(76L);
            Curve curve = ConfigureCurve(new BinaryCurve(359, 68, FromHex(StringTable.Get(928657776)), FromHex(StringTable.Get(928657903)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928657486));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    /// <summary>
    /// Reuses the Prime192 prime and first-coefficient strings. Its second coefficient, order,
    /// point and seed strings are its own.
    /// </summary>
    internal sealed class Prime192v3Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new Prime192v3Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928660900));
            BigNumber cofactor = BigNumber.One;
            Curve curve = ConfigureCurve(new PrimeCurve(FromHex(StringTable.Get(928754549)), FromHex(StringTable.Get(928661104)), FromHex(StringTable.Get(928660589)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928660502));
            return new CurveParameters(curve, basePoint, order, cofactor, HexEncoding.Decode(StringTable.Get(928660701)));
        }
    }

    /// <summary>
    /// Same shape as the other Prime239 builders. It has cofactor One, and the order string is
    /// decoded before the curve that needs it is built.
    /// </summary>
    internal sealed class Prime239v2Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new Prime239v2Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928659970));
            BigNumber cofactor = BigNumber.One;
            Curve curve = ConfigureCurve(new PrimeCurve(new BigNumber(StringTable.Get(928660299)), FromHex(StringTable.Get(928660252)), FromHex(StringTable.Get(928660191)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928660124));
            return new CurveParameters(curve, basePoint, order, cofactor, HexEncoding.Decode(StringTable.Get(928659799)));
        }
    }

    /// <summary>
    /// Four-integer form (163, 1, 2, 8) with cofactor Two. It is the Pnb163 variant that also
    /// supplies seed bytes.
    /// </summary>
    internal sealed class C2Pnb163v1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Pnb163v1Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928759984));
            BigNumber cofactor = BigNumber.Two;
            Curve curve = ConfigureCurve(new BinaryCurve(163, 1, 2, 8, FromHex(StringTable.Get(928763775)), FromHex(StringTable.Get(928763694)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928763869));
            // Among the binary curves, only this builder and C2Tnb191v1Holder also pass a seed.
            return new CurveParameters(curve, basePoint, order, cofactor, HexEncoding.Decode(StringTable.Get(928763786)));
        }
    }

    /// <summary>
    /// Four-integer form (176, 1, 2, 43) with cofactor 65390 and no seed bytes.
    /// </summary>
    internal sealed class C2Pnb176w1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Pnb176w1Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928763343));
            BigNumber cofactor = BigNumber.ValueOf(65390L);
            Curve curve = ConfigureCurve(new BinaryCurve(176, 1, 2, 43, FromHex(StringTable.Get(928763390)), FromHex(StringTable.Get(928763307)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928762968));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    /// <summary>
    /// Two-integer form (431, 120) with cofactor 10080 built through ValueOf. It takes the
    /// four-argument CurveParameters constructor, so it has no seed bytes.
    /// </summary>
    internal sealed class C2Tnb431r1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Tnb431r1Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928657451));
            BigNumber cofactor = BigNumber.ValueOf(10080L);
            Curve curve = ConfigureCurve(new BinaryCurve(431, 120, FromHex(StringTable.Get(928657634)), FromHex(StringTable.Get(928661359)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928661468));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }

    /// <summary>
    /// The (191, 9) variant with cofactor Two. Its final call adds decoded seed bytes, which
    /// C2Tnb191v2Holder and C2Tnb191v3Holder do not.
    /// </summary>
    internal sealed class C2Tnb191v1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Tnb191v1Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928659278));
            BigNumber cofactor = BigNumber.Two;
            Curve curve = ConfigureCurve(new BinaryCurve(191, 9, FromHex(StringTable.Get(928659319)), FromHex(StringTable.Get(928659232)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928659433));
            return new CurveParameters(curve, basePoint, order, cofactor, HexEncoding.Decode(StringTable.Get(928659344)));
        }
    }

    /// <summary>
    /// Four-integer form (304, 1, 2, 11) with cofactor 65070. Like most binary builders, it returns
    /// CurveParameters without seed bytes.
    /// </summary>
    internal sealed class C2Pnb304w1Holder : CurveParametersHolder
    {
        internal static readonly CurveParametersHolder Instance = new C2Pnb304w1Holder();

        protected override CurveParameters BuildResult()
        {
            BigNumber order = FromHex(StringTable.Get(928762470));
            BigNumber cofactor = BigNumber.ValueOf(65070L);
            Curve curve = ConfigureCurve(new BinaryCurve(304, 1, 2, 11, FromHex(StringTable.Get(928762421)), FromHex(StringTable.Get(928762498)), order, cofactor));
            EncodedPoint basePoint = ConfigureBasePoint(curve, StringTable.Get(928762223));
            return new CurveParameters(curve, basePoint, order, cofactor);
        }
    }
}
