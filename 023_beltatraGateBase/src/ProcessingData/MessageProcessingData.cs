using System.Text;
using cos.Ufebs;
using obveza.Ufebs;
using obveza.Ufebs.Enums;
using obveza.Ufebs.Envelope;

namespace beltatra.Gate.ProcessingData
{
	/// <summary>What a gate knows of a document on its way: source file, reference, signed envelope, record id.</summary>
	public class MessageProcessingData
	{
		public MessageProcessingData(string sourceFilename, DocInfo docInfo, DocSource source)
			: this(sourceFilename, docInfo, source, string.Empty)
		{
		}

		public MessageProcessingData(string sourceFilename, DocInfo docInfo, DocSource source, string workplaceNumber)
		{
			SourceFilename = sourceFilename;
			DocInfo = docInfo;
			Source = source;
			WorkplaceNumber = workplaceNumber;
			EdRefId = new EDRefID { EDAuthor = docInfo.strAuthor, EDDate = docInfo.strDate, EDNo = docInfo.strNumber };
		}

		public string SourceFilename { get; }

		public DocInfo DocInfo { get; }

		public DocSource Source { get; }

		public string WorkplaceNumber { get; }

		public EDRefID EdRefId { get; }

		/// <summary>The id of the stored record, set by Save.</summary>
		public string IdInStorage { get; set; }

		public SigEnvelope SigEnvelope { get; set; }

		public Encoding FinalEncoding { get; set; }
	}
}
