namespace beltatra.MELNEMEX
{
	/// <summary>
	/// How a job of the journal editor's window runs; kept in the user options as its number.
	/// </summary>
	internal enum BackupMode
	{
		ASK = 0,
		ALWAYS = 1,
		NEVER = 2
	}

	/// <summary>
	/// The kind of dialog DlgPrm belongs to; the window has one kind only, so no member is needed.
	/// </summary>
	internal enum DlgMode
	{
	}
}
