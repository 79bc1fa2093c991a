/*
 * Keeps a server-side snapshot of a session record's origin, version numbers, timeout, interval,
 * flags, expiry and start, end and issue times, together with a UTC time at which the snapshot was
 * updated. FromSession validates a SessionRecord, copies it in and stamps the update time.
 * ToSession rebuilds a Server-mode record from the fields and validates it, and Validate reuses
 * that path before checking that the update time is UTC. Equality and hashing cover every field,
 * including the update time, and Clone copies all fields through the protected constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

internal sealed class TimerState : IEquatable<TimerState>
{
    private AlarmState _origin;
    private int _version;
    private int _major;
    private int _minor;
    private TimeSpan _timeout;
    private TimeSpan _interval;
    private uint _flags;
    private DateTime? _expiry;
    private DateTime _start;
    private DateTime _end;
    private DateTime _issued;
    /// <summary>
    /// _updated is the only field not taken from the session: FromSession sets it and ToSession
    /// leaves it out.
    /// </summary>
    private DateTime _updated;

    /// <summary>
    /// Copies every field one by one and is used by Clone; later setter calls on either object
    /// leave the other's fields unchanged.
    /// </summary>
    protected TimerState(TimerState original)
    {
        _origin = original._origin;
        _version = original._version;
        _major = original._major;
        _minor = original._minor;
        _timeout = original._timeout;
        _interval = original._interval;
        _flags = original._flags;
        _expiry = original._expiry;
        _start = original._start;
        _end = original._end;
        _issued = original._issued;
        _updated = original._updated;
    }

    public TimerState()
    {
        _timeout = TimeSpan.Zero;
        _interval = TimeSpan.Zero;
    }

    /// <summary>
    /// Always typeof(TimerState), and the class is sealed, so this term never makes two instances
    /// unequal; it only seeds the hash.
    /// </summary>
    protected Type ElementType
    {
        get { return typeof(TimerState); }
    }

    public AlarmState GetOrigin()
    {
        return _origin;
    }

    public void SetOrigin(AlarmState value)
    {
        _origin = value;
    }

    public int GetVersion()
    {
        return _version;
    }

    public void SetVersion(int value)
    {
        _version = value;
    }

    public int GetMajor()
    {
        return _major;
    }

    public void SetMajor(int value)
    {
        _major = value;
    }

    public int GetMinor()
    {
        return _minor;
    }

    public void SetMinor(int value)
    {
        _minor = value;
    }

    public TimeSpan GetTimeout()
    {
        return _timeout;
    }

    public void SetTimeout(TimeSpan value)
    {
        _timeout = value;
    }

    public TimeSpan GetInterval()
    {
        return _interval;
    }

    public void SetInterval(TimeSpan value)
    {
        _interval = value;
    }

    public uint GetFlags()
    {
        return _flags;
    }

    public void SetFlags(uint value)
    {
        _flags = value;
    }

    public DateTime? GetExpiry()
    {
        return _expiry;
    }

    public void SetExpiry(DateTime? value)
    {
        _expiry = value;
    }

    public DateTime GetStart()
    {
        return _start;
    }

    public void SetStart(DateTime value)
    {
        _start = value;
    }

    public DateTime GetEnd()
    {
        return _end;
    }

    public void SetEnd(DateTime value)
    {
        _end = value;
    }

    public DateTime GetIssued()
    {
        return _issued;
    }

    public void SetIssued(DateTime value)
    {
        _issued = value;
    }

    public DateTime GetUpdated()
    {
        return _updated;
    }

    public void SetUpdated(DateTime value)
    {
        _updated = value;
    }

    public static TimerState FromSession(SessionRecord session, DateTime updated)
    {
        session.Validate();

        // After session.Validate, checks run in this order: Server mode, then start, end and
        // issued present, then a UTC update time. The first failure throws SessionException, and
        // expiry may stay null.
        if (session.Mode != ConnectionRole.Server)
        {
            throw new SessionException(StringTable.GetString(928716773));
        }
        if (!session.GetStart().HasValue)
        {
            throw new SessionException(StringTable.GetString(928716680));
        }
        if (!session.GetEnd().HasValue)
        {
            throw new SessionException(StringTable.GetString(928716709));
        }
        if (!session.GetIssued().HasValue)
        {
            throw new SessionException(StringTable.GetString(928716353));
        }
        // Only Kind is checked, so a Local or Unspecified time throws even if its value equals a
        // UTC moment.
        if (updated.Kind != DateTimeKind.Utc)
        {
            throw new SessionException(StringTable.GetString(928716412));
        }

        var state = new TimerState();
        state.SetOrigin(session.GetOrigin());
        state.SetVersion(session.GetVersion());
        state.SetMajor(session.GetMajor());
        state.SetMinor(session.GetMinor());
        state.SetTimeout(session.GetTimeout());
        state.SetInterval(session.GetInterval());
        state.SetFlags(session.GetFlags());
        state.SetExpiry(session.GetExpiry());
        // These .Value reads succeed because the HasValue checks above would have thrown
        // otherwise.
        state.SetStart(session.GetStart().Value);
        state.SetEnd(session.GetEnd().Value);
        state.SetIssued(session.GetIssued().Value);
        state.SetUpdated(updated);
        return state;
    }

    public static TimerState FromSession(SessionRecord session)
    {
        // DateTime.UtcNow has Kind Utc, so this overload never fails the update-time check.
        return FromSession(session, DateTime.UtcNow);
    }

    public SessionRecord ToSession()
    {
        // Mode is always Server and start, end and issued are always set, so a record built here
        // passes FromSession's own field checks; FromSession(ToSession()) still stamps a new
        // update time.
        var session = new SessionRecord { Mode = ConnectionRole.Server };
        session.SetOrigin(GetOrigin());
        session.SetVersion(GetVersion());
        session.SetMajor(GetMajor());
        session.SetMinor(GetMinor());
        session.SetTimeout(GetTimeout());
        session.SetInterval(GetInterval());
        session.SetFlags(GetFlags());
        session.SetExpiry(GetExpiry());
        session.SetStart(new DateTime?(GetStart()));
        session.SetEnd(new DateTime?(GetEnd()));
        session.SetIssued(new DateTime?(GetIssued()));
        // Throws from session.Validate if the copied fields do not form a valid record.
        session.Validate();
        return session;
    }

    public void Validate()
    {
        // Called only for the validation inside ToSession; the record it returns is discarded.
        ToSession();

        if (GetUpdated().Kind != DateTimeKind.Utc)
        {
            throw new SessionException(StringTable.GetString(928716412));
        }
    }

    public bool MatchesTime(SessionTimestamp timestamp)
    {
        // Compares only the start time, with a tolerance under one microsecond: a start 0.5
        // microseconds from the timestamp matches, one 2 microseconds away does not. DateTime
        // subtraction ignores Kind.
        return Math.Abs((GetStart() - timestamp.GetTimestamp()).TotalSeconds) < 1e-06;
    }

    public override string ToString()
    {
        var builder = new StringBuilder(StringTable.GetString(928716328));
        builder.Append(StringTable.GetString(928721686));
        // AppendFields always returns true, so a space always comes before the closing brace.
        if (AppendFields(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    protected bool AppendFields(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when too little stack remains, rather than
        // overflowing.
        RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append(StringTable.GetString(928721335));
        // A null origin throws NullReferenceException here.
        builder.Append(GetOrigin().ToString());
        builder.Append(StringTable.GetString(928721015));
        builder.Append(GetVersion().ToString());
        builder.Append(StringTable.GetString(928720900));
        builder.Append(GetMajor().ToString());
        builder.Append(StringTable.GetString(928720940));
        builder.Append(GetMinor().ToString());
        builder.Append(StringTable.GetString(928720951));
        builder.Append(GetTimeout().ToString());
        builder.Append(StringTable.GetString(928721090));
        builder.Append(GetInterval().ToString());
        builder.Append(StringTable.GetString(928721128));
        builder.Append(GetFlags().ToString());
        builder.Append(StringTable.GetString(928721137));
        // A null expiry appends nothing, since Nullable ToString returns an empty string when
        // there is no value.
        builder.Append(GetExpiry().ToString());
        builder.Append(StringTable.GetString(928721043));
        // Dates use DateTime.ToString with the current culture, so the text varies between
        // machines.
        builder.Append(GetStart().ToString());
        builder.Append(StringTable.GetString(928721080));
        builder.Append(GetEnd().ToString());
        builder.Append(StringTable.GetString(928716636));
        builder.Append(GetIssued().ToString());
        builder.Append(StringTable.GetString(928716342));
        builder.Append(GetUpdated().ToString());
        return true;
    }

    public static bool operator !=(TimerState left, TimerState right)
    {
        return !(left == right);
    }

    public static bool operator ==(TimerState left, TimerState right)
    {
        // Covers both nulls and the same instance; a null left with a non-null right returns
        // false, and a null right reaches Equals, which returns false.
        if (ReferenceEquals(left, right))
        {
            return true;
        }
        if (left is null)
        {
            return false;
        }
        return left.Equals(right);
    }

    public override int GetHashCode()
    {
        // Multiply-add over every field in the same order Equals compares them; unchecked lets the
        // products wrap on overflow instead of throwing. Any setter call changes the result.
        const int factor = -1521134295;

        unchecked
        {
            int hash = EqualityComparer<Type>.Default.GetHashCode(ElementType);
            hash = hash * factor + EqualityComparer<AlarmState>.Default.GetHashCode(_origin);
            hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(_version);
            hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(_major);
            hash = hash * factor + EqualityComparer<int>.Default.GetHashCode(_minor);
            hash = hash * factor + EqualityComparer<TimeSpan>.Default.GetHashCode(_timeout);
            hash = hash * factor + EqualityComparer<TimeSpan>.Default.GetHashCode(_interval);
            hash = hash * factor + EqualityComparer<uint>.Default.GetHashCode(_flags);
            hash = hash * factor + EqualityComparer<DateTime?>.Default.GetHashCode(_expiry);
            hash = hash * factor + EqualityComparer<DateTime>.Default.GetHashCode(_start);
            hash = hash * factor + EqualityComparer<DateTime>.Default.GetHashCode(_end);
            hash = hash * factor + EqualityComparer<DateTime>.Default.GetHashCode(_issued);
            hash = hash * factor + EqualityComparer<DateTime>.Default.GetHashCode(_updated);
            return hash;
        }
    }

    public override bool Equals(object obj)
    {
        // A non-TimerState object becomes null through as, so the typed Equals returns false.
        return Equals(obj as TimerState);
    }

    public bool Equals(TimerState other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        if (other is null)
        {
            return false;
        }

        // Includes _updated, so two snapshots of one session taken at different times are unequal.
        return ElementType == other.ElementType
            && EqualityComparer<AlarmState>.Default.Equals(_origin, other._origin)
            && EqualityComparer<int>.Default.Equals(_version, other._version)
            && EqualityComparer<int>.Default.Equals(_major, other._major)
            && EqualityComparer<int>.Default.Equals(_minor, other._minor)
            && EqualityComparer<TimeSpan>.Default.Equals(_timeout, other._timeout)
            && EqualityComparer<TimeSpan>.Default.Equals(_interval, other._interval)
            && EqualityComparer<uint>.Default.Equals(_flags, other._flags)
            && EqualityComparer<DateTime?>.Default.Equals(_expiry, other._expiry)
            && EqualityComparer<DateTime>.Default.Equals(_start, other._start)
            && EqualityComparer<DateTime>.Default.Equals(_end, other._end)
            && EqualityComparer<DateTime>.Default.Equals(_issued, other._issued)
            && EqualityComparer<DateTime>.Default.Equals(_updated, other._updated);
    }

    /// <summary>
    /// The copy starts equal to this instance and has the same hash until either one is changed.
    /// </summary>
    public TimerState Clone()
    {
        return new TimerState(this);
    }
}
