/*
 * Signs a message into a pair of values r and s, or checks such a pair against a message, using
 * one key whose kind depends on the mode passed to Initialize. Initialize must run first. Signing
 * stores a bvi key and a random source, taken from a jh wrapper or newly created, while verifying
 * stores an akf key, and any other parameter type throws chi.
 */
using System.Runtime.CompilerServices;

internal sealed class SignatureVerifier : bca, btc
{
	private cmp key;

	private CipherEngine random;

	[SpecialName]
	public string GetName()
	{
		return StringTable.las(928646302);
	}

	public void Initialize(bool forSigning, wb parameters)
	{
		if (forSigning)
		{
			if (parameters is jh)
			{
				jh withRandom = (jh)parameters;
				random = withRandom.gjm();
				parameters = withRandom.gjn();
			}
			else
			{
				random = new CipherEngine();
			}
			if (!(parameters is bvi))
			{
				throw new chi(StringTable.las(928697970));
			}
			// GenerateChallenge casts key back to bvi and VerifySignature casts it to akf, so
			// calling the method of the other mode throws InvalidCastException.
			key = (bvi)parameters;
		}
		else
		{
			if (!(parameters is akf))
			{
				throw new chi(StringTable.las(928697890));
			}
			key = (akf)parameters;
		}
	}

	[SpecialName]
	public dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd GetDomain()
	{
		return key.aaik().twj();
	}

	public dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd[] GenerateChallenge(byte[] m)
	{
		byte[] messageBytes = ArrayUtil.zgo(m);
		dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd e = new dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd(1, messageBytes);
		bkv parameters = key.aaik();
		dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd k;
		// Draws candidates until one compares below parameters.twj(), so an out-of-range k is
		// redrawn rather than reduced.
		do
		{
			k = new dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd(parameters.twj().ajbg(), random);
		}
		while (k.ajbj(parameters.twj()) >= 0);
		dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd r = parameters.twk().ajcg(k, parameters.twi()).ajbz(parameters.twj());
		dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd s = k.ajcn(e).ajaz(((bvi)key).wlz().ajcn(r)).ajbz(parameters.twj());
		return new dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd[2] { r, s };
	}

	public bool VerifySignature(byte[] m, dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd r, dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd s)
	{
		byte[] messageBytes = ArrayUtil.zgo(m);
		dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd e = new dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd(1, messageBytes);
		bkv parameters = key.aaik();
		// Values that fail either range check return false at once, before any further arithmetic.
		if (r.ajdh() < 0 || parameters.twj().ajbj(r) <= 0)
		{
			return false;
		}
		if (s.ajdh() < 0 || parameters.twj().ajbj(s) <= 0)
		{
			return false;
		}
		dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd v = e.ajcg(parameters.twj().ajdi(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd.ajaf), parameters.twj());
		dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd z1 = s.ajcn(v).ajbz(parameters.twj());
		dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd z2 = parameters.twj().ajdi(r).ajcn(v).ajbz(parameters.twj());
		z1 = parameters.twk().ajcg(z1, parameters.twi());
		z2 = ((akf)key).nqb().ajcg(z2, parameters.twi());
		// The signature holds only when the recomputed value equals r.
		return z1.ajcn(z2).ajbz(parameters.twi()).ajbz(parameters.twj())
			.Equals(r);
	}
}
