using System.IO;
using System.Linq;
using System.Xml.Linq;
using cos.Ufebs;
using cos.Ufebs.Serialization;
using obveza.Logs;
using obveza.Ufebs;
using obveza.Ufebs.Enums;
using beltatra.Common.Tools;
using beltatra.Gate.SAX.Properties;
using beltatra.Stg;

namespace beltatra.Gate.SAX
{
	/// <summary>
	/// A SOAP 1.2 envelope from the client's system: Header/MessageInfo holds the addresses (To, From
	/// as "uic:" addresses), Body the UFEBS document whose reference (author, date, number) it carries.
	/// </summary>
	public class IsolatedUserSoapEnvelopeHelper
	{
		private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
		private readonly IsolatedUserSoapEnvelopeFromUser _envelope;

		public IsolatedUserSoapEnvelopeHelper(IsolatedUserSoapEnvelopeFromUser envelope)
		{
			_envelope = envelope;
			DocInfo = new DocInfo(envelope.RefID);
		}

		public DocInfo DocInfo { get; }

		public StorageAttributes getIncomeAttributes(string srcFile)
		{
			return new StorageAttributes
			{
				FileName = srcFile,
				DocType = DocTypes.SoapEnvelope,
				State = DocState.SyntaxChecked,
				Source = DocSource.AgentSoap,
				EDNo = DocInfo.strNumber,
				EDDate = DocInfo.strDate,
				EDAuthor = DocInfo.strAuthor
			};
		}

		public void saveEnvelopeToFile(string fileName)
		{
			_envelope.Document.Save(fileName);
		}

		public bool existsInStorage(IInputStorageAdapterForGates storage)
		{
			return storage.ExistsEdRefId(DocInfo.strAuthor, DocInfo.strDate, DocInfo.strNumber);
		}

		/// <summary>Addresses the envelope to the configured recipient; with none configured the client's To stays.</summary>
		public void performEnvelope(string to, string gateName)
		{
			if (string.IsNullOrEmpty(to)) return;
			_envelope.MessageInfo.SetElementValue(_envelope.MessageInfo.Name.Namespace + "To", to);
			ObvezaLog.Print(LogMsgTypes.Debug, gateName, string.Format(Resource.gateAgentEnvelopeTo, to));
		}

		public class IsolatedUserSoapEnvelopeFromUser
		{
			/// <summary>Throws GateSaxException when the stream is no such envelope or, with checkSender, when From is not the author's address.</summary>
			public IsolatedUserSoapEnvelopeFromUser(Stream stream, bool checkSender)
			{
				Document = XDocument.Load(stream);
				MessageInfo = Document.Root.Element(Soap + "Header")?.Elements().FirstOrDefault(e => e.Name.LocalName == "MessageInfo");
				XElement body = Document.Root.Element(Soap + "Body")?.Elements().FirstOrDefault();
				if (Document.Root.Name != Soap + "Envelope" || MessageInfo == null || body == null)
					throw new GateSaxException(Resource.gateAgentNotEnvelope);

				RefID = (EDRefID)new EDSerializer().Deserialize(new StringReader(body.ToString()));
				string from = MessageInfo.Elements().FirstOrDefault(e => e.Name.LocalName == "From")?.Value;
				if (checkSender && SoapAddress.tryParse(from)?.UIC != RefID.EDAuthor)
					throw new GateSaxException(string.Format(Resource.gateAgentSenderNotAuthor, from, RefID.EDAuthor));
			}

			public EDRefID RefID { get; }

			internal XDocument Document { get; }

			internal XElement MessageInfo { get; }
		}
	}
}
