using System.IO;
using cos.Ufebs.Serialization;
using obveza.Ufebs;

namespace cos.Ufebs
{
	/// <summary>Number, date and author of a document.</summary>
	public class DocInfo
	{
		public DocInfo(EDRefID doc)
		{
			strNumber = doc.EDNo;
			strDate = doc.EDDate;
			strAuthor = doc.EDAuthor;
		}

		public string strNumber { get; }
		public string strDate { get; }
		public string strAuthor { get; }
	}

	public static class DocInquirer
	{
		/// <summary>Reads the document from the start of the stream and leaves the stream at its start.</summary>
		public static DocInfo GetStreamInfo(Stream stream)
		{
			stream.Position = 0;
			try
			{
				using (StreamReader sr = new StreamReader(stream, BaseDocInquirer.GetStreamEncoding(stream), true, 1024, true))
					return new DocInfo((ED)new EDSerializer().Deserialize(sr));
			}
			finally
			{
				stream.Position = 0;
			}
		}
	}
}
