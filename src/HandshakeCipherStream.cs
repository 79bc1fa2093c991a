/*
 * Collects handshake bytes in a locked memory buffer. It then either encapsulates those bytes into
 * a secret or checks a ciphertext against them. Initialize picks the direction and clears the
 * buffer, and WriteByte and WriteBytes append to it. FinishEncryption or VerifySignature then use
 * the bytes written so far together with the init buffer, and each clears the buffer afterwards.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

internal sealed class HandshakeCipherStream : IBufferTransform
{
	private sealed class CipherBuffer : MemoryStream
	{
		internal byte[] EncryptBuffer(ReaderState state, byte[] initBuffer)
		{
			lock (this)
			{
				byte[] buffer = GetBuffer();
				int length = (int)base.Position;
				byte[] secret = new byte[ReaderState.SecretSize];
				state.Process(CryptoHelper.CipherMode.Encapsulate, initBuffer, buffer, 0, length, secret, 0);
				Reset();
				return secret;
			}
		}

		/// <summary>
		/// A ciphertext of the wrong length is rejected without decapsulating. The buffer is still
		/// cleared, so the next handshake starts from empty.
		/// </summary>
		internal bool VerifyBuffer(Decryptor decryptor, byte[] initBuffer, byte[] ciphertext)
		{
			if (CryptoHelper.CiphertextSize != ciphertext.Length)
			{
				Reset();
				return false;
			}
			lock (this)
			{
				byte[] buffer = GetBuffer();
				int length = (int)base.Position;
				byte[] key = decryptor.GetEncoded();
				bool result = CryptoHelper.Decapsulate(ciphertext, 0, key, 0, initBuffer, buffer, 0, length);
				Reset();
				return result;
			}
		}

		/// <summary>
		/// Zeroes only the bytes up to the current position, then rewinds, so the next write starts
		/// again at index zero.
		/// </summary>
		internal void Reset()
		{
			lock (this)
			{
				long position = base.Position;
				Array.Clear(GetBuffer(), 0, (int)position);
				base.Position = 0L;
			}
		}
	}

	private readonly byte[] _initBuffer;

	private bool _forEncryption;

	private ReaderState _encryptState;

	private Decryptor _decryptor;

	private readonly CipherBuffer _buffer = new CipherBuffer();

	public HandshakeCipherStream(byte[] oCryptoKemInitSendBuffer)
	{
		_initBuffer = ArrayUtil.Clone(oCryptoKemInitSendBuffer);
	}

	[SpecialName]
	public string GetProtocolName()
	{
		return "RTMPT CryptoKem Encrypt/Decrypt Stream";
	}

	/// <summary>
	/// Casts the parameters to the type for the chosen direction and nulls the other direction's
	/// field. Calling the finishing method for the other direction then throws.
	/// </summary>
	public void Initialize(bool forEncryption, ICipherParameters parameters)
	{
		_forEncryption = forEncryption;
		if (forEncryption)
		{
			_encryptState = (ReaderState)(object)parameters;
			_decryptor = null;
		}
		else
		{
			_encryptState = null;
			_decryptor = (Decryptor)(object)parameters;
		}
		ClearBuffer();
	}

	public void WriteByte(byte value)
	{
		_buffer.WriteByte(value);
	}

	public void WriteBytes(byte[] buffer, int offset, int count)
	{
		_buffer.Write(buffer, offset, count);
	}

	public byte[] FinishEncryption()
	{
		if (!_forEncryption || _encryptState == null)
		{
			throw new InvalidOperationException(StringTable.GetString(928694947));
		}
		return _buffer.EncryptBuffer(_encryptState, _initBuffer);
	}

	public bool VerifySignature(byte[] ciphertext)
	{
		if (_forEncryption || _decryptor == null)
		{
			throw new InvalidOperationException(StringTable.GetString(928694626));
		}
		return _buffer.VerifyBuffer(_decryptor, _initBuffer, ciphertext);
	}

	public void ClearBuffer()
	{
		_buffer.Reset();
	}
}
