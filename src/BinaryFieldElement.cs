/*
 * Wraps a fixed-width word array as one element of a field whose modulus is the shared static
 * FieldModulus, and implements the FieldElement arithmetic over it. Each operation writes its
 * result into a new buffer from aud.qhe rather than into Words, and wraps that buffer in a new
 * element. Tests and comparisons go through aud helpers on Words. SquareRoot reuses the squaring
 * and multiplication routines in a fixed exponent chain, then checks each candidate root by
 * squaring it.
 */
using System;

internal sealed class BinaryFieldElement : FieldElementBase
{
        public static readonly dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd FieldModulus;
        /// <summary>
        /// Used only by SquareRoot, as the multiplier that turns the first candidate root into the
        /// second when the first does not square back to the input.
        /// </summary>
        private static readonly uint[] SqrtFactor;

        /// <summary>
        /// The uint[] constructor does not copy its array, so an element built that way shares the
        /// array with its caller.
        /// </summary>
        protected internal readonly uint[] Words;

        /// <summary>
        /// The null test runs first, so ajdh and ajbj are never called on null. Any x for which
        /// ajdh() is negative, or ajbj(FieldModulus) is zero or positive, gets an
        /// ArgumentException.
        /// </summary>
        public BinaryFieldElement(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd x)
        {
                if (x == null || x.ajdh() < 0 || x.ajbj(FieldModulus) >= 0)
                        throw new ArgumentException(StringTable.GetString(928591021), StringTable.GetString(928590686));

                this.Words = bnu.unh(x);
        }

        public BinaryFieldElement()
        {
                // Uses the same aud.qhe allocator that every arithmetic method uses for its output
                // buffer.
                this.Words = aud.qhe();
        }

        protected internal BinaryFieldElement(uint[] x)
        {
                this.Words = x;
        }

        public override bool IsZero()
        {
                return aud.qhp(this.Words);
        }

        public override bool IsOne()
        {
                return aud.qhn(this.Words);
        }

        public override bool TestBitZero()
        {
                // True only when aud.qhl(Words, 0) yields exactly 1; any other value gives false.
                return aud.qhl(this.Words, 0) == 1;
        }

        public override dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd ToBigNumber()
        {
                return aud.qif(this.Words);
        }

        public override string GetFieldName()
        {
                return StringTable.GetString(928590675);
        }

        public override int GetBitLength()
        {
                // Depends only on the shared modulus, so every element reports the same length
                // whatever its value.
                return FieldModulus.ajbg();
        }

        public override FieldElement Add(FieldElement b)
        {
                uint[] z = aud.qhe();
                // Because of the cast, a FieldElement of another class throws InvalidCastException
                // instead of mixing representations; Subtract, Multiply and Divide behave the same
                // way.
                bnu.une(this.Words, ((BinaryFieldElement)b).Words, z);
                return new BinaryFieldElement(z);
        }

        public override FieldElement Double()
        {
                uint[] z = aud.qhe();
                bnu.ung(this.Words, z);
                return new BinaryFieldElement(z);
        }

        public override FieldElement Subtract(FieldElement b)
        {
                uint[] z = aud.qhe();
                bnu.unu(this.Words, ((BinaryFieldElement)b).Words, z);
                return new BinaryFieldElement(z);
        }

        public override FieldElement Multiply(FieldElement b)
        {
                uint[] z = aud.qhe();
                bnu.unl(this.Words, ((BinaryFieldElement)b).Words, z);
                return new BinaryFieldElement(z);
        }

        public override FieldElement Divide(FieldElement b)
        {
                uint[] z = aud.qhe();
                // Division is the inverse of b written into z, then z multiplied by this in place,
                // so z is both input and output of bnu.unl.
                bnu.unj(((BinaryFieldElement)b).Words, z);
                bnu.unl(z, this.Words, z);
                return new BinaryFieldElement(z);
        }

        public override FieldElement Negate()
        {
                uint[] z = aud.qhe();
                bnu.unn(this.Words, z);
                return new BinaryFieldElement(z);
        }

        public override FieldElement Squared()
        {
                uint[] z = aud.qhe();
                bnu.uns(this.Words, z);
                return new BinaryFieldElement(z);
        }

        public override FieldElement Invert()
        {
                uint[] z = aud.qhe();
                bnu.unj(this.Words, z);
                return new BinaryFieldElement(z);
        }

        public override FieldElement SquareRoot()
        {
                uint[] x = this.Words;
                // Zero and one are returned unchanged as their own roots, skipping the exponent
                // chain.
                if (aud.qhp(x) || aud.qhn(x))
                        return this;

                // Squared uses uns and Multiply uses unl. Reading unt(a, n, z) as n successive
                // squarings, the chain builds x^3, x^7, x^15, x^127, x^(2^11-1), x^(2^15-1),
                // x^(2^30-1), x^(2^60-1), x^(2^120-1), x^(2^131-1) and finally x^(2^251-1) in t11.
                uint[] t1 = aud.qhe();
                bnu.uns(x, t1); bnu.unl(t1, x, t1);
                // Aliases such as t2 = t1 reuse an array once its old value is no longer read, so
                // later steps overwrite it in place; reordering the steps would read values that
                // were already overwritten.
                uint[] t2 = t1;
                bnu.uns(t1, t2); bnu.unl(t2, x, t2);
                uint[] t3 = aud.qhe();
                bnu.uns(t2, t3); bnu.unl(t3, x, t3);
                uint[] t4 = aud.qhe();
                bnu.unt(t3, 3, t4); bnu.unl(t4, t2, t4);
                uint[] t5 = t2;
                bnu.unt(t4, 4, t5); bnu.unl(t5, t3, t5);
                uint[] t6 = t4;
                bnu.unt(t5, 4, t6); bnu.unl(t6, t3, t6);
                uint[] t7 = t3;
                bnu.unt(t6, 15, t7); bnu.unl(t7, t6, t7);
                uint[] t8 = t6;
                bnu.unt(t7, 30, t8); bnu.unl(t8, t7, t8);
                uint[] t9 = t7;
                bnu.unt(t8, 60, t9); bnu.unl(t9, t8, t9);
                uint[] t10 = t8;
                bnu.unt(t9, 11, t10); bnu.unl(t10, t5, t10);
                uint[] t11 = t5;
                bnu.unt(t10, 120, t11); bnu.unl(t11, t9, t11);

                uint[] r = t11;
                // One more squaring gives r = x^(2^252-2) under the same reading of unt; c then
                // receives r squared for the check against x.
                bnu.uns(r, r);

                uint[] c = t9;
                bnu.uns(r, c);

                // qhj is the same word-array equality used by IsEqualToElement, so r is accepted
                // only when its square equals x exactly.
                if (aud.qhj(x, c))
                {
                        return new BinaryFieldElement(r);
                }

                // The second candidate is r times SqrtFactor, tested the same way.
                bnu.unl(r, SqrtFactor, r);

                bnu.uns(r, c);
                if (aud.qhj(x, c))
                {
                        return new BinaryFieldElement(r);
                }

                // Null, not an exception, signals that neither candidate squares to x, so callers
                // must check the result.
                return null;
        }

        public override bool Equals(object obj)
        {
                // Any object that is not a BinaryFieldElement becomes null through the as cast and
                // compares unequal.
                return IsEqualToElement(obj as BinaryFieldElement);
        }

        public override bool IsEqualTo(FieldElement other)
        {
                return IsEqualToElement(other as BinaryFieldElement);
        }

        public bool IsEqualToElement(BinaryFieldElement other)
        {
                // Reference equality short-circuits. Otherwise only Words is compared, since
                // FieldModulus is shared by all elements.
                if (this == other)
                        return true;
                if (null == other)
                        return false;
                return aud.qhj(Words, other.Words);
        }

        public override int GetHashCode()
        {
                // Hashes only Words entries 0 through 7 and combines them with the modulus hash,
                // which is the same for every element.
                return FieldModulus.GetHashCode() ^ ArrayUtil.zgd(Words, 0, 8);
        }
}
