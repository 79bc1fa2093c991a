/*
 * Holds an ASN.1 time as exactly one of two encodings, DateTimeEncoding or TimeStamp, picked by
 * year range when built from a DateTime, and forwards formatting, DateTime conversion and encoding
 * to whichever one is held.
 */
using System;

internal sealed class Asn1Time : BaseNode, IChoiceValue
{
	private readonly Asn1Object time;

	public Asn1Time(Asn1Object element)
	{
		if (element == null)
		{
			throw new ArgumentNullException(StringTable.GetString(928766996));
		}
		if (element is DateTimeEncoding || element is TimeStamp)
		{
			time = element;
			return;
		}
		throw new ArgumentException(StringTable.GetString(928713381));
	}

	public Asn1Time(DateTime date)
	{
		string text = date.ToString(StringTable.GetString(928713025), System.Globalization.CultureInfo.InvariantCulture) + StringTable.GetString(928713068);
		// The first four characters are compared with 1950 to 2049: for example 1999 keeps the
		// short form with the first two characters dropped, while 2050 or 1949 keeps the full text
		// in a TimeStamp.
		if (int.Parse(text.Substring(0, 4)) >= 1950 && int.Parse(text.Substring(0, 4)) <= 2049)
		{
			time = new DateTimeEncoding(text.Substring(2));
		}
		else
		{
			time = new TimeStamp(text);
		}
	}

	public static Asn1Time FromCertificate(WireReader taggedObject, bool declaredExplicit)
	{
		return FromObject(taggedObject.xuj());
	}

	public static Asn1Time FromObject(object obj)
	{
		// Null gives null, and an existing Asn1Time is returned as is rather than rewrapped.
		if (obj == null || obj is Asn1Time)
		{
			return (Asn1Time)obj;
		}
		if (obj is DateTimeEncoding)
		{
			return new Asn1Time((Asn1Object)obj);
		}
		if (obj is TimeStamp)
		{
			return new Asn1Time((Asn1Object)obj);
		}
		throw new ArgumentException(StringTable.GetString(928710795) + ListFactory.whv(obj), StringTable.GetString(928767017));
	}

	public string FormatValue()
	{
		if (time is DateTimeEncoding)
		{
			return ((DateTimeEncoding)time).abjm();
		}
		return ((TimeStamp)time).acky();
	}

	public DateTime ToDateTime()
	{
		try
		{
			if (time is DateTimeEncoding)
			{
				return ((DateTimeEncoding)time).abji();
			}
			return ((TimeStamp)time).aclb();
		}
		catch (FormatException ex)
		{
			// A parse failure surfaces as InvalidOperationException with the original message
			// appended.
			throw new InvalidOperationException(StringTable.GetString(928713081) + ex.Message);
		}
	}

	public override Asn1Object ToAsn1Object()
	{
		return time;
	}

	public override string ToString()
	{
		return FormatValue();
	}
}
