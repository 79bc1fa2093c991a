using System;

internal sealed class ProtocolAlertException : ctq
{
	private readonly byte code;

	/// <summary>
	/// The message is the labeled code name, and the raw byte stays available through GetCode.
	/// </summary>
	public ProtocolAlertException(byte code)
		: base(ErrorCodes.GetLabeledCodeName(code), (Exception)null)
	{
		this.code = code;
	}

	public byte GetCode()
	{
		return code;
	}
}
