/*
 * Event data with a process id and a running flag, set and read through methods; the defaults are
 * 0 and false.
 */
using System;

public sealed class StreamStateEventArgs : EventArgs
{
	private int processId;

	private bool running;

	public int GetProcessId()
	{
		return processId;
	}

	public void SetProcessId(int value)
	{
		processId = value;
	}

	public bool IsRunning()
	{
		return running;
	}

	public void SetRunning(bool value)
	{
		running = value;
	}
}
