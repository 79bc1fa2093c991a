/*
 * Gathers static helpers that a handshake uses to check message types, to pick key exchange and
 * signature algorithm lists, and to move parsed values into the SessionState held by a
 * HandshakeContext. Most checks signal failure by throwing CryptoFailure with a numeric code
 * instead of returning an error value. The state methods share one order: fetch the SessionState,
 * require that no cipher state is set yet, parse or derive a value, store it, and only then ask
 * the session for its body. Per-code entries and catalog entries are built here and written back
 * into the caller's extension dictionaries, so those dictionaries are changed as a side effect.
 * Small array helpers (intersect, trim, contains) support the list filtering.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;

internal abstract partial class HandshakeHelper
{
	internal static void ApplyStateTransition(HandshakeContext context, ProtocolVersionInfo versionInfo, RecordLayer recordLayer, HandshakeResult result, IDictionary clientExtensions, IDictionary serverExtensions)
	{
		SessionState state = context.__nb05755e77ccc43966ebaf7ec();
		bool isModern = aeso(state.afud());
		// With no result, the modern path cannot continue and throws code 80. Otherwise the record
		// layer is called and afsf is reset to aero, and the method returns before any cipher
		// work.
		if (result == null)
		{
			if (isModern)
			{
				throw new CryptoFailure(80);
			}
			recordLayer.__nae3841529db6a09621258c19();
			state.afsf = aero;
			return;
		}
		CipherState cipher = state.afue();
		// Both extension dictionaries go to aeyj before the cipher is handed on, so the record
		// layer and the result receive the cipher after that call.
		aeyj(cipher, clientExtensions, serverExtensions);
		// Only the non-modern path passes the cipher to the record layer. The result gets it on
		// both paths.
		if (!isModern)
		{
			recordLayer.__n44a9233165a793849eaf3a25(cipher);
		}
		result.__n27d5c0b8e44399c62d9044b0(new abt(cipher, versionInfo));
	}

	internal static mt ResolveKeyExchange(bys certificate, bys algorithms)
	{
		string algorithmId = certificate.__n2f2ea4a3be8539d381a651b0();
		if (algorithmId != null)
		{
			if (!KnownIds.zin.Id.Equals(algorithmId))
			{
				if (!aerm.Contains(algorithmId))
				{
					return null;
				}
				return (mt)aerm[algorithmId];
			}
			alb parameters = alb.nxh(certificate.__n311b1bf33b10233be371f712());
			if (parameters != null)
			{
				Identifier curve = parameters.nxi().__ne84a3ec1405b12a8c27c619d();
				if (cgl.ymi.Equals(curve))
				{
					if (algorithms.__n556c74f76a7f15f0537efc55(9))
					{
						return mt.htd;
					}
					if (algorithms.__n556c74f76a7f15f0537efc55(4))
					{
						return mt.hta;
					}
				}
				else if (cgl.ymj.Equals(curve))
				{
					if (algorithms.__n556c74f76a7f15f0537efc55(10))
					{
						return mt.hte;
					}
					if (algorithms.__n556c74f76a7f15f0537efc55(5))
					{
						return mt.htb;
					}
				}
				else if (cgl.ymk.Equals(curve))
				{
					if (algorithms.__n556c74f76a7f15f0537efc55(11))
					{
						return mt.htf;
					}
					if (algorithms.__n556c74f76a7f15f0537efc55(6))
					{
						return mt.htc;
					}
				}
			}
		}
		return null;
	}

	internal static CertificateChain SelectSigningKey(CertificateChain chain, RecordLayer recordLayer)
	{
		short[] supported = recordLayer.__n4c7d5992d23b242b6916d192();
		// Code 10 is thrown when aeva rejects the record layer's list, and code 47 is thrown when
		// the chain shares no value with that list.
		if (aeva(supported))
		{
			throw new CryptoFailure(10);
		}
		chain = FilterCertificateChain(chain, supported);
		if (chain == null)
		{
			throw new CryptoFailure(47);
		}
		return chain;
	}

	internal static CertificateChain FilterCertificateChain(CertificateChain chain, short[] supported)
	{
		// When every chain value is supported, the same chain instance comes back unchanged.
		// Otherwise a new chain keeps only the common values and carries over yak and yam.
		// Example: chain {1,2,3} with supported {3,1} fails the check because 2 is missing, and
		// the new chain holds {3,1}, ordered as in supported.
		if (AllSupported(supported, chain.yaj()))
		{
			return chain;
		}
		short[] common = IntersectShorts(chain.yaj(), supported);
		if (common.Length < 1)
		{
			return null;
		}
		return new CertificateChain(common, chain.yak(), chain.yam());
	}

	internal static bool ContainsValueInRange(int[] values, int offset, int count, int value)
	{
		// Reads values[offset] through values[offset+count-1], so the caller must keep that span
		// inside the array or indexing throws. A count of 0 gives false.
		for (int i = 0; i < count; i++)
		{
			if (value == values[offset + i])
			{
				return true;
			}
		}
		return false;
	}

	internal static bool AllSupported(short[] supported, short[] required)
	{
		// An empty required array gives true.
		for (int i = 0; i < required.Length; i++)
		{
			if (!ArrayUtil.zgf(supported, required[i]))
			{
				return false;
			}
		}
		return true;
	}

	internal static short[] IntersectShorts(short[] first, short[] second)
	{
		// The result is sized to the shorter input, so it can never overflow: each kept value is
		// taken from the second array, checked against the first and kept once, so no more than the
		// shorter length can match. Order follows the second array.
		short[] result = new short[Math.Min(first.Length, second.Length)];
		int count = 0;
		for (int i = 0; i < second.Length; i++)
		{
			// The duplicate search covers only the first count slots, so the unused zero-filled
			// tail is never mistaken for a value that is already kept.
			if (ArrayUtil.zgf(first, second[i]) && Array.IndexOf(result, second[i], 0, count) < 0)
			{
				result[count++] = second[i];
			}
		}
		return TrimShorts(result, count);
	}

	internal static short[] TrimShorts(short[] values, int length)
	{
		// A length at or beyond the array size returns the same array, not a copy, so the caller
		// may share it with the input. A negative length makes the allocation throw.
		if (length >= values.Length)
		{
			return values;
		}
		short[] result = new short[length];
		Array.Copy(values, 0, result, 0, length);
		return result;
	}

	internal static int[] TrimInts(int[] values, int length)
	{
		// Behaves as TrimShorts does: no copy when nothing needs cutting.
		if (length >= values.Length)
		{
			return values;
		}
		int[] result = new int[length];
		Array.Copy(values, 0, result, 0, length);
		return result;
	}

	internal static CertificateMessage RequireCertificateMessage(HandshakeMessage message)
	{
		// A null message also fails the is test, so null throws code 80 here as a wrong type does.
		// The next two helpers behave the same way.
		if (!(message is CertificateMessage))
		{
			throw new CryptoFailure(80);
		}
		return (CertificateMessage)message;
	}

	internal static ServerHelloMessage RequireServerHelloMessage(HandshakeMessage message)
	{
		if (!(message is ServerHelloMessage))
		{
			throw new CryptoFailure(80);
		}
		return (ServerHelloMessage)message;
	}

	internal static IKeyedCodec RequireKeyedCodec(HandshakeMessage message)
	{
		if (!(message is IKeyedCodec))
		{
			throw new CryptoFailure(80);
		}
		return (IKeyedCodec)message;
	}

	private static void CheckLabelSuffix(byte[] random, byte[] label)
	{
		int length = label.Length;
		// Matches the label against the last label.Length bytes of random. The failure is thrown
		// with code 47 when aevp reports true.
		if (aevp(length, label, 0, random, random.Length - length))
		{
			throw new CryptoFailure(47);
		}
	}

	internal static void CheckLabelSuffixes(ProtocolVariant variant, byte[] random)
	{
		// The variant is first mapped through zqg. The two label checks run independently, so a
		// variant that satisfies both zqk tests is checked against both labels.
		variant = variant.zqg();
		if (variant.zqk(ProtocolVariant.zpb))
		{
			CheckLabelSuffix(random, aerk);
		}
		if (variant.zqk(ProtocolVariant.zpc))
		{
			CheckLabelSuffix(random, aerl);
		}
	}

	internal static void AppendLabel(ProtocolVariant variant, byte[] random)
	{
		variant = variant.zqg();
		byte[] label = null;
		// zpc is matched by reference after zqg. Any other variant must pass the zpb test or code
		// 80 is thrown.
		if (object.ReferenceEquals(ProtocolVariant.zpc, variant))
		{
			label = aerl;
		}
		else
		{
			if (!variant.zqk(ProtocolVariant.zpb))
			{
				throw new CryptoFailure(80);
			}
			label = aerk;
		}
		// Overwrites the tail of random in place. Example: with a 32-byte random and an 8-byte
		// label, bytes 24 to 31 are replaced.
		Array.Copy(label, 0, random, random.Length - label.Length, label.Length);
	}

	internal static HandshakeResult DecryptAndRead(HandshakeContext context, ISessionState session, MemoryStream input)
	{
		SessionState state = context.__nb05755e77ccc43966ebaf7ec();
		// A cipher state that is already set means this step ran before, so the call is refused
		// with code 10.
		if (state.afue() != null)
		{
			throw new CryptoFailure(10);
		}
		MemoryStream output = new MemoryStream();
		// Parsed bytes are written into output, and afw.msf then receives input. A parse for which
		// kvp reports true is rejected with code 50 before any state is stored.
		CipherState parsed = CipherState.kvr(new CipherState.yg().kvx(session.__n4a868bc276ed0e53da963a85()), context, input, output);
		afw.msf(input);
		if (parsed.kvp())
		{
			throw new CryptoFailure(50);
		}
		// Both the parsed cipher state and the output bytes are stored before session.GetBody
		// runs. A null body throws code 80.
		state.afsx = parsed;
		state.afsf = output.ToArray();
		HandshakeResult result = session.GetBody();
		if (result == null)
		{
			throw new CryptoFailure(80);
		}
		return result;
	}

	internal static HandshakeResult ReadUnprotectedRecord(HandshakeContext context, ISessionState session, MemoryStream input)
	{
		SessionState state = context.__nb05755e77ccc43966ebaf7ec();
		if (state.afue() != null)
		{
			throw new CryptoFailure(10);
		}
		// No output stream is given here. Any non-empty kvi is refused with code 47, which the
		// previous method does not check, and afsf is set to null rather than to parsed bytes.
		CipherState parsed = CipherState.kvr(new CipherState.yg().kvx(session.__n4a868bc276ed0e53da963a85()), context, input, null);
		afw.msf(input);
		if (parsed.kvi().Length != 0)
		{
			throw new CryptoFailure(47);
		}
		if (parsed.kvp())
		{
			throw new CryptoFailure(50);
		}
		state.afsx = parsed;
		state.afsf = null;
		HandshakeResult result = session.GetBody();
		if (result == null)
		{
			throw new CryptoFailure(80);
		}
		return result;
	}

	internal static HandshakeResult ClearSessionState(HandshakeContext context)
	{
		SessionState state = context.__nb05755e77ccc43966ebaf7ec();
		// Clearing is only allowed while no cipher state exists, otherwise code 80 is thrown. The
		// method always returns null.
		if (state.afue() != null)
		{
			throw new CryptoFailure(80);
		}
		state.afsx = null;
		state.afsf = null;
		return null;
	}

	public static bool ContainsHighByte(byte[] data)
	{
		// True for any byte of 128 or more, that is, outside the 7-bit range. An empty array gives
		// false.
		for (int i = 0; i < data.Length; i++)
		{
			if (data[i] >= 128)
			{
				return true;
			}
		}
		return false;
	}

	public static bool ContainsHighByte(string text)
	{
		// Tests UTF-16 chars the same way, so any character of 128 or above, Latin or not, counts.
		for (int i = 0; i < text.Length; i++)
		{
			if (text[i] >= 128)
			{
				return true;
			}
		}
		return false;
	}

	internal static IDictionary GetStatusMessages(HandshakeContext context, ISessionState session, IDictionary extensions)
	{
		// Gives null unless aeso holds for the context value and the extensions contain key 10.
		// The capacities 3 and 2 are only size hints.
		if (!aeso(context.__nccc160c50f6f3e2962e65c08()) || !extensions.Contains(10))
		{
			return null;
		}
		int[] offered = atr.qbr(extensions);
		IList requested = session.GetHeaders();
		IDictionary results = ListFactory.whn(3);
		IList entries = ListFactory.whm(2);
		CollectEntries(context.__n6579228ab520292c76d7b8bf(), offered, requested, results, entries);
		// The collected entries are written back into extensions even when the list is empty.
		atr.pzs(extensions, entries);
		return results;
	}

	internal static IDictionary BuildSingleStatus(HandshakeContext context, IDictionary extensions, int code)
	{
		int[] offered = new int[1] { code };
		IList requested = aewx(code);
		IDictionary results = ListFactory.whn(1);
		IList entries = ListFactory.whm(1);
		CollectEntries(context.__n6579228ab520292c76d7b8bf(), offered, requested, results, entries);
		atr.pzs(extensions, entries);
		// A single requested code that produces no entry is treated as a failure and throws code
		// 80.
		if (results.Count < 1 || entries.Count < 1)
		{
			throw new CryptoFailure(80);
		}
		return results;
	}

	private static void CollectEntries(IPeerOptions options, int[] codes, IList requested, IDictionary results, IList entries)
	{
		// An empty code list, or a null or empty requested list, leaves results and entries
		// untouched.
		if (aeva(codes) || requested == null || requested.Count < 1)
		{
			return;
		}
		for (int i = 0; i < codes.Length; i++)
		{
			int code = codes[i];
			// Codes are skipped when not requested, already present in results (so duplicates in
			// codes are ignored), or not required by the options.
			if (!requested.Contains(code) || results.Contains(code) || !options.IsRequired(code))
			{
				continue;
			}
			bfz agreement = null;
			// jad codes need AllowRenegotiate and jae codes need AllowResume. A code that matches
			// neither, or lacks its permission, yields no entry.
			if (qn.jad(code))
			{
				if (options.AllowRenegotiate())
				{
					agreement = options.CreateMac(new bla(code)).__n816a8162dcfc4ad5cdbcecdf();
				}
			}
			else if (qn.jae(code) && options.AllowResume())
			{
				agreement = options.__n973f36561c40f7abcde3dd78(new cxg(code, true)).__n4c226e61b5ae533b271777b6();
			}
			// results is keyed by code, and entries grows in the order of codes, so the two stay
			// consistent.
			if (agreement != null)
			{
				byte[] encoded = agreement.__n213ad6b8afa22fc9c2e93ba7();
				ciq entry = new ciq(code, encoded);
				entries.Add(entry);
				results[code] = agreement;
			}
		}
	}

	internal static ciq FindSingleMatch(IList entries, int code)
	{
		// Needs exactly one entry. Example: a two-entry list gives null even when its first entry
		// has the code.
		if (entries != null && 1 == entries.Count)
		{
			ciq entry = (ciq)entries[0];
			if (entry != null && entry.yzv() == code)
			{
				return entry;
			}
		}
		return null;
	}

	internal static ciq FindMatchingEntry(IPeerOptions options, ProtocolVariant variant, IList entries, int[] supported, int[] offered)
	{
		if (entries != null && !aeva(supported) && !aeva(offered))
		{
			// Returns the first entry, in list order, that passes every test, so the order of
			// entries decides preference, not the order of supported or offered.
			foreach (ciq entry in entries)
			{
				int code = entry.yzv();
				if (qn.izk(code, variant) && ArrayUtil.zgf(offered, code) && ArrayUtil.zgf(supported, code) && options.IsRequired(code) && (!qn.jad(code) || options.AllowRenegotiate()) && (!qn.jae(code) || options.AllowResume()))
				{
					return entry;
				}
			}
		}
		return null;
	}

	internal static int FindMatchingIndex(IPeerOptions options, ProtocolVariant variant, int[] candidates, int[] offered)
	{
		if (!aeva(candidates) && !aeva(offered))
		{
			foreach (int code in candidates)
			{
				// Same tests as FindMatchingEntry without the supported list. The first passing
				// candidate wins, and -1 means none passed.
				if (qn.izk(code, variant) && ArrayUtil.zgf(offered, code) && options.IsRequired(code) && (!qn.jad(code) || options.AllowRenegotiate()) && (!qn.jae(code) || options.AllowResume()))
				{
					return code;
				}
			}
		}
		return -1;
	}

	internal static byte[] ReadPayload(IKeyStore store, Stream input)
	{
		// aesk chooses the wire format. Reads and writes must use the same store, or the formats
		// will not match.
		if (aesk(store))
		{
			return dlk.agts(input);
		}
		return aeub(input);
	}

	internal static void WritePayload(IKeyStore store, byte[] payload, Stream output)
	{
		if (aesk(store))
		{
			dlk.agtt(payload, output);
		}
		else
		{
			aesw(payload, output);
		}
	}

	internal static byte[] GetValidSessionId(cnn session)
	{
		if (session != null)
		{
			byte[] sessionId = session.__na5efb820b356547d32956287();
			if (sessionId != null)
			{
				int length = sessionId.Length;
				// Only ids of 1 to 32 bytes are returned. A null session, a null id, an empty id
				// or one of 33 bytes falls back to aero.
				if (length > 0 && length <= 32)
				{
					return sessionId;
				}
			}
		}
		return aero;
	}

	internal static void WriteLengthPrefixedBody(dgq output)
	{
		byte[] body = aexy(output);
		// The body is taken through aexy before this call on output, and the framed copy is
		// written only afterwards.
		output.__na591c8198e581b48ce393730();
		int length = body.Length;
		aery(length);
		// The frame is one type byte of 254, a length at offset 1 taking three bytes, and the body
		// from offset 4. Example: a 10-byte body gives a 14-byte buffer with the body at offsets 4
		// to 13.
		byte[] buffer = new byte[4 + length];
		aesp(254, buffer, 0);
		aesr(length, buffer, 1);
		Array.Copy(body, 0, buffer, 4, length);
		output.__n4d3c2124791e53f6e366457d(buffer, 0, buffer.Length);
	}

	internal static HandshakeMessage ResolveCertificate(HandshakeResult result, CertificateChain chain)
	{
		// Accepts any one of the three message roles, while ResolveKeyedCodec requires
		// IKeyedCodec. Null passes through both.
		return ValidateSingleRole(result.__n4180bdff993bfc0b4e3f022f(chain));
	}

	internal static IKeyedCodec ResolveKeyedCodec(HandshakeResult result, CertificateChain chain)
	{
		return CastToKeyedCodec(result.__n4180bdff993bfc0b4e3f022f(chain));
	}

	internal static void ApplyDictionaryMetadata(SessionState state, IDictionary extensions)
	{
		state.afsp = atr.qbn(extensions);
		state.afsq = atr.qbo(extensions);
	}

	internal static HandshakeMessage GetMessageFromSource(dfy source)
	{
		return ValidateSingleRole(source.__n11ec8fcbcc7aaa1ad11c3c41());
	}

	internal static IKeyedCodec GetKeyedCodecFromSource(dfy source)
	{
		return CastToKeyedCodec(source.__n11ec8fcbcc7aaa1ad11c3c41());
	}

	internal static void CopyPathState(SessionState state, CertificateChain chain)
	{
		state.afsn = chain.yaj();
		state.afss = chain.yak();
		state.afst = chain.yal();
		// afst first takes the chain's yal value but is replaced with aful() whenever afum is
		// null.
		if (state.afum() == null)
		{
			state.afst = state.aful();
		}
	}

	internal static HandshakeMessage ValidateSingleRole(HandshakeMessage message)
	{
		// A non-null message must match exactly one of the three kinds. A type that is both a
		// CertificateMessage and an IKeyedCodec counts 2 and is rejected, as is one matching none.
		// Null is allowed.
		if (message != null && (message is CertificateMessage ? 1 : 0) + (message is ServerHelloMessage ? 1 : 0) + (message is IKeyedCodec ? 1 : 0) != 1)
		{
			throw new CryptoFailure(80);
		}
		return message;
	}

	internal static IKeyedCodec CastToKeyedCodec(HandshakeMessage message)
	{
		// Unlike RequireKeyedCodec, null is returned as null rather than thrown.
		if (message == null)
		{
			return null;
		}
		if (!(message is IKeyedCodec))
		{
			throw new CryptoFailure(80);
		}
		return (IKeyedCodec)message;
	}

	internal static void ConfigureBlockSize(SessionState state, int suite)
	{
		state.afrk = suite;
		state.afsv = aexb(suite);
		int macAlgorithm = aewh(state, suite);
		state.afrm = macAlgorithm;
		// MAC algorithms 0 and 1 leave both hash fields at -1. Any other value derives the hash
		// through chg.ytf and then the second value from that hash.
		if (macAlgorithm == 0 || macAlgorithm == 1)
		{
			state.afrn = -1;
			state.afro = -1;
		}
		else
		{
			int hashAlgorithm = chg.ytf(macAlgorithm);
			state.afrn = hashAlgorithm;
			state.afro = chg.ytg(hashAlgorithm);
		}
		ProtocolVariant variant = state.afud();
		if (aeso(variant))
		{
			state.afrp = state.afui();
			return;
		}
		// When aeso does not hold, zqe chooses between 36 and 12.
		state.afrp = variant.zqe() ? 36 : 12;
	}

	internal static void ResetPendingState(SessionState state)
	{
		// When aevb fails, both pending fields are cleared. Otherwise only missing values are
		// filled: afsp gets a default from aevh, and afsq copies aftk(), which is read after the
		// first assignment may have run.
		if (!aevb(state.afud()))
		{
			state.afsp = null;
			state.afsq = null;
			return;
		}
		if (state.aftk() == null)
		{
			state.afsp = aevh();
		}
		if (state.aftl() == null)
		{
			state.afsq = state.aftk();
		}
	}

	internal static void ApplyVersionVariantA(HandshakeContext context, ISessionState session)
	{
		SessionState state = context.__nb05755e77ccc43966ebaf7ec();
		ProtocolVariant variant = state.afud();
		// Each ApplyVersionVariant method checks its own predicate (zpv, zpw, zpx or zpy) and
		// throws code 80 on failure before resetting pending state. The A and C forms also pass
		// the variant to the session.
		if (!ProtocolVariant.zpv(variant))
		{
			throw new CryptoFailure(80);
		}
		ResetPendingState(state);
		session.SetRequest(variant);
	}

	internal static void ApplyVersionVariantB(FinishedMessageSource source)
	{
		SessionState state = source.__nb05755e77ccc43966ebaf7ec();
		if (!ProtocolVariant.zpw(state.afud()))
		{
			throw new CryptoFailure(80);
		}
		ResetPendingState(state);
	}

	internal static void ApplyVersionVariantC(HandshakeContext context, ISessionState session)
	{
		SessionState state = context.__nb05755e77ccc43966ebaf7ec();
		ProtocolVariant variant = state.afud();
		if (!ProtocolVariant.zpx(variant))
		{
			throw new CryptoFailure(80);
		}
		ResetPendingState(state);
		session.SetRequest(variant);
	}

	internal static void ApplyVersionVariantD(FinishedMessageSource source)
	{
		SessionState state = source.__nb05755e77ccc43966ebaf7ec();
		if (!ProtocolVariant.zpy(state.afud()))
		{
			throw new CryptoFailure(80);
		}
		ResetPendingState(state);
	}

	internal static IBigNumber BuildPacketFromState(SessionState state, IBigNumber secret, string label, byte[] seed)
	{
		int algorithm = state.afuh();
		int length = state.afui();
		return BuildPacket(algorithm, length, secret, label, seed);
	}

	internal static IBigNumber BuildPacket(int algorithm, int length, IBigNumber secret, string label, byte[] seed)
	{
		// The seed must be exactly the length taken from the state, so a mismatch throws code 80
		// before chg.yti runs.
		if (seed.Length != length)
		{
			throw new CryptoFailure(80);
		}
		return chg.yti(secret, algorithm, label, seed, length);
	}

	internal static IBigNumber ExecuteUnderLock(IPeerOptions options, IBigNumber value)
	{
		if (value != null)
		{
			// Locks on the value object itself, so callers locking the same instance are
			// serialized. A clone is returned only while IsZero holds, and every other case, null
			// included, gives null.
			lock (value)
			{
				if (value.IsZero())
				{
					return options.CloneNumber(value);
				}
			}
		}
		return null;
	}

	internal static bool IsAllowedCode(int type, int code)
	{
		// Maps each code to the message types allowed to carry it. Type 1 is accepted for every
		// listed code except 48, which allows only 13. Example: code 5 with type 11 gives true,
		// and code 44 with type 2 gives false. Unlisted codes pass only when ve.kfj is false.
		switch (code)
		{
		case 0:
		case 1:
		case 10:
		case 14:
		case 15:
		case 16:
		case 19:
		case 20:
			return type == 1 || type == 8;
		case 5:
		case 18:
			return type == 1 || type == 11 || type == 13;
		case 13:
		case 47:
		case 50:
			return type == 1 || type == 13;
		case 21:
		case 45:
		case 49:
			return type == 1;
		case 41:
			return type == 1 || type == 2;
		case 42:
			return type == 1 || type == 4 || type == 8;
		case 43:
		case 51:
			return type == 1 || type == 2 || type == 6;
		case 44:
			return type == 1 || type == 6;
		case 48:
			return type == 13;
		default:
			return !ve.kfj(code);
		}
	}

	internal static void CheckAllCodesAllowed(IDictionary entries, int type, short alert)
	{
		// The first disallowed key throws with the caller's alert code and a message built from
		// the string table and ve.kfi(key). An empty dictionary passes.
		foreach (int key in entries.Keys)
		{
			if (!IsAllowedCode(type, key))
			{
				throw new CryptoFailure(alert, StringTable.las(928615421) + ve.kfi(key));
			}
		}
	}

	public static IBigNumber ExportMessage(IKeyStore store, bcp input, Stream output)
	{
		ProtocolVariant variant = store.GetSubjectKey();
		IBigNumber key = store.GetCertificates().CreateHashFromKey(variant);
		byte[] encoded = key.Modulo(input);
		// Writes through WritePayload, so the format follows aesk(store). The key is returned for
		// the caller to keep.
		WritePayload(store, encoded, output);
		return key;
	}

	public static bool IsConnectionTimedOut(SocketException exception)
	{
		return exception.SocketErrorCode == SocketError.TimedOut;
	}

	internal static void BuildSimpleEntries(op[] items, IDictionary extensions)
	{
		IList list = ListFactory.whm(items.Length);
		for (int i = 0; i < items.Length; i++)
		{
			op item = items[i];
			// Each item becomes an acj with 0L. The whole list is wrapped in one
			// CertificateCatalog stored through atr.pzz, replacing whatever that call replaces.
			list.Add(new acj(item.__nf2a1f04e5d7f5cf46f88b2dc(), 0L));
		}
		atr.pzz(extensions, new CertificateCatalog(list));
	}

	internal static CertificateCatalog.cai CreateCatalogEntry(HandshakeContext context, ISessionState session, IDictionary extensions, int[] offered)
	{
		// Null is returned when aeso fails or afal yields no candidates. An empty mode list throws
		// code 80.
		if (!aeso(context.__nccc160c50f6f3e2962e65c08()))
		{
			return null;
		}
		cfr[] candidates = afal(session, offered);
		if (candidates == null)
		{
			return null;
		}
		short[] modes = session.__n06d0675f0e918cc409eb8aac();
		if (aeva(modes))
		{
			throw new CryptoFailure(80, StringTable.las(928614527));
		}
		IPeerOptions options = context.__n6579228ab520292c76d7b8bf();
		op[] entries = candidates;
		// keys is built from entries in the same order, so index i in entries, keys and the
		// catalog refer to one item.
		IBigNumber[] keys = afak(options, entries);
		int total = CertificateCatalog.xmt(entries);
		BuildSimpleEntries(entries, extensions);
		atr.qab(extensions, modes);
		return new CertificateCatalog.cai(entries, modes, keys, total);
	}

	internal static CertificateCatalog.cai RebuildCatalogEntry(HandshakeContext context, CertificateCatalog.cai entry, IDictionary extensions)
	{
		int hashAlgorithm = aewi(context.__nb05755e77ccc43966ebaf7ec().aftg());
		IList indices = afam(entry.xmz, hashAlgorithm);
		// With no index kept, null is returned. When every item is kept, the original entry is
		// reused, and otherwise items and keys are copied by index so they stay aligned. Example:
		// three items with indices {0,2} give items[1] = xmz[2]. The modes in xna carry over.
		if (indices.Count < 1)
		{
			return null;
		}
		CertificateCatalog.cai result = entry;
		int count = indices.Count;
		if (count < entry.xmz.Length)
		{
			int i = 0;
			op[] items = new op[count];
			IBigNumber[] keys = new IBigNumber[count];
			for (; i < count; i++)
			{
				int index = (int)indices[i];
				items[i] = entry.xmz[index];
				keys[i] = entry.xnb[index];
			}
			int total = CertificateCatalog.xmt(items);
			result = new CertificateCatalog.cai(items, entry.xna, keys, total);
		}
		// The extension entries are rewritten on both paths, so they always reflect the result.
		BuildSimpleEntries(result.xmz, extensions);
		return result;
	}

	internal static CertificateCatalog.cah TrySelectMatch(FinishedMessageSource source, dfy peer, IDictionary extensions, bki transcript, dgq output, bool fromBuffer)
	{
		CertificateCatalog catalog = atr.qbg(extensions);
		bool handled = false;
		if (catalog != null)
		{
			short[] modes = atr.qbi(extensions);
			// A catalog with an empty mode list throws code 109, and only mode 1 leads to a match
			// attempt.
			if (aeva(modes))
			{
				throw new CryptoFailure(109);
			}
			if (ArrayUtil.zgf(modes, 1))
			{
				cfr selected = peer.__nad0b78c7dfa199e2113d3619(catalog.xmp());
				if (selected != null)
				{
					int index = catalog.xmq(new acj(selected.__nf2a1f04e5d7f5cf46f88b2dc(), 0L));
					if (index >= 0)
					{
						byte[] expected = (byte[])catalog.xmn()[index];
						IPeerOptions options = source.__n6579228ab520292c76d7b8bf();
						IBigNumber key = afaj(options, selected);
						bool isExternal = true;
						int hashAlgorithm = chg.ytf(selected.__n950702faa609b0e10fd947a7());
						// handled is set once hashing starts, so a failed comparison returns null
						// without running the transcript fallback at the end.
						handled = true;
						int bindersSize = catalog.xmo();
						// ttx and tty bracket the digest with the same binders size, so the digest
						// is taken between the two calls.
						transcript.ttx(output, bindersSize);
						byte[] digest;
						// fromBuffer takes the digest straight from output. Otherwise output is
						// streamed into the options slot for the hash and the digest is read from
						// that slot.
						if (fromBuffer)
						{
							digest = output.__ne75422ee704d504edb25d0d6(hashAlgorithm);
						}
						else
						{
							ByteTarget target = options.GetSlot(hashAlgorithm);
							output.__nd89f7f833d4189c62b23aa7d(new OutputStreamAdapter(target));
							digest = target.__n9af3800d52012c82cba9e9c4();
						}
						transcript.tty(output, bindersSize);
						// A match is returned only when ArrayUtil.zga finds the aevw result equal
						// to the catalog bytes at that index.
						if (ArrayUtil.zga(aevw(options, isExternal, hashAlgorithm, key, digest), expected))
						{
							return new CertificateCatalog.cah(index, selected, modes, key);
						}
					}
				}
			}
		}
		if (!handled)
		{
			// Runs only when no match attempt started: no catalog, no mode 1, no selection or no
			// index.
			transcript.UbfdPPjtZC3tKtretGSnBqf3lI(output);
		}
		return null;
	}
}
