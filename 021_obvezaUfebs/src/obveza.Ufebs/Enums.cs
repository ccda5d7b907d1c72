namespace obveza.Ufebs.Enums
{
	/// <summary>Document type; the value of an ED type is its ED number. No aliases: names are shown and stored, and Mono may name a shared value by either member.</summary>
	public enum DocTypes
	{
		Unknown = 0,
		ED201 = 201,
		ED501 = 501,
		ED503 = 503,
		ED504 = 504,
		ED505 = 505,
		ED506 = 506,
		ED507 = 507,
		ED508 = 508,
		ED509 = 509,
		ED510 = 510,
		ED511 = 511,
		ED512 = 512,
		ED513 = 513,
		ED514 = 514,
		ED515 = 515,
		ED540 = 540,
		ED541 = 541,
		ED542 = 542,
		ED573 = 573,
		ED574 = 574,
		ED598 = 598,
		ED599 = 599,
		ED819 = 819,
		ED2001 = 2001,
		SoapEnvelope = 10001,
		TicketSend,
		TicketReceive,
		TicketAccept,
		Swift,
		dtSwiftMXORF,
		dtISOMessage
	}

	public enum DocSource
	{
		Internal,
		BELTATRA,
		AgentSoap,
		Gate,
		WorkstationGate,
		Swift,
		OBVEZA,
		InternalProgramModule,
		dsFile
	}
}
