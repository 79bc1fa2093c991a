using System;

/// <summary>
/// Both values stay 0 and false until their setters run.
/// </summary>
public sealed class StreamStateEventArgs : EventArgs
{
	private int value;

	private bool flag;

	public int GetValue()
	{
		return value;
	}

	public void SetValue(int value)
	{
		this.value = value;
	}

	public bool GetFlag()
	{
		return flag;
	}

	public void SetFlag(bool value)
	{
		flag = value;
	}
}
