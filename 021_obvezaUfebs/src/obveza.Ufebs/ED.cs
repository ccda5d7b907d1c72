using System;
using System.IO;
using obveza.Ufebs.Enums;

namespace obveza.Ufebs
{
	/// <summary>Reference to a document: number, date (yyyy-MM-dd) and author UIS.</summary>
	public class EDRefID
	{
		public string EDNo { get; set; }
		public string EDDate { get; set; }
		public string EDAuthor { get; set; }
	}

	/// <summary>Base of every document; the XML root name is the class name.</summary>
	public abstract class ED : EDRefID
	{
		public string EDReceiver { get; set; }

		public DocTypes edType => Enum.TryParse(GetType().Name, out DocTypes t) ? t : DocTypes.Unknown;

		/// <summary>Decodes a base64 payload to text in the encoding it declares.</summary>
		public string FromBase64ToString(string base64)
		{
			MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64));
			using (StreamReader sr = new StreamReader(ms, BaseDocInquirer.GetStreamEncoding(ms)))
				return sr.ReadToEnd();
		}
	}

	/// <summary>Service and information document (ESID).</summary>
	public abstract class Esid : ED
	{
	}

	public class PartInfo
	{
		public int PartNo { get; set; }
		public int PartQuantity { get; set; }
		public string PartAggregateID { get; set; }
	}
}
