/*
 * Tests the SwiftBic dictionary, loaded from the shipped swift.nsi copied into a temporary root,
 * and its ED574 updates. Also tests EDRefID numbering within a configured range, SoapAddress
 * parsing and SoftwareCheck's detection of a changed file.
 */
using System;
using System.IO;
using beltatra.Cfg;
using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using cos.Ufebs;
using obveza.Tools;
using Xunit;

namespace beltatra.Tests
{
	[Collection("Directories.Root")]
	public class DictionaryTests
	{
		private static string NewRoot()
		{
			Directories.Root = Path.Combine(Path.GetTempPath(), "btdic" + Path.GetRandomFileName());
			Directory.CreateDirectory(Directories.Common.Spr);
			Directory.CreateDirectory(Directories.Common.Cfg);
			string nsi = Path.Combine(Directories.Common.Spr, "swift.nsi");
			// Four levels up from the test output folder sits the repository's install/Spr folder,
			// so the test depends on that layout.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "install", "Spr", "swift.nsi"), nsi);
			return nsi;
		}

		/// <summary>
		/// The strings alternate UIS and BIC, one customer per pair.
		/// </summary>
		private static ED574 Ed574(string mode, string no, params string[] uisBic)
		{
			var ed = new ED574 { DictionMode = mode, EDAuthor = "4525000000", EDDate = "2024-03-04", EDNo = no };
			for (int i = 0; i < uisBic.Length; i += 2)
				ed.CosCustomerInfo.Add(new CosCustomerInfo { UIS = uisBic[i], SWIFTBIC = uisBic[i + 1], Name = "New", Enabled501 = true });
			return ed;
		}

		[Fact]
		public void DictionaryFindsByEveryBicAndUisAndAnswersNullForUnknown()
		{
			NewRoot();
			var dic = new SwiftBic();
			Assert.True(dic.Init());
			// A BIC is found with or without its three-letter branch; findUIS searches the other
			// way, and unknown keys give null.
			Assert.Equal("1000000002", dic.find("BETABYB2").UIS);
			Assert.Equal("1000000002", dic.find("BETABYB2BRX").UIS);
			Assert.Equal("ALFABYB2XXX", dic.findUIS("1000000001").SWIFTBIC);
			Assert.Null(dic.find("NOSUCHBIC"));
			Assert.Null(dic.findUIS("9999999999"));
		}

		[Fact]
		public void Ed574UpdatesAreWrittenToTheFile()
		{
			string nsi = NewRoot();
			var dic = new SwiftBic();
			dic.Init();
			// Mode 2 merges: ALFABYB2 is added to the existing UIS, giving "ALFABYB2XXX,ALFABYB2",
			// EPSIBYB2 is new, GAMMBYB2 stays, and line one becomes author#date#number.
			dic.processED574(Ed574("2", "7", "1000000001", "ALFABYB2", "1000000005", "EPSIBYB2"));
			var reread = new SwiftBic();
			reread.Init();
			Assert.Equal("4525000000#2024-03-04#7", File.ReadAllLines(nsi)[0]);
			Assert.Equal("ALFABYB2XXX,ALFABYB2", reread.findUIS("1000000001").SWIFTBIC);
			Assert.Equal("1000000005", reread.find("EPSIBYB2").UIS);
			Assert.NotNull(reread.find("GAMMBYB2"));

			// Mode 1 replaces everything: the file holds the header and the single new entry, and
			// the same instance no longer finds GAMMBYB2.
			dic.processED574(Ed574("1", "8", "1000000009", "ZETABYB2XXX"));
			Assert.Equal(new[] { "4525000000#2024-03-04#8", "1000000009#ZETABYB2XXX#1#0#New" }, File.ReadAllLines(nsi));
			Assert.Null(dic.find("GAMMBYB2"));
		}

		[Fact]
		public void NumbersStayWithinTheRangeAndNeedAUicAuthor()
		{
			NewRoot();
			// BELTATRA_ED is limited to 5-6.
			File.WriteAllText(Path.Combine(Directories.Common.Cfg, "beltatra.cfg"), "[EdNoRange]\nBELTATRA_ED = 5-6\n");
			beltatraCfg.Init();
			beltatraCfg.ClientInfo.Uic = "0123456789";
			beltatraCfg.Processing.ProcessingDate = new DateTime(2024, 3, 4);
			BeltatraSeq.Init(beltatraCfg.ClientInfo.Uic);
			var ed = new ED599();
			string numbers = "";
			// Three calls give 5, 6 and then 5 again, as the number wraps to the range start after
			// 6.
			for (int i = 0; i < 3; i++)
			{
				BeltatraInput.EDRefID(ed);
				numbers += ed.EDNo;
			}
			Assert.Equal("565", numbers);
			// EDDate comes from the processing date and EDAuthor from the configured Uic.
			Assert.Equal(new[] { "2024-03-04", "0123456789" }, new[] { ed.EDDate, ed.EDAuthor });
			// An author such as "12", which is not a ten-digit UIC, is refused.
			Assert.Throws<ArgumentException>(() => BeltatraInput.EDRefID(ed, "12"));
		}

		[Fact]
		public void SoapAddressParsesGoodAndRefusesBadAddresses()
		{
			// After "uic:" come twelve digits: the first ten are the UIC and the last two the WP
			// number; ToString gives the input back.
			var address = new SoapAddress("uic:012345678901");
			Assert.Equal(new[] { "0123456789", "01", "uic:012345678901" }, new[] { address.UIC, address.WPNumber, address.ToString() });
			Assert.Throws<ArgumentException>(() => new SoapAddress("uic:12345"));
			Assert.Throws<ArgumentException>(() => new SoapAddress("01234X6789", null));
			Assert.Null(SoapAddress.tryParse("0123456789"));
		}

		[Fact]
		public void SoftwareCheckStopsOnAChangedFile()
		{
			NewRoot();
			// hashmap.cfg lists swift.nsi under [Spr] with an empty value.
			File.WriteAllText(Path.Combine(Directories.Common.Cfg, "hashmap.cfg"), "[Spr]\nswift.nsi =\n");
			// Check(true) runs first, and Check(false) then passes on the unchanged file.
			SoftwareCheck.Check(true);
			SoftwareCheck.Check(false);
			// One appended byte must make Check(false) throw.
			File.AppendAllText(Path.Combine(Directories.Common.Spr, "swift.nsi"), "x");
			Assert.Throws<ObvezaApplicationException>(() => SoftwareCheck.Check(false));
		}
	}
}
