/*
 * Holds a TimerState and derives timing answers from four of its timestamps: a clock skew, an
 * elapsed span, a freshness test and expiry times shifted by the skew. Default starts in the alarm
 * condition, so it never passes IsFresh. Equality and hashing depend only on the held state, and
 * ToString writes out every derived value through AppendDetails.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

internal sealed class TimedSnapshot : IEquatable<TimedSnapshot>
{
	public static readonly TimedSnapshot Default;

	private TimerState state;

	/// <summary>
	/// Every timestamp gets the same instant, so Default has zero skew and zero elapsed span.
	/// </summary>
	static TimedSnapshot()
	{
		DateTime utcNow = DateTime.UtcNow;
		TimerState param = new TimerState();
		param.ilr(AlarmState.AlarmCondition);
		param.imh(utcNow);
		param.imj(utcNow);
		param.iml(utcNow);
		param.imn(utcNow);
		Default = new TimedSnapshot(param);
	}

	public TimedSnapshot(TimerState state)
	{
		this.state = state;
	}

	protected TimedSnapshot(TimedSnapshot original)
	{
		state = original.state;
	}

	protected Type RuntimeType
	{
		get
		{
			return typeof(TimedSnapshot);
		}
	}

	public TimerState GetState()
	{
		return state;
	}

	public void SetState(TimerState state)
	{
		this.state = state;
	}

	/// <summary>
	/// Any single failing check rejects: the alarm condition, an ils() of zero, or ily(), ima() or
	/// the elapsed span above one second. Exactly one second still counts as fresh.
	/// </summary>
	public bool IsFresh()
	{
		if (GetState().ilq() == AlarmState.AlarmCondition)
		{
			return false;
		}
		if (GetState().ils() == 0)
		{
			return false;
		}
		if (GetState().ily().TotalSeconds > 1.0)
		{
			return false;
		}
		if (GetState().ima().TotalSeconds > 1.0)
		{
			return false;
		}
		if (GetElapsedSpan().TotalSeconds > 1.0)
		{
			return false;
		}
		return true;
	}

	public TimeSpan GetClockSkew()
	{
		// Halves the difference of the two intervals, so imi−img of 3 s and imm−imk of 1 s give a
		// skew of 1 s.
		return 0.5 * (GetState().imi() - GetState().img() - (GetState().imm() - GetState().imk()));
	}

	public DateTimeOffset GetUtcExpiry()
	{
		return DateTimeOffset.UtcNow + GetClockSkew();
	}

	public DateTimeOffset GetLocalExpiry()
	{
		return DateTimeOffset.Now + GetClockSkew();
	}

	public TimeSpan GetElapsedSpan()
	{
		// Sums the same two intervals that the skew subtracts, so the example above gives 4 s,
		// which IsFresh would reject.
		return GetState().imi() - GetState().img() + (GetState().imm() - GetState().imk());
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder(StringTable.las(928721669));
		stringBuilder.Append(StringTable.las(928721686));
		// AppendDetails returns true, so a space always comes before the closing brace.
		if (AppendDetails(stringBuilder))
		{
			stringBuilder.Append(' ');
		}
		stringBuilder.Append('}');
		return stringBuilder.ToString();
	}

	protected bool AppendDetails(StringBuilder builder)
	{
		// Throws InsufficientExecutionStackException when too little stack remains, before any
		// text is appended.
		RuntimeHelpers.EnsureSufficientExecutionStack();
		builder.Append(StringTable.las(928721708));
		builder.Append(GetState());
		builder.Append(StringTable.las(928721722));
		StringBuilder stringBuilder = builder;
		bool flag = IsFresh();
		stringBuilder.Append(flag.ToString());
		builder.Append(StringTable.las(928721858));
		StringBuilder stringBuilder2 = builder;
		TimeSpan timeSpan = GetClockSkew();
		stringBuilder2.Append(timeSpan.ToString());
		builder.Append(StringTable.las(928721894));
		builder.Append(GetUtcExpiry().ToString());
		builder.Append(StringTable.las(928721908));
		builder.Append(GetLocalExpiry().ToString());
		builder.Append(StringTable.las(928721797));
		StringBuilder stringBuilder3 = builder;
		timeSpan = GetElapsedSpan();
		stringBuilder3.Append(timeSpan.ToString());
		return true;
	}

	public static bool operator !=(TimedSnapshot left, TimedSnapshot right)
	{
		return !(left == right);
	}

	public static bool operator ==(TimedSnapshot left, TimedSnapshot right)
	{
		if ((object)left == right)
		{
			return true;
		}
		if ((object)left != null)
		{
			return left.Equals(right);
		}
		return false;
	}

	public override int GetHashCode()
	{
		// RuntimeType is the same for every instance, so in practice only the state changes the
		// hash.
		return EqualityComparer<Type>.Default.GetHashCode(RuntimeType) * -1521134295 + EqualityComparer<TimerState>.Default.GetHashCode(state);
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as TimedSnapshot);
	}

	public bool Equals(TimedSnapshot other)
	{
		if ((object)this == other)
		{
			return true;
		}
		if ((object)other != null)
		{
			if (RuntimeType == other.RuntimeType)
			{
				return EqualityComparer<TimerState>.Default.Equals(state, other.state);
			}
			return false;
		}
		return false;
	}

	public TimedSnapshot Copy()
	{
		// The copy starts with the state this instance holds now, and a later SetState on either
		// one does not reassign the other's field.
		return new TimedSnapshot(this);
	}

	public void ExportState(out TimerState param)
	{
		param = GetState();
	}
}
