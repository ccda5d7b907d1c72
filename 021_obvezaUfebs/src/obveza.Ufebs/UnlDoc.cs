/*
 * Holds exported records after peeling signed envelopes off each one. For each record, the
 * constructor keeps unwrapping while the bytes are an ED2001 envelope. Each time, the envelope's
 * content becomes the document, the envelope moves to the KA slot, and the envelope from the
 * previous pass moves to the ZK slot. Index 0 is the main document, and item indexes are shifted
 * by one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using cos.Ufebs;
using obveza.Ufebs.Enums;
using obveza.Ufebs.Envelope;

namespace obveza.Ufebs
{
	/// <summary>
	/// Export of stored records: the first is the document, the others its items. A record is a
	/// document, a KA envelope around it, or a ZK envelope around that KA envelope.
	/// </summary>
	public class UnlDoc
	{
		public class UnlDocInfo
		{
			public string strName;
			public string strNumber;
			public string strDate;
			public string strAuthor;
			/// <summary>
			/// KA lengths taken from the envelopes; each stays 0 when that envelope layer is
			/// absent.
			/// </summary>
			public int KALength;
			public int ZKLength;
		}

		private class Part
		{
			public byte[] Doc;
			public byte[] KaEnvelope;
			public byte[] ZkEnvelope;
			public UnlDocInfo Info = new UnlDocInfo();
		}

		private readonly List<Part> _parts = new List<Part>();

		public UnlDoc(string filename, params byte[][] records)
		{
			Filename = filename;
			foreach (byte[] record in records)
				_parts.Add(Unwrap(record));
		}

		public string Filename { get; }

		/// <summary>
		/// With no records passed, _parts is empty and this throws ArgumentOutOfRangeException.
		/// </summary>
		public bool HasStream => _parts[0].Doc.Length > 0;

		public UnlDocInfo DocInfo => _parts[0].Info;

		public UnlDocInfo GetItemInfo(int index)
		{
			// Item 0 is the second record.
			return _parts[index + 1].Info;
		}

		public void Save(string fileName)
		{
			File.WriteAllBytes(fileName, _parts[0].Doc);
		}

		public void SaveKA(string fileName)
		{
			Write(fileName, _parts[0].KaEnvelope);
		}

		public void SaveZK(string fileName)
		{
			Write(fileName, _parts[0].ZkEnvelope);
		}

		public void SaveItemZK(string fileName, int index)
		{
			Write(fileName, _parts[index + 1].ZkEnvelope);
		}

		private static void Write(string fileName, byte[] data)
		{
			// Null when the record had fewer envelope layers than the one asked for.
			if (data == null)
				throw new InvalidOperationException("The document has no such part");
			File.WriteAllBytes(fileName, data);
		}

		private static Part Unwrap(byte[] record)
		{
			Part p = new Part { Doc = record };
			// Trace for a ZK envelope around a KA envelope around an ED503. The first pass keeps
			// the outer bytes as KaEnvelope and exposes the inner envelope as Doc. The second pass
			// moves those outer bytes to ZkEnvelope, keeps the inner envelope as KaEnvelope and
			// exposes the ED503, which ends the loop.
			while (BaseDocInquirer.GetStreamType(new MemoryStream(p.Doc)) == DocTypes.ED2001)
			{
				SigEnvelope env = new SigEnvelope { Object = new MemoryStream() };
				env.Load(new MemoryStream(p.Doc));
				p.ZkEnvelope = p.KaEnvelope;
				p.Info.ZKLength = p.Info.KALength;
				p.KaEnvelope = p.Doc;
				p.Info.KALength = env.KA.Length;
				p.Doc = ((MemoryStream)env.Object).ToArray();
			}
			DocTypes type = BaseDocInquirer.GetStreamType(new MemoryStream(p.Doc));
			p.Info.strName = type.ToString();
			// Number, date and author are read only for ESIDs; other types leave them null.
			if (DocType.IsESID(type))
			{
				DocInfo di = DocInquirer.GetStreamInfo(new MemoryStream(p.Doc));
				p.Info.strNumber = di.strNumber;
				p.Info.strDate = di.strDate;
				p.Info.strAuthor = di.strAuthor;
			}
			return p;
		}
	}
}
