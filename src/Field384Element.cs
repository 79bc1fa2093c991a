/*
 * Holds an element of the prime field defined by Prime as twelve 32-bit words and implements field
 * arithmetic by passing each operation to FieldArithmetic3. Each operation writes into a freshly
 * created 12-word array, which the new element then owns. Values are range-checked only when built
 * from a BigNumber; the array constructor performs no check. SquareRoot runs a fixed sequence of
 * squarings and multiplications and then verifies the candidate by squaring it.
 */
using System;

internal sealed class Field384Element : FieldElementBase
{
    /// <summary>
    /// Twelve 32-bit words, 384 bits in all; every method here passes the count 12 to BigIntHelper
    /// explicitly.
    /// </summary>
    protected internal readonly uint[] limbs;

    public Field384Element(BigNumber x)
    {
        // Accepts only 0 <= x < Prime, so an element built here is already reduced; null, negative
        // or too-large input throws ArgumentException.
        if (x == null || x.SignValue() < 0 || x.CompareTo(Prime) >= 0)
        {
            throw new ArgumentException(StringTable.GetString(928589857), StringTable.GetString(928590035));
        }

        limbs = FieldArithmetic3.FromBigNumber(x);
    }

    public Field384Element()
    {
        limbs = BigIntHelper.Create(12);
    }

    /// <summary>
    /// Stores the given array itself rather than a copy, so the caller hands it over and must not
    /// modify it afterwards.
    /// </summary>
    protected internal Field384Element(uint[] x)
    {
        limbs = x;
    }

    public static readonly BigNumber Prime = new BigNumber(1, BigNumberFactory.FromHexString(StringTable.GetString(928748167)));

    public override bool IsZero()
    {
        return BigIntHelper.IsZero(12, limbs);
    }

    public override bool IsOne()
    {
        return BigIntHelper.IsOne(12, limbs);
    }

    /// <summary>
    /// Reports whether the value is odd by reading its least significant bit.
    /// </summary>
    public override bool TestBitZero()
    {
        return BigIntHelper.GetBit(limbs, 0) == 1u;
    }

    public override BigNumber ToBigNumber()
    {
        return BigIntHelper.ToBigNumber(12, limbs);
    }

    public override string GetFieldName()
    {
        return StringTable.GetString(928590056);
    }

    public override int GetBitLength()
    {
        return Prime.GetBitLength();
    }

    public override FieldElement Add(FieldElement b)
    {
        var z = BigIntHelper.Create(12);
        FieldArithmetic3.Add(limbs, ((Field384Element)b).limbs, z);
        return new Field384Element(z);
    }

    public override FieldElement Double()
    {
        var z = BigIntHelper.Create(12);
        FieldArithmetic3.Double(limbs, z);
        return new Field384Element(z);
    }

    public override FieldElement Subtract(FieldElement b)
    {
        var z = BigIntHelper.Create(12);
        FieldArithmetic3.Subtract(limbs, ((Field384Element)b).limbs, z);
        return new Field384Element(z);
    }

    public override FieldElement Multiply(FieldElement b)
    {
        var z = BigIntHelper.Create(12);
        FieldArithmetic3.Multiply(limbs, ((Field384Element)b).limbs, z);
        return new Field384Element(z);
    }

    /// <summary>
    /// Computes this / b as this * b^-1: b's inverse is written into z, then z is multiplied by
    /// this element with z as both input and output.
    /// </summary>
    public override FieldElement Divide(FieldElement b)
    {
        var z = BigIntHelper.Create(12);
        FieldArithmetic3.Invert(((Field384Element)b).limbs, z);
        FieldArithmetic3.Multiply(z, limbs, z);
        return new Field384Element(z);
    }

    public override FieldElement Negate()
    {
        var z = BigIntHelper.Create(12);
        FieldArithmetic3.Negate(limbs, z);
        return new Field384Element(z);
    }

    public override FieldElement Squared()
    {
        var z = BigIntHelper.Create(12);
        FieldArithmetic3.Square(limbs, z);
        return new Field384Element(z);
    }

    public override FieldElement Invert()
    {
        var z = BigIntHelper.Create(12);
        FieldArithmetic3.Invert(limbs, z);
        return new Field384Element(z);
    }

    public override FieldElement? SquareRoot()
    {
        var x = limbs;
        // 0 and 1 are their own square roots, so they skip the exponentiation and return this
        // element unchanged.
        if (BigIntHelper.IsZero(12, x) || BigIntHelper.IsOne(12, x))
        {
            return this;
        }

        var t1 = BigIntHelper.Create(12);
        var t2 = BigIntHelper.Create(12);
        var t3 = BigIntHelper.Create(12);
        var t4 = BigIntHelper.Create(12);

        // The squarings and multiplications below raise x to one fixed exponent as an addition
        // chain; t1 to t4 hold intermediate powers that later steps reuse, so the order of the
        // writes matters.
        FieldArithmetic3.Square(x, t1);
        FieldArithmetic3.Multiply(t1, x, t1);

        FieldArithmetic3.SquareN(t1, 2, t2);
        FieldArithmetic3.Multiply(t2, t1, t2);

        FieldArithmetic3.Square(t2, t2);
        FieldArithmetic3.Multiply(t2, x, t2);

        FieldArithmetic3.SquareN(t2, 5, t3);
        FieldArithmetic3.Multiply(t3, t2, t3);

        FieldArithmetic3.SquareN(t3, 5, t4);
        FieldArithmetic3.Multiply(t4, t2, t4);

        FieldArithmetic3.SquareN(t4, 15, t2);
        FieldArithmetic3.Multiply(t2, t4, t2);

        FieldArithmetic3.SquareN(t2, 2, t3);
        FieldArithmetic3.Multiply(t1, t3, t1);

        FieldArithmetic3.SquareN(t3, 28, t3);
        FieldArithmetic3.Multiply(t2, t3, t2);

        FieldArithmetic3.SquareN(t2, 60, t3);
        FieldArithmetic3.Multiply(t3, t2, t3);

        // result is another name for the t2 array, not a copy, so t2 must not be overwritten until
        // result is no longer needed.
        var result = t2;

        FieldArithmetic3.SquareN(t3, 120, result);
        FieldArithmetic3.Multiply(result, t3, result);

        FieldArithmetic3.SquareN(result, 15, result);
        FieldArithmetic3.Multiply(result, t4, result);

        FieldArithmetic3.SquareN(result, 33, result);
        FieldArithmetic3.Multiply(result, t1, result);

        FieldArithmetic3.SquareN(result, 64, result);
        FieldArithmetic3.Multiply(result, x, result);

        // t1 becomes the candidate root, and t2 (the same array as result) receives its square,
        // which is compared with x below.
        FieldArithmetic3.SquareN(result, 30, t1);
        FieldArithmetic3.Square(t1, t2);

        // When the candidate's square differs from x, x has no square root in the field, so null
        // is returned instead of a wrong value.
        if (!BigIntHelper.Equal(12, x, t2))
        {
            return null;
        }

        return new Field384Element(t1);
    }

    public override bool Equals(object? obj)
    {
        return IsEqualToElement(obj as Field384Element);
    }

    public override bool IsEqualTo(FieldElement other)
    {
        return IsEqualToElement(other as Field384Element);
    }

    /// <summary>
    /// Objects of other types arrive here as null through the 'as' casts in Equals and IsEqualTo
    /// and compare unequal.
    /// </summary>
    public bool IsEqualToElement(Field384Element? other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other == null)
        {
            return false;
        }

        return BigIntHelper.Equal(12, limbs, other.limbs);
    }

    /// <summary>
    /// Combines Prime's hash with the hash of all twelve words, so elements that IsEqualToElement
    /// finds equal hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return Prime.GetHashCode() ^ ArrayUtil.ComputeHashCode(limbs, 0, 12);
    }
}
