namespace cos.Ufebs
{
	/// <summary>Processing state of a stored document. Canonical names come first (an alias follows its value).</summary>
	public enum DocState
	{
		Created,
		SyntaxChecked,
		GateControlOk,
		Registered,
		StatusReceived,
		SendInToSax,
		ED514Ready,
		InputSendingComplete,
		SendComplete,
		SendError,
		PacketReceived,
		PacketDecoded,
		Received,
		AutomaticAuthorisedAndReceived,
		ServiceOfficeCbOut,
		DS_END = ServiceOfficeCbOut,
		Error
	}
}
