using System;
using System.IO;

internal sealed class Base64Helper
{
	public static string ToBase64(byte[] a)
	{
		return Convert.ToBase64String(a, 0, a.Length);
	}

	public static string ToBase64(byte[] a, int offset, int length)
	{
		return Convert.ToBase64String(a, offset, length);
	}

	public static byte[] ToBase64Bytes(byte[] a)
	{
		return ToBase64Bytes(a, 0, a.Length);
	}

	/// <summary>
	/// Encodes to a Base64 string first, then turns that text into bytes.
	/// </summary>
	public static byte[] ToBase64Bytes(byte[] a, int offset, int length)
	{
		return Base64Codec.afxe(Convert.ToBase64String(a, offset, length));
	}

	/// <summary>
	/// Returns the number of encoded bytes written, not the input length.
	/// </summary>
	public static int WriteBase64Bytes(byte[] a, Stream stream)
	{
		byte[] array = ToBase64Bytes(a);
		stream.Write(array, 0, array.Length);
		return array.Length;
	}

	public static int WriteBase64Bytes(byte[] a, int offset, int length, Stream stream)
	{
		byte[] array = ToBase64Bytes(a, offset, length);
		stream.Write(array, 0, array.Length);
		return array.Length;
	}

	/// <summary>
	/// Bytes are turned back into text before Base64 decoding; invalid Base64 throws
	/// FormatException.
	/// </summary>
	public static byte[] FromBase64Bytes(byte[] a)
	{
		return Convert.FromBase64String(Base64Codec.afxd(a));
	}

	public static byte[] FromBase64(string a)
	{
		return Convert.FromBase64String(a);
	}

	public static int WriteFromBase64(string a, Stream stream)
	{
		byte[] array = FromBase64(a);
		stream.Write(array, 0, array.Length);
		return array.Length;
	}
}
