/*
 * Data classes for the ED documents, each extending Esid with its own fields as plain text
 * properties; ED501's stream view is the only member with logic. Every collection is a get-only
 * property created empty, so whoever fills a document adds items to the list instead of replacing
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using obveza.Ufebs;

namespace cos.Ufebs
{
	/// <summary>
	/// EDRefID holds the number, date and author of the document referred to, the same fields
	/// DocInfo reads.
	/// </summary>
	public class ED201 : Esid
	{
		public string CtrlCode { get; set; }
		public string CtrlTime { get; set; }
		public string Annotation { get; set; }
		public string ErrorDiagnostic { get; set; }
		public string MsgID { get; set; }
		public EDRefID EDRefID { get; set; }
	}

	public class ED501 : Esid
	{
		public string ActualReceiver { get; set; }
		/// <summary>Base64.</summary>
		public string ProprietoryDocument { get; set; }
		/// <summary>Base64.</summary>
		public string ProprietoryAttachment { get; set; }
		public EDRefID InitialED { get; set; }

		/// <summary>ProprietoryDocument as bytes; setting reads the stream from its position to the end.</summary>
		[XmlIgnore]
		public Stream ProprietoryDocumentStream
		{
			// Each get decodes the Base64 again into a separate MemoryStream at position 0, which
			// the caller owns; a null document gives null, and text that is not Base64 throws
			// FormatException.
			get { return ProprietoryDocument == null ? null : new MemoryStream(Convert.FromBase64String(ProprietoryDocument)); }
			set
			{
				// The source stream is neither rewound nor closed, so bytes before its position
				// are left out: a stream holding 1, 2, 3 read from position 1 stores "AgM=".
				MemoryStream ms = new MemoryStream();
				value.CopyTo(ms);
				ProprietoryDocument = Convert.ToBase64String(ms.ToArray());
			}
		}
	}

	public class ED503 : Esid
	{
		public string ActualReceiver { get; set; }
		public string SenderSWIFTBIC { get; set; }
		public string ReceiverSWIFTBIC { get; set; }
		/// <summary>
		/// Quantities, sums and dates stay as the document's text; nothing here parses them or ties
		/// SWIFTContainerQuantity to the size of SWIFTContainer, so whoever fills the list sets the
		/// count as well.
		/// </summary>
		public string SWIFTContainerQuantity { get; set; }
		public string IsNotice { get; set; }
		public List<SwiftContainer> SWIFTContainer { get; } = new List<SwiftContainer>();
		public EDRefID InitialED { get; set; }
	}

	public class ED504 : Esid
	{
		public string ActualReceiver { get; set; }
		public string TSLCContainerQuantity { get; set; }
		public List<TslcContainer> TSLCContainer { get; } = new List<TslcContainer>();
		public EDRefID InitialED { get; set; }
	}

	public class ED505 : Esid
	{
		public EDRefID EDRefID { get; set; }
		public List<TslcDocCtrlInfo> TSLCDocCtrlInfo { get; } = new List<TslcDocCtrlInfo>();
	}

	public class ED506 : Esid
	{
		public string ActualReceiver { get; set; }
		public string SenderSWIFTBIC { get; set; }
		public string ReceiverSWIFTBIC { get; set; }
		public string ISOContainerQuantity { get; set; }
		public List<IsoContainer> ISOContainer { get; } = new List<IsoContainer>();
		public EDRefID InitialED { get; set; }
	}

	public class ED507 : Esid
	{
		public EDRefID EDRefID { get; set; }
		public string SenderSWIFTBIC { get; set; }
		public List<IsoDocCtrlInfo> ISODocCtrlInfo { get; } = new List<IsoDocCtrlInfo>();
	}

	public class ED508 : Esid
	{
		public EDRefID EDRefID { get; set; }
		public string SenderSWIFTBIC { get; set; }
		public List<SwiftDocCtrlInfo> SWIFTDocCtrlInfo { get; } = new List<SwiftDocCtrlInfo>();
	}

	public class ED509 : Esid
	{
		public string ActualReceiver { get; set; }
		public string SenderSWIFTBIC { get; set; }
		public string ReceiverSWIFTBIC { get; set; }
		public string ISOContainerQuantity { get; set; }
		/// <summary>
		/// ED509 and ED513 each use their own container type instead of ED506's IsoContainer,
		/// although their other fields are the same.
		/// </summary>
		public List<ED509IsoContainer> ISOContainer { get; } = new List<ED509IsoContainer>();
		public EDRefID InitialED { get; set; }
	}

	public class ED510 : Esid
	{
		public string RegisterNo { get; set; }
		public string TotalSum { get; set; }
		/// <summary>
		/// Paid and free service codes go into two separate lists; TotalSum is not computed from
		/// them here.
		/// </summary>
		public List<PayServicesCodeList> PayServicesCodeList { get; } = new List<PayServicesCodeList>();
		public List<FreeServicesCodeList> FreeServicesCodeList { get; } = new List<FreeServicesCodeList>();
	}

	public class ED511 : Esid
	{
		public string ServicesBeginDate { get; set; }
		public string ServicesEndDate { get; set; }
		public string BIC { get; set; }
		public string INN { get; set; }
		public string KPP { get; set; }
		public string PayeePersonalAcc { get; set; }
		public string ChargedSum { get; set; }
		public string PrepaymentSum { get; set; }
		public string OverpaymentSum { get; set; }
		public string ExtraChargeSum { get; set; }
		public string Sum { get; set; }
	}

	public class ED512 : Esid
	{
		public List<ChangeCosDirDataInfo> ChangeCOSDirDataInfo { get; } = new List<ChangeCosDirDataInfo>();
	}

	public class ED513 : Esid
	{
		public string ActualReceiver { get; set; }
		public string SenderSWIFTBIC { get; set; }
		public string ReceiverSWIFTBIC { get; set; }
		public string ISOContainerQuantity { get; set; }
		public List<ED513IsoContainer> ISOContainer { get; } = new List<ED513IsoContainer>();
		public EDRefID InitialED { get; set; }
	}

	public class ED514 : Esid
	{
		public string ActualReceiver { get; set; }
		public string SenderSWIFTBIC { get; set; }
		public string ReceiverSWIFTBIC { get; set; }
		public string SWIFTContainerQuantity { get; set; }
		public string IsNotice { get; set; }
		/// <summary>
		/// Same fields as ED503, but the list holds SwiftMxContainer items under a differently
		/// named property.
		/// </summary>
		public List<SwiftMxContainer> SwiftMxContainer { get; } = new List<SwiftMxContainer>();
		public EDRefID InitialED { get; set; }
	}

	public class ED515 : Esid
	{
		public string SenderSWIFTBIC { get; set; }
		public EDRefID EDRefID { get; set; }
		/// <summary>
		/// Uses the same SwiftDocCtrlInfo item type as ED508.
		/// </summary>
		public List<SwiftDocCtrlInfo> SWIFTDocCtrlInfo { get; } = new List<SwiftDocCtrlInfo>();
	}

	public class ED540 : Esid
	{
		public string ExchangeTypeCode { get; set; }
		public string EDTypeNo { get; set; }
		public string InquiryDate { get; set; }
		public string ARMNo { get; set; }
	}

	public class ED541 : Esid
	{
		public PartInfo PartInfo { get; set; }
		public EDRefID InitialED { get; set; }
		public List<EDRequisiteList> EDRequisiteList { get; } = new List<EDRequisiteList>();
	}

	public class ED542 : Esid
	{
		public string RepeatReceptInqCode { get; set; }
		public string EDTypeNo { get; set; }
		public string ARMNo { get; set; }
		public EDRefID EDRefID { get; set; }
	}

	public class ED573 : Esid
	{
		public string DictionRequest { get; set; }
		public string COSCustomerProperty { get; set; }
	}

	public class ED574 : Esid
	{
		/// <summary>"1": the list replaces the whole directory; otherwise it is added.</summary>
		public string DictionMode { get; set; }
		public List<CosCustomerInfo> CosCustomerInfo { get; } = new List<CosCustomerInfo>();
	}

	public class ED598 : Esid
	{
		public string ActualReceiver { get; set; }
		public string ReceiptDateTime { get; set; }
		public EDRefID EDRefID { get; set; }
		/// <summary>
		/// Two separate references: EDRefID and InitialED can name different documents.
		/// </summary>
		public EDRefID InitialED { get; set; }
	}

	/// <summary>
	/// Adds no members; everything it carries comes from Esid.
	/// </summary>
	public class ED599 : Esid
	{
	}

	public class ED819 : Esid
	{
		/// <summary>
		/// The only field ED819 adds to Esid.
		/// </summary>
		public string FreeText { get; set; }
	}
}
