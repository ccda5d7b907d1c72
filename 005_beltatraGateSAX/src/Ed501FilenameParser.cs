using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using cos.Ufebs;
using beltatra.Cfg.EnumTypes;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using beltatra.Gate.SAX.Properties;

namespace beltatra.Gate.SAX
{
	public abstract class AEd501FilenameParserFactory
	{
		/// <summary>The parser for this file name and the workplace number the name carries ("" when none).</summary>
		public abstract AEd501FilenameParser CreateFilenameParser(string filename, out string workplaceNumber);
	}

	/// <summary>
	/// Own-format file names: date#author#receiver#number.any, for example
	/// 20240115#452500000001#4525000001#17.txt: the date yyyyMMdd, the author's UIC followed by an
	/// optional two-digit workplace number, the receiver's UIC and the ED501 number.
	/// </summary>
	public class Ed501FilenameParserFactory : AEd501FilenameParserFactory
	{
		public override AEd501FilenameParser CreateFilenameParser(string filename, out string workplaceNumber)
		{
			string[] parts = AEd501FilenameParser.Split(filename);
			workplaceNumber = parts.Length > 1 && parts[1].Length > SoapAddress.UIC_LENGTH ? parts[1].Substring(SoapAddress.UIC_LENGTH) : string.Empty;
			return new AEd501FilenameParser();
		}
	}

	public class AEd501FilenameParser
	{
		private ED501 _ed501;

		public List<string> ErrorMessages { get; } = new List<string>();

		public string WorkplaceNumber { get; private set; }

		internal static string[] Split(string filename)
		{
			return Path.GetFileNameWithoutExtension(filename).Split('#');
		}

		/// <summary>Reads the name; each failed rule adds its text to ErrorMessages.</summary>
		public bool ParseFilename(string filename, string workplaceNumber)
		{
			ErrorMessages.Clear();
			string[] parts = Split(filename);
			if (parts.Length != 4)
			{
				ErrorMessages.Add(Resource.gateOwnFileNameSeparators);
				return false;
			}

			_ed501 = new ED501();
			if (DateTime.TryParseExact(parts[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
				_ed501.EDDate = date.ToString("yyyy-MM-dd");
			else
				ErrorMessages.Add(string.Format(Resource.gateIsoDateFormat, parts[0]));

			SoapAddress author = SoapAddress.tryParse(SoapAddress.PREFIX + parts[1]);
			if (author == null || author.WPNumber != workplaceNumber)
				ErrorMessages.Add(Resource.gateOwnAuthor);
			else
				_ed501.EDAuthor = author.UIC;

			if (SoapAddress.IsCorrectlyFormattedUIC(parts[2]))
				_ed501.ActualReceiver = parts[2];
			else
				ErrorMessages.Add(Resource.gateOwnReceiver);

			if (long.TryParse(parts[3], out long no) && no >= EdNoRange.GetMin(SequenceType.ED501CA) && no <= EdNoRange.GetMax(SequenceType.ED501CA))
				_ed501.EDNo = parts[3];
			else
				ErrorMessages.Add(Resource.gateIsoMessageNumber);

			WorkplaceNumber = workplaceNumber;
			return ErrorMessages.Count == 0;
		}

		public ED501 CreateEd501()
		{
			return _ed501;
		}
	}
}
