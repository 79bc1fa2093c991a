/*
 * Keyed hash key object that stores a key value given at construction, along with the algorithm
 * name and parameters passed to the base class. Equality and hashing combine the stored key with
 * the base state. Two instances are equal only if their keys are equal and the base comparison svb
 * also succeeds. The hash code XORs both hashes so that equal instances hash alike.
 */
using System;

/// <summary>
/// Keyed hash key that holds its key value directly.
/// </summary>
internal sealed class DirectKey : KeyedHashBase
{
    #region Fields

    private readonly dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd key;

    #endregion

    #region Constructor

    /// <summary>
    /// The obsolete constructor uses a fixed algorithm name from the string table in place of one
    /// supplied by the caller.
    /// </summary>
    [Obsolete("Use version with explicit 'algorithm' parameter")]
    public DirectKey(dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd key, Identifier parameters)
        : base(StringTable.GetString(928646319), true, parameters)
    {
        // Every constructor stores the result of suz().twc(key), not the argument itself.
        this.key = suz().twc(key);
    }

    public DirectKey(string algorithm, dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd key, MacAlgorithmId parameters)
        : base(algorithm, true, parameters)
    {
        this.key = suz().twc(key);
    }

    public DirectKey(string algorithm, dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd key, Identifier parameters)
        : base(algorithm, true, parameters)
    {
        this.key = suz().twc(key);
    }

    #endregion

    #region Members

    public dje_zGTBUR68AGEY6VZA652VGZZZUT65XCKZQP929XB2B_ejd GetKey()
    {
        return key;
    }

    public override bool Equals(object obj)
    {
        // A reference check comes first, so an instance compared with itself skips the key
        // comparison.
        if (obj == (object)this)
        {
            return true;
        }
        DirectKey other = obj as DirectKey;
        if (other == null)
        {
            return false;
        }
        return IsEqualTo(other);
    }

    protected bool IsEqualTo(DirectKey other)
    {
        if (!key.Equals((object)other.key))
        {
            return false;
        }
        return svb(other);
    }

    public override int GetHashCode()
    {
        return key.GetHashCode() ^ base.GetHashCode();
    }

    #endregion
}
