/*
 * Plain data classes for the payloads and control results of exchanged documents. Message
 * containers hold a message text or a base64 payload together with a terminal session number and a
 * format type. Control-info records carry one error list for each message family, and
 * service-register lines describe rendered services. A directory-change block nests its add or
 * delete entries several levels deep. None of these classes has logic of its own. Every list
 * property is get-only and created empty, so it is never null on a new object and is filled with
 * Add rather than replaced.
 */
using System.Collections.Generic;
using obveza.Ufebs;

namespace cos.Ufebs
{
	/// <summary>
	/// Common header of every message container; being abstract, it exists only as part of a
	/// concrete container.
	/// </summary>
	public abstract class AContainer
	{
		public string TerminalSessionNum { get; set; }
		public string FormatType { get; set; }
	}

	/// <summary>SWIFT MT message as plain text.</summary>
	public class SwiftContainer : AContainer
	{
		/// <summary>
		/// Leaves every property null, to be filled through the setters.
		/// </summary>
		public SwiftContainer() { }

		public SwiftContainer(string terminalSessionNum, string formatType, string swiftDocument)
		{
			TerminalSessionNum = terminalSessionNum;
			FormatType = formatType;
			SWIFTDocument = swiftDocument;
		}

		public string SWIFTDocument { get; set; }
	}

	/// <summary>SWIFT MX message as base64 XML.</summary>
	public class SwiftMxContainer : SwiftContainer
	{
		public SwiftMxContainer() { }

		/// <summary>
		/// Adds no members: the MX payload is kept in the inherited SWIFTDocument, and only the
		/// type tells it apart from an MT container.
		/// </summary>
		public SwiftMxContainer(string terminalSessionNum, string formatType, string swiftDocument) : base(terminalSessionNum, formatType, swiftDocument) { }
	}

	/// <summary>TSLC message as base64.</summary>
	public class TslcContainer : AContainer
	{
		/// <summary>
		/// Set only through the setter, since the class has just the implicit parameterless
		/// constructor.
		/// </summary>
		public string TSLCDocument { get; set; }
	}

	/// <summary>ISO 20022 message as base64.</summary>
	public class IsoContainer : AContainer
	{
		public IsoContainer() { }

		public IsoContainer(string terminalSessionNum, string formatType, string isoDocument)
		{
			TerminalSessionNum = terminalSessionNum;
			FormatType = formatType;
			ISODocument = isoDocument;
		}

		public string ISODocument { get; set; }
	}

	/// <summary>
	/// Adds nothing to IsoContainer and has only the parameterless constructor, so its fields come
	/// from the setters.
	/// </summary>
	public class ED509IsoContainer : IsoContainer { }

	public class ED513IsoContainer : IsoContainer
	{
		public ED513IsoContainer() { }

		public ED513IsoContainer(string terminalSessionNum, string formatType, string isoDocument) : base(terminalSessionNum, formatType, isoDocument) { }
	}

	/// <summary>
	/// Control result for one TSLC message: a code and annotation, plus one entry for each reported
	/// error in the list.
	/// </summary>
	public class TslcDocCtrlInfo
	{
		public string TerminalSessionNum { get; set; }
		public string TSLCCtrlCode { get; set; }
		public string Annotation { get; set; }
		/// <summary>
		/// Get-only and initialised empty, so it is never null and is extended with Add.
		/// </summary>
		public List<TslcErrCodeList> TSLCErrCodeList { get; } = new List<TslcErrCodeList>();
	}

	public class TslcErrCodeList
	{
		public string TSLCErrCode { get; set; }
		public string TSLCErrAnnotation { get; set; }
	}

	public class IsoDocCtrlInfo
	{
		public string TerminalSessionNum { get; set; }
		public string ISOCtrlCode { get; set; }
		public string Annotation { get; set; }
		public List<IsoErrCodeList> ISOErrCodeList { get; } = new List<IsoErrCodeList>();
	}

	public class IsoErrCodeList
	{
		public string ISOErrCode { get; set; }
		public string ISOErrAnnotation { get; set; }
	}

	public class SwiftDocCtrlInfo
	{
		public string TerminalSessionNum { get; set; }
		public string SWIFTCtrlCode { get; set; }
		public string Annotation { get; set; }
		public List<SwiftErrCodeList> SWIFTErrCodeList { get; } = new List<SwiftErrCodeList>();
	}

	public class SwiftErrCodeList
	{
		public string SWIFTErrCode { get; set; }
		public string SWIFTErrAnnotation { get; set; }
	}

	/// <summary>
	/// Every value is a string, including the date, quantity and rate, so no parsing or format
	/// check happens in this class.
	/// </summary>
	public class FreeServicesCodeList
	{
		public string ServicesCode { get; set; }
		public string ReceiverSWIFTBIC { get; set; }
		public string ServicesDate { get; set; }
		public string ServicesQuantity { get; set; }
		public string ServicesRate { get; set; }
		public string ARMNo { get; set; }
		public string UIS { get; set; }
	}

	/// <summary>
	/// Same line as a free service, plus a Sum kept as text.
	/// </summary>
	public class PayServicesCodeList : FreeServicesCodeList
	{
		public string Sum { get; set; }
	}

	/// <summary>
	/// Carries EDNo, EDDate and EDAuthor through inheritance and, separately, a second reference in
	/// the EDRefID property; the two are independent values.
	/// </summary>
	public class EDRequisiteList : EDRefID
	{
		public string EDTypeNo { get; set; }
		public string TransportFileName { get; set; }
		public string EDProcessingTime { get; set; }
		public EDRefID EDRefID { get; set; }
	}

	/// <summary>One participant of the service directory (ED574).</summary>
	public class CosCustomerInfo
	{
		public string UIS { get; set; }
		public string Name { get; set; }
		/// <summary>BICs joined with ",".</summary>
		public string SWIFTBIC { get; set; }
		public bool Enabled501 { get; set; }
		public bool Enabled503 { get; set; }
	}

	/// <summary>One change block of ED512: DictionUpdateMode "1" adds, "2" deletes.</summary>
	public class ChangeCosDirDataInfo
	{
		/// <summary>
		/// Each list starts empty, and a block may fill any mix of them.
		/// </summary>
		public string DictionUpdateMode { get; set; }
		public List<Counteragent> Counteragent { get; } = new List<Counteragent>();
		public List<OurSwiftBic> OURSWIFTBIC { get; } = new List<OurSwiftBic>();
		public List<SenderTslcUis> SenderTSLCUIS { get; } = new List<SenderTslcUis>();
		public List<SenderIsoUis> SenderISOUIS { get; } = new List<SenderIsoUis>();
		public List<SenderIsoTsUis> SenderISOTSUIS { get; } = new List<SenderIsoTsUis>();
		public List<SenderIsoCtccrUis> SenderISOCTCCRUIS { get; } = new List<SenderIsoCtccrUis>();
		public List<OurMxSwiftBic> OURMXSWIFTBIC { get; } = new List<OurMxSwiftBic>();
	}

	public class Counteragent
	{
		public string UIS { get; set; }
	}

	/// <summary>
	/// Top of a three-level tree: one own BIC, the senders allowed to it, and each sender's own
	/// list of SWIFT message types.
	/// </summary>
	public class OurSwiftBic
	{
		public string SWIFTBIC { get; set; }
		public List<SenderSwiftBic> SenderSWIFTBIC { get; } = new List<SenderSwiftBic>();
	}

	public class SenderSwiftBic
	{
		public string UIS { get; set; }
		public string SWIFTBIC { get; set; }
		public List<SwiftTypeList> SWIFTTypeList { get; } = new List<SwiftTypeList>();
	}

	public class SwiftTypeList
	{
		public string SWIFTTypeNo { get; set; }
	}

	public class SenderTslcUis
	{
		public string UIS { get; set; }
		public List<TslcTypeList> TSLCTypeList { get; } = new List<TslcTypeList>();
	}

	public class TslcTypeList
	{
		public string TSLCTypeNo { get; set; }
	}

	/// <summary>
	/// UIS and BIC shared by the three ISO sender kinds, which differ only in the name of their
	/// IsoTypeList collection.
	/// </summary>
	public abstract class ASenderIsoUis
	{
		public string UIS { get; set; }
		public string SWIFTBIC { get; set; }
	}

	public class SenderIsoUis : ASenderIsoUis
	{
		public List<IsoTypeList> ISOTypeList { get; } = new List<IsoTypeList>();
	}

	public class SenderIsoTsUis : ASenderIsoUis
	{
		public List<IsoTypeList> ISOTSTypeList { get; } = new List<IsoTypeList>();
	}

	public class SenderIsoCtccrUis : ASenderIsoUis
	{
		public List<IsoTypeList> ISOCTCCRTypeList { get; } = new List<IsoTypeList>();
	}

	public class IsoTypeList
	{
		public string ISOTypeNo { get; set; }
	}

	public class OurMxSwiftBic
	{
		public string SWIFTBIC { get; set; }
		public List<MxSenderSwiftbic> MXSenderSWIFTBIC { get; } = new List<MxSenderSwiftbic>();
	}

	/// <summary>
	/// Unlike SenderSwiftBic, this holds a single type entry rather than a list, and that entry
	/// stays null until set.
	/// </summary>
	public class MxSenderSwiftbic
	{
		public string UIS { get; set; }
		public string SWIFTBIC { get; set; }
		public SwiftMxTypeList SwiftMxTypeList { get; set; }
	}

	public class SwiftMxTypeList
	{
		public string SWIFTMXTypeNo { get; set; }
	}
}
