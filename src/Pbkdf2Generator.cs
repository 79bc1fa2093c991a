/*
 * Derives key and IV bytes with the PBKDF2 block construction, using a MAC built over the supplied
 * digest as the pseudorandom function. DeriveKey keys the MAC once with kiw, then fills
 * consecutive digest-sized blocks. Each block comes from ProcessBlock, fed kix as the salt, kiy as
 * the iteration count and a 4-byte block counter. The public overloads take sizes in bits, divide
 * them by 8 and cut the key and IV from the front of one derived buffer.
 */
using System;

internal sealed class Pbkdf2Generator : wg
{
        private readonly IOutputStream mac;
        /// <summary>
        /// One scratch buffer, the size of the MAC output, reused for every block and every
        /// iteration.
        /// </summary>
        private readonly byte[] state;

        public Pbkdf2Generator(KeyMaterial digest)
        {
                this.mac = new StreamCipher3(digest);
                this.state = new byte[mac.__n6aa133d708c333f5662a5ee3()];
        }

        private void ProcessBlock(byte[] salt, int c, byte[] p, byte[] dk, int dkOff)
        {
                // A zero count throws before any MAC input is written.
                if (c == 0)
                        throw new ArgumentException(StringTable.GetString(928709568));

                if (salt != null)
                {
                        mac.__n317d0454eda4d1b3bea93d58(salt, 0, salt.Length);
                }

                // The first iteration MACs the salt followed by the counter bytes, and its output
                // seeds the block. Each further iteration MACs the previous output and XORs it
                // into the block, so c = 3 gives U1 ^ U2 ^ U3.
                mac.__n317d0454eda4d1b3bea93d58(p, 0, p.Length);
                mac.__nfa52bbbf5b311e9c2c3c436c(state, 0);
                Array.Copy(state, 0, dk, dkOff, state.Length);

                for (int i = 1; i < c; i++)
                {
                        mac.__n317d0454eda4d1b3bea93d58(state, 0, state.Length);
                        mac.__nfa52bbbf5b311e9c2c3c436c(state, 0);

                        for (int j = 0; j != state.Length; j++)
                        {
                                dk[dkOff + j] ^= state[j];
                        }
                }
        }

        private byte[] DeriveKey(int length)
        {
                int digestSize = mac.__n6aa133d708c333f5662a5ee3();

                // Rounds up to whole blocks: a 40-byte request with a 32-byte digest gives n = 2
                // and a 64-byte buffer, of which callers use only the leading bytes.
                int n = (length + digestSize - 1) / digestSize;
                byte[] C = new byte[4];
                byte[] output = new byte[n * digestSize];

                int offset = 0;
                ICipherParameters keyParameters = new CipherParameters(kiw);
                mac.__na8c8d388e0c7f835f345e6a4(keyParameters);
                for (int i = 1; i <= n; i++)
                {
                        // Big-endian increment with carry: the last byte goes up, and a wrap to
                        // zero carries into the byte before it. The first block uses 00 00 00 01,
                        // and the block after 00 00 00 FF uses 00 00 01 00.
                        int validLength = 3;
                        while (++C[validLength] == 0)
                        {
                                --validLength;
                        }
                        ProcessBlock(kix, kiy, C, output, offset);
                        offset += digestSize;
                }
                return output;
        }

        public override ICipherParameters GenerateBytes(int keySize)
            => GenerateKeyBytes(keySize);

        public override ICipherParameters GenerateBytes(string password, int keySize)
        {
                // Bits become bytes by integer division, so 256 gives 32 and any leftover bits
                // below 8 are dropped.
                keySize /= 8;

                byte[] dKey = DeriveKey(keySize);

                return cna.aaju(password, dKey, 0, keySize);
        }

        public override ICipherParameters GenerateBytes(int keySize, int ivSize)
        {
                keySize /= 8;
                ivSize /= 8;

                // Key and IV come from one derivation: the first keySize bytes form the key, and
                // the IvParameters arguments select the ivSize bytes right after them.
                byte[] dKey = DeriveKey(keySize + ivSize);

                return new IvParameters(new CipherParameters(dKey, 0, keySize), dKey, keySize, ivSize);
        }

        public override ICipherParameters GenerateBytes(string password, int keySize, int ivSize)
        {
                keySize /= 8;
                ivSize /= 8;

                byte[] dKey = DeriveKey(keySize + ivSize);

                return new IvParameters(cna.aaju(password, dKey, 0, keySize), dKey, keySize, ivSize);
        }

        public override ICipherParameters GenerateKeyBytes(int keySize)
        {
                keySize /= 8;
                return new CipherParameters(DeriveKey(keySize), 0, keySize);
        }
}
