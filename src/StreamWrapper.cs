/*
 * Holds an input stream and an EntityPart, which the constructor builds by reading an object from
 * that stream through Asn1InputStream.
 */
using System;
using System.IO;

internal class StreamWrapper
{
	protected EntityPart cipher;
	protected Stream stream;

	protected StreamWrapper(Stream input)
	{
		if (input == null)
		{
			throw new ArgumentNullException(StringTable.GetString(928651668));
		}
		stream = input;
		// Read failures and cast failures both become CryptoException2, keeping the original as
		// the inner exception.
		try
		{
			Asn1InputStream inputStream = new Asn1InputStream(input);
			this.cipher = new EntityPart((ProviderSource)inputStream.__n428b2676d08cf5902410e53b());
		}
		catch (IOException ex)
		{
			throw new CryptoException2(StringTable.GetString(928651689), ex);
		}
		catch (InvalidCastException ex)
		{
			throw new CryptoException2(StringTable.GetString(928651334), ex);
		}
	}

	public void ReleaseStream()
	{
		ListFactory.whq(stream);
	}

}
