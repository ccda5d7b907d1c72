/*
 * Tests beltatraCfg. Each test starts in a new temporary root, with or without a seeded
 * beltatra.cfg, and covers: saving and reloading, sections whose keys carry a prefix, encryption
 * of stored credentials, defaults when there is no file, sequence numbers kept in a configured
 * range, and how a value of the wrong type is reported.
 */
using System;
using System.IO;
using beltatra.Cfg;
using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.Constants;
using beltatra.Cfg.EnumTypes;
using beltatra.Cfg.Helpers;
using obveza.Crypto;
using obveza.Tools;
using Xunit;

namespace beltatra.Tests
{
	[Collection("Directories.Root")]
	public class CfgTests
	{
		/// <summary>
		/// Its properties are read with the "svk-" prefix, so Port comes from svk-Port; the "a; b"
		/// value of Hosts is split into an array.
		/// </summary>
		class PrefixedSection : ConfigSection
		{
			protected override string GetSubSectionPrefix() => "svk-";
			public int Port { get; set; }
			public string[] Hosts { get; set; }
		}

		/// <summary>
		/// Returns the beltatra.cfg path either way; with null text no file is written, which the
		/// default-configuration test needs.
		/// </summary>
		static string NewRoot(string beltatraCfgText = null)
		{
			Directories.Root = Path.Combine(Path.GetTempPath(), "btcfg" + Path.GetRandomFileName());
			Directory.CreateDirectory(Directories.Common.Cfg);
			if (beltatraCfgText != null)
				File.WriteAllText(Path.Combine(Directories.Common.Cfg, "beltatra.cfg"), beltatraCfgText);
			return Path.Combine(Directories.Common.Cfg, "beltatra.cfg");
		}

		[Fact]
		public void SavedConfigurationReloadsAndKeepsPrefixedSection()
		{
			// The file says Gate, yet the mode reads as IntegrationAutomaticHandling, and Save
			// writes that enum name back to the file.
			string file = NewRoot("[Mode]\nMode = Gate\n[Exchange]\nsvk-Port = 5000\nsvk-Hosts = a; b\n");
			beltatraCfg.Init();
			Assert.Equal(WorkMode.IntegrationAutomaticHandling, beltatraCfg.Mode);
			beltatraCfg.ClientInfo.ClientList = new[] { "0123456789#Bank" };
			beltatraCfg.Save();

			// The second Init rereads the saved file, which proves that ClientList round-trips.
			beltatraCfg.Init();
			Assert.Equal(new[] { "0123456789#Bank" }, beltatraCfg.ClientInfo.ClientList);
			Assert.Contains("Mode = IntegrationAutomaticHandling", File.ReadAllText(file));
			var exchange = new PrefixedSection();
			// The section is read straight from the file through CfgData, apart from beltatraCfg,
			// which shows that Save kept the svk- keys.
			exchange.Load(CfgData.Load(file), "Exchange");
			Assert.Equal(5000, exchange.Port);
			Assert.Equal(new[] { "a", "b" }, exchange.Hosts);
		}

		[Fact]
		public void StoredCredentialsAreEncryptedInTheFile()
		{
			string file = NewRoot("[Exchange]\nsvk-appPsw = secret\nsvk-Port = 5000\n");
			beltatraCfg.Init();
			AesCryptography.InitForInstallation(CfgConstants.IdFileFullPath, "");
			// EncryptData must report that it changed something; SaveAfterMigration then writes
			// ciphertext, which Decrypt turns back into the original value.
			Assert.True(CryptoHelper.EncryptData(beltatraCfg.PropertyWrapperCollection));
			beltatraCfg.SaveAfterMigration();
			string stored = CfgData.Load(file).Get("Exchange", "svk-appPsw");
			Assert.NotEqual("secret", stored);
			Assert.Equal("secret", CryptoHelper.Decrypt(stored));
		}

		[Fact]
		public void InitOutBuildsDefaultConfiguration()
		{
			string file = NewRoot();
			// Init succeeds without a file, gives a null reason and the Default stage, and derives
			// the own In folder from the root; nothing is written until Save.
			Assert.True(beltatraCfg.Init(out string reason));
			Assert.Null(reason);
			Assert.Equal(ConfigStage.Default, beltatraCfg.Common.Stage);
			Assert.Equal(Path.Combine(Directories.Root, "Exg", "own", "cli"), beltatraCfg.Own.In);
			Assert.False(File.Exists(file));
			beltatraCfg.Save();
			beltatraCfg.Init();
			Assert.Equal(BeltatraWorkMode.Participant, beltatraCfg.BeltatraWorkMode);
		}

		[Fact]
		public void SequencePersistsStaysInRangeAndResetsOnNewDay()
		{
			NewRoot("[EdNoRange]\nBELTATRA_ED = 5-7\n");
			beltatraCfg.Init();
			beltatraCfg.Processing.ProcessingDate = new DateTime(2024, 3, 1);
			BeltatraSeq.Init("0123456789");
			// Each call returns the current number and then advances it inside the 5-7 range: 5,
			// 6, 7.
			Assert.Equal(5, BeltatraSeq.GetCurrentNoWithShift(SequenceType.BELTATRA_ED, "0123456789"));
			Assert.Equal(6, BeltatraSeq.GetCurrentNoWithShift(SequenceType.BELTATRA_ED, "0123456789"));
			Assert.Equal(7, BeltatraSeq.GetCurrentNoWithShift(SequenceType.BELTATRA_ED, "0123456789"));
			Assert.Equal(5, BeltatraSeq.GetCurrentNo(SequenceType.InOutEd));
			// 8 lies beyond the range end of 7 and throws; 7 is accepted and stored under the
			// BELTATRA_ED key of the client's .seq file.
			Assert.Throws<ObvezaException>(() => BeltatraSeq.SetCurrentNo(SequenceType.InOutEd, 8));
			BeltatraSeq.SetCurrentNo(SequenceType.InOutEd, 7);
			string seqFile = Path.Combine(Directories.Common.Cfg, "EdSequence", "0123456789.seq");
			Assert.Equal("7", CfgData.Load(seqFile).Get("Sequence", "BELTATRA_ED"));

			// Moving the processing date on by a day resets the counter to the range start, 5.
			beltatraCfg.Processing.ProcessingDate = new DateTime(2024, 3, 2);
			Assert.Equal(5, BeltatraSeq.GetCurrentNo());
		}

		[Fact]
		public void WrongValueTypeIsReported()
		{
			// "thirty" is not a number, and the error message must name both the section and the
			// key.
			NewRoot("[Signature]\nCertCheckPeriod = thirty\n");
			var error = Assert.Throws<ObvezaException>(() => beltatraCfg.Init());
			Assert.Contains("[Signature] CertCheckPeriod", error.Message);
		}
	}
}
