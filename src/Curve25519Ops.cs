internal abstract class Curve25519Ops
{

    public static global::System.Boolean TryComputeSharedSecret(
        global::System.Byte[] privateKey,
        global::System.Int32 privateKeyOffset,
        global::System.Byte[] publicKey,
        global::System.Int32 publicKeyOffset,
        global::System.Byte[] secret,
        global::System.Int32 secretOffset)
    {
        global::Curve25519Ops.ScalarMult(
            privateKey,
            privateKeyOffset,
            publicKey,
            publicKeyOffset,
            secret,
            secretOffset);
        return !global::ArrayUtil.AreAllZeroes(
            secret,
            secretOffset,
            32);
    }

    private static global::System.UInt32 Decode32(
        global::System.Byte[] bytes,
        global::System.Int32 offset)
    {
        global::System.Int32 value = bytes[offset]
            | bytes[offset + 1] << 8
            | bytes[offset + 2] << 16
            | bytes[offset + 3] << 24;
        return (global::System.UInt32)value;
    }

    private static void DecodeScalar(
        global::System.Byte[] key,
        global::System.Int32 offset,
        global::System.UInt32[] scalar)
    {
        for (global::System.Int32 i = 0; i < 8; i++)
        {
            scalar[
                i] = global::Curve25519Ops.Decode32(
                    key,
                    offset + i * 4);
        }
        scalar[
            0] &= 4294967288U;
        scalar[
            7] &= 2147483647U;
        scalar[
            7] |= 1073741824U;
    }

    public static void GeneratePrivateKey(
        global::CipherEngine random,
        global::System.Byte[] key)
    {
        random.NextBytes(key);
        key[
            0] &= 248;
        key[
            31] &= 127;
        key[
            31] |= 64;
    }

    public static void ComputePublicKey(
        global::System.Byte[] privateKey,
        global::System.Int32 privateKeyOffset,
        global::System.Byte[] publicKey,
        global::System.Int32 publicKeyOffset)
    {
        global::Curve25519Ops.ScalarMultBase(
            privateKey,
            privateKeyOffset,
            publicKey,
            publicKeyOffset);
    }

    private static void PointDouble(
        global::System.Int32[] x,
        global::System.Int32[] z)
    {
        global::System.Int32[] sum = global::FieldElement.Create();
        global::System.Int32[] difference = global::FieldElement.Create();
        global::FieldElement.AddSubtract(
            x,
            z,
            sum,
            difference);
        global::FieldElement.Square(
            sum,
            sum);
        global::FieldElement.Square(
            difference,
            difference);
        global::FieldElement.Multiply(
            sum,
            difference,
            x);
        global::FieldElement.Subtract(
            sum,
            difference,
            sum);
        global::FieldElement.Multiply(
            sum,
            121666,
            z);
        global::FieldElement.Add(
            z,
            difference,
            z);
        global::FieldElement.Multiply(
            z,
            sum,
            z);
    }

    public static void Initialize()
    {
        global::CryptoHelper.Precompute();
    }

    public static void ScalarMult(
        global::System.Byte[] key,
        global::System.Int32 keyOffset,
        global::System.Byte[] point,
        global::System.Int32 pointOffset,
        global::System.Byte[] result,
        global::System.Int32 resultOffset)
    {
        global::System.UInt32[] scalar = new global::System.UInt32[8];
        global::Curve25519Ops.DecodeScalar(
            key,
            keyOffset,
            scalar);

        global::System.Int32[] x1 = global::FieldElement.Create();
        global::FieldElement.Decode(
            point,
            pointOffset,
            x1);
        global::System.Int32[] x2 = global::FieldElement.Create();
        global::FieldElement.Copy(
            x1,
            0,
            x2,
            0);
        global::System.Int32[] z2 = global::FieldElement.Create();
        z2[
            0] = 1;
        global::System.Int32[] x3 = global::FieldElement.Create();
        x3[
            0] = 1;
        global::System.Int32[] z3 = global::FieldElement.Create();
        global::System.Int32[] t1 = global::FieldElement.Create();
        global::System.Int32[] t2 = global::FieldElement.Create();

        global::System.Int32 bit = 254;
        global::System.Int32 swap = 1;
        do
        {
            global::FieldElement.AddSubtract(
                x3,
                z3,
                t1,
                x3);
            global::FieldElement.AddSubtract(
                x2,
                z2,
                z3,
                x2);
            global::FieldElement.Multiply(
                t1,
                x2,
                t1);
            global::FieldElement.Multiply(
                x3,
                z3,
                x3);
            global::FieldElement.Square(
                z3,
                z3);
            global::FieldElement.Square(
                x2,
                x2);
            global::FieldElement.Subtract(
                z3,
                x2,
                t2);
            global::FieldElement.Multiply(
                t2,
                121666,
                z2);
            global::FieldElement.Add(
                z2,
                x2,
                z2);
            global::FieldElement.Multiply(
                z2,
                t2,
                z2);
            global::FieldElement.Multiply(
                x2,
                z3,
                x2);
            global::FieldElement.AddSubtract(
                t1,
                x3,
                x3,
                z3);
            global::FieldElement.Square(
                x3,
                x3);
            global::FieldElement.Square(
                z3,
                z3);
            global::FieldElement.Multiply(
                z3,
                x1,
                z3);
            bit--;
            global::System.Int32 word = bit >> 5;
            global::System.Int32 shift = bit & 31;
            global::System.Int32 keyBit = (global::System.Int32)(scalar[
                word] >> shift) & 1;
            swap ^= keyBit;
            global::FieldElement.ConditionalSwap(
                swap,
                x2,
                x3);
            global::FieldElement.ConditionalSwap(
                swap,
                z2,
                z3);
            swap = keyBit;
        }
        while (bit >= 3);

        for (global::System.Int32 i = 0; i < 3; i++)
        {
            global::Curve25519Ops.PointDouble(
                x2,
                z2);
        }

        global::FieldElement.Invert(
            z2,
            z2);
        global::FieldElement.Multiply(
            x2,
            z2,
            x2);
        global::FieldElement.Normalize(
            x2);
        global::FieldElement.Encode(
            x2,
            result,
            resultOffset);
    }

    public static void ScalarMultBase(
        global::System.Byte[] key,
        global::System.Int32 keyOffset,
        global::System.Byte[] result,
        global::System.Int32 resultOffset)
    {
        global::System.Int32[] y = global::FieldElement.Create();
        global::System.Int32[] z = global::FieldElement.Create();
        global::CryptoHelper.ScalarMultBaseYZ(
            key,
            keyOffset,
            y,
            z);
        global::FieldElement.AddSubtract(
            z,
            y,
            y,
            z);
        global::FieldElement.Invert(
            z,
            z);
        global::FieldElement.Multiply(
            y,
            z,
            y);
        global::FieldElement.Normalize(
            y);
        global::FieldElement.Encode(
            y,
            result,
            resultOffset);
    }
}
