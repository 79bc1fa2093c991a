using System;
using System.IO;

internal sealed class Base64Helper
{
	public static string ToBase64(byte[] data)
	{
		return Convert.ToBase64String(data, 0, data.Length);
	}

	public static string ToBase64(byte[] data, int offset, int length)
	{
		return Convert.ToBase64String(data, offset, length);
	}

	public static byte[] ToBase64Bytes(byte[] data)
	{
		return ToBase64Bytes(data, 0, data.Length);
	}

	/// <summary>
	/// Encodes to a Base64 string first, then turns that text into bytes.
	/// </summary>
	public static byte[] ToBase64Bytes(byte[] data, int offset, int length)
	{
		return Base64Codec.afxe(Convert.ToBase64String(data, offset, length));
	}

	/// <summary>
	/// Returns the number of encoded bytes written, not the input length.
	/// </summary>
	public static int WriteBase64Bytes(byte[] data, Stream stream)
	{
		byte[] array = ToBase64Bytes(data);
		stream.Write(array, 0, array.Length);
		return array.Length;
	}

	public static int WriteBase64Bytes(byte[] data, int offset, int length, Stream stream)
	{
		byte[] array = ToBase64Bytes(data, offset, length);
		stream.Write(array, 0, array.Length);
		return array.Length;
	}

	/// <summary>
	/// Bytes are turned back into text before Base64 decoding; invalid Base64 throws
	/// FormatException.
	/// </summary>
	public static byte[] FromBase64Bytes(byte[] data)
	{
		return Convert.FromBase64String(Base64Codec.afxd(data));
	}

	public static byte[] FromBase64(string text)
	{
		return Convert.FromBase64String(text);
	}

	public static int WriteFromBase64(string text, Stream stream)
	{
		byte[] array = FromBase64(text);
		stream.Write(array, 0, array.Length);
		return array.Length;
	}
}
