using System;
using System.IO;

internal class StreamWrapper
{
	protected EntityPart cipher;
	protected Stream stream;

	protected StreamWrapper(Stream A_0)
	{
		if (A_0 == null)
		{
			throw new ArgumentNullException(StringTable.GetString(928651668));
		}
		stream = A_0;
		// One ASN.1 object is read at construction. Read errors and an unexpected object type both
		// surface as CryptoException2 with the cause attached.
		try
		{
			Asn1InputStream inputStream = new Asn1InputStream(A_0);
			this.cipher = new EntityPart((ProviderSource)inputStream.__n428b2676d08cf5902410e53b());
		}
		catch (IOException lhs_ex)
		{
			throw new CryptoException2(StringTable.GetString(928651689), lhs_ex);
		}
		catch (InvalidCastException lhs_ex2)
		{
			throw new CryptoException2(StringTable.GetString(928651334), lhs_ex2);
		}
	}

	public void ReleaseStream()
	{
		ListFactory.whq(stream);
	}

}
