/// <summary>
/// Produces keystream bytes from a byte permutation plus counter and accumulator state that every
/// call advances. ApplyKey mixes key bytes into that state by swapping entries, and Transform
/// carries on from wherever the previous call left off.
/// </summary>
internal sealed class KeyStreamCipher : StreamCipherBase
{
	private byte counter;

	private byte[] permutation;

	private byte accumulator;

	public void ApplyKey(byte[] key)
	{
		int num = 0;
		while (num < key.Length)
		{
			accumulator = permutation[(accumulator + permutation[counter & 255] + key[num]) & 255];
			byte b = permutation[counter & 255];
			permutation[counter & 255] = permutation[accumulator & 255];
			permutation[accumulator & 255] = b;
			counter++;
			num++;
		}
	}

	public void ApplyKey(long seed)
	{
		ApplyKey(ByteOrder.nmg((ulong)seed));
	}

	public void Transform(byte[] data)
	{
		Transform(data, 0, data.Length);
	}

	public void Transform(byte[] data, int offset, int count)
	{
		lock (permutation)
		{
			int num = offset + count;
			// Each byte in the range is overwritten with a keystream byte rather than combined
			// with its old value, so a count of zero leaves data unchanged.
			for (int i = offset; i != num; i++)
			{
				accumulator = permutation[(accumulator + permutation[counter & 255]) & 255];
				data[i] = permutation[(permutation[permutation[accumulator & 255] & 255] + 1) & 255];
				byte b = permutation[counter & 255];
				permutation[counter & 255] = permutation[accumulator & 255];
				permutation[accumulator & 255] = b;
				counter++;
			}
		}
	}
}
