using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace cos.Ufebs.SWIFT
{
	/// <summary>Header block of a SWIFT MT message; LT address = BIC8 + terminal code + branch.</summary>
	public abstract class ASwiftHeader
	{
		private readonly string _block;

		protected ASwiftHeader(string block, Match body, int ltGroup)
		{
			_block = block;
			IsCorrect = body.Success;
			if (IsCorrect)
			{
				string lt = body.Groups[ltGroup].Value;
				LTCode8 = lt.Substring(0, 8);
				LTCode11 = LTCode8 + lt.Substring(9, 3);
			}
		}

		public bool IsCorrect { get; }
		public string LTCode8 { get; }
		public string LTCode11 { get; }

		public override string ToString()
		{
			return _block;
		}
	}

	/// <summary>Block 1: application and service id, sender LT address, session and sequence number.</summary>
	public class SwiftHeader1 : ASwiftHeader
	{
		internal static readonly Regex Format = new Regex(@"^\{1:[FAL]\d{2}([A-Z0-9]{12})(\d{4})(\d{6})\}$");

		public SwiftHeader1(string block) : this(block, Format.Match(block)) { }

		private SwiftHeader1(string block, Match m) : base(block, m, 1)
		{
			if (m.Success)
				TerminalSessionNum = m.Groups[2].Value + m.Groups[3].Value;
		}

		/// <summary>Session number (4 digits) and sequence number (6 digits).</summary>
		public string TerminalSessionNum { get; }
	}

	/// <summary>Block 2: input (I, receiver LT address) or output (O, sender LT address from the MIR) and message type.</summary>
	public class SwiftHeader2 : ASwiftHeader
	{
		private static readonly Regex Format = new Regex(@"^\{2:(?:I(\d{3})([A-Z0-9]{12})[A-Z0-9]{0,5}|O(\d{3})\d{10}([A-Z0-9]{12})\d{20}[A-Z]?)\}$");

		public SwiftHeader2(string block) : this(block, Format.Match(block)) { }

		private SwiftHeader2(string block, Match m) : base(block, m, m.Groups[2].Success ? 2 : 4)
		{
			if (m.Success)
			{
				IOID = m.Groups[1].Success ? "I" : "O";
				MsgType = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[3].Value;
			}
		}

		public string IOID { get; }
		public string MsgType { get; }
	}

	/// <summary>SWIFT MT message: text and its header blocks 1 and 2 (null when a block is missing).</summary>
	public class SwiftDocument
	{
		public string Content { get; private set; }
		/// <summary>The message without surrounding control characters and blanks.</summary>
		public string Swift { get; private set; }
		public string ErrorMsg { get; private set; }
		public SwiftHeader1 H1 { get; private set; }
		public SwiftHeader2 H2 { get; private set; }

		public bool Load(Stream stream)
		{
			try
			{
				using (StreamReader sr = new StreamReader(stream, Encoding.GetEncoding(1251), false, 1024, true))
					Content = sr.ReadToEnd();
			}
			catch (Exception ex)
			{
				ErrorMsg = ex.Message;
				return false;
			}
			Swift = Content.Trim('\x01', '\x03', ' ', '\r', '\n', '\t');
			if (Swift.Length == 0)
			{
				ErrorMsg = "empty message";
				return false;
			}
			string b1 = Block(Swift, "{1:", 0);
			H1 = b1 == null ? null : new SwiftHeader1(b1);
			string b2 = Block(Swift, "{2:", b1 == null ? 0 : Swift.IndexOf(b1, StringComparison.Ordinal) + b1.Length);
			H2 = b2 == null ? null : new SwiftHeader2(b2);
			return true;
		}

		private static string Block(string text, string start, int from)
		{
			int i = text.IndexOf(start, from, StringComparison.Ordinal);
			int j = i < 0 ? -1 : text.IndexOf('}', i);
			return j < 0 ? null : text.Substring(i, j - i + 1);
		}

		/// <summary>Puts the number (last 6 digits) as the sequence number of block 1; H1 and Swift then describe the new text.</summary>
		public string GetRenumberedSwift(long no)
		{
			if (H1 == null || !H1.IsCorrect)
				throw new InvalidOperationException("SWIFT block 1 is missing or incorrect");
			string old = H1.ToString();
			H1 = new SwiftHeader1(old.Substring(0, old.Length - 7) + (no % 1000000).ToString("D6") + "}");
			Swift = Swift.Replace(old, H1.ToString());
			return Swift;
		}
	}
}
