/*
 * Drives the operator forms that build outgoing documents, plus the operator-form presenter and
 * the number dialog, by reading and writing their private fields and calling their private methods
 * through reflection. The constructor first points Root at the install tree and loads the schema
 * validators from there. It then moves Root to a fresh temporary folder, writes a config whose
 * EDNo range is 100-500, and sets the client UIC and processing date before initialising the
 * sequence. As a result, every form starts its document at number 100 with that author and date.
 * Each test fills controls, calls CheckInput and then GetFields, and inspects the document object
 * that the form exposes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AMS.TextBox;
using beltatra.Cfg;
using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.EnumTypes;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.XmlValidation;
using beltatra.Oper;
using beltatra.Stg;
using beltatra.Stg.File;
using beltatra.Usr;
using cos.Ufebs;
using cos.Ufebs.Serialization;
using obveza.Sign;
using obveza.Ufebs.Enums;
using obveza.Ufebs.Envelope;
using obveza.Ufebs.Handlers.Sign;
using Xunit;

namespace beltatra.Tests
{
	/// <summary>
	/// The collection keeps these tests from running in parallel with other classes that reassign
	/// the static Directories.Root.
	/// </summary>
	[Collection("Directories.Root")]
	public class OperTests
	{
		/// <summary>
		/// Serves both as the client UIC handed to the config and sequence and as the author the
		/// forms are expected to stamp on new documents.
		/// </summary>
		const string Uic = "0123456789";

		public OperTests()
		{
			// The validators are initialised while Root points four folders above the test
			// binaries at the install tree. Only after that is Root switched to a temporary
			// folder, so the config written next never lands in that tree.
			Directories.Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../install"));
			XmlValidators.InitUfebsValidator();
			XmlValidators.InitIsoValidator();
			Directories.Root = Path.Combine(Path.GetTempPath(), "btoper" + Path.GetRandomFileName());
			Directory.CreateDirectory(Directories.Common.Cfg);
			// The range 100-500 is why a new document gets EDNo "100" and why the number dialog
			// offers exactly these bounds.
			File.WriteAllText(Path.Combine(Directories.Common.Cfg, "beltatra.cfg"), "[EdNoRange]\nBELTATRA_ED = 100-500\n");
			beltatraCfg.Init();
			OperatorConfigMapper.ClientInfo.Uic = Uic;
			OperatorConfigMapper.Processing.ProcessingDateAsString = "01.03.2024";
			BeltatraSeq.Init(Uic);
		}

		/// <summary>
		/// Reads an instance field of any visibility. GetField returns null when no such field
		/// exists, so a misspelt name ends in a NullReferenceException rather than an assertion
		/// failure.
		/// </summary>
		internal static object Get(object o, string field) => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		/// <summary>
		/// Looks up non-public instance methods only, so a public method of the same name is not
		/// found here.
		/// </summary>
		internal static object Call(object o, string method, params object[] args) => o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
		/// <summary>
		/// Sets the Text of a control held in a private field, which is how the tests type into the
		/// form.
		/// </summary>
		internal static void Text(object form, string field, string text) => ((Control)Get(form, field)).Text = text;

		[Fact]
		public void Ed501FormRefusesAnEmptyReceiverAndFillsTheOrder()
		{
			// With a null argument the form builds a fresh document that is already numbered from
			// the sequence. The processing date, given as dd.MM.yyyy in the constructor, appears
			// here in ISO yyyy-MM-dd form.
			using (var form = new ED501Form(null))
			{
				var ed = (ED501)form.Document;
				Assert.Equal(new[] { "100", Uic, "2024-03-01" }, new[] { ed.EDNo, ed.EDAuthor, ed.EDDate });
				ed.ProprietoryDocument = Convert.ToBase64String(new byte[] { 1, 2, 3 });
				// Even with a proprietary document present, CheckInput refuses while the actual
				// receiver box is empty. After the box is filled it passes, and GetFields copies
				// the box into ActualReceiver.
				Assert.False((bool)Call(form, "CheckInput"));
				Text(form, "tbActualReceiver", "1234567890");
				Assert.True((bool)Call(form, "CheckInput"));
				Call(form, "GetFields");
				Assert.Equal("1234567890", ed.ActualReceiver);
			}
		}

		/// <summary>Fills the sender and receiver of an ED503 or ED513 form and adds one message row.</summary>
		internal static void FillContainer(BaseEsidForm form, string format, string document)
		{
			Text(form, "cbSWIFTBICSnd", "AAAABBCC");
			Text(form, "UIS", "1111111111");
			Text(form, "cbSWIFTBICRcv", "DDDDEEFF");
			Text(form, "ActualReceiver", "2222222222");
			((ListView)Get(form, "listDocs")).Items.Add(new ListViewItem(new[] { "0001000001", format }) { Tag = document });
			// CheckInput has to pass before GetFields copies the controls into the document.
			// Column 0 of the added row becomes the terminal session number, column 1 the format
			// type, and the row's Tag the payload.
			Assert.True((bool)Call(form, "CheckInput"));
			Call(form, "GetFields");
		}

		[Fact]
		public void Ed503FormPutsTheMtMessagesIntoTheEnvelope()
		{
			using (var form = new ED503Form(null))
			{
				((CheckBox)Get(form, "cbIsNotice")).Checked = true;
				// The UIS box feeds EDAuthor, the ticked notice box gives IsNotice "1", and the
				// single list row gives a container quantity of "1".
				FillContainer(form, "MT103", "{1:F01AAAABBCCAXXX0001000001}{2:I103DDDDEEFFXXXXN}{4:\r\n:20:REF\r\n-}");
				var ed = (ED503)form.Document;
				Assert.Equal(new[] { "1111111111", "AAAABBCC", "DDDDEEFF", "2222222222", "1", "1" },
					new[] { ed.EDAuthor, ed.SenderSWIFTBIC, ed.ReceiverSWIFTBIC, ed.ActualReceiver, ed.SWIFTContainerQuantity, ed.IsNotice });
				Assert.Equal("MT103", ed.SWIFTContainer.Single().FormatType);
			}
		}

		[Fact]
		public void Ed513FormPutsTheIsoMessagesIntoTheContainer()
		{
			using (var form = new ED513Form(null))
			{
				// The base64 text given as the row's Tag is expected back unchanged in
				// ISODocument, next to the row's session number and format.
				FillContainer(form, "pacs.008", Convert.ToBase64String(new byte[] { 60, 97, 47, 62 }));
				var ed = (ED513)form.Document;
				Assert.Equal(new[] { "1111111111", "1" }, new[] { ed.EDAuthor, ed.ISOContainerQuantity });
				Assert.Equal(new[] { "0001000001", "pacs.008", "PGEvPg==" },
					ed.ISOContainer.Select(c => new[] { c.TerminalSessionNum, c.FormatType, c.ISODocument }).Single());
			}
		}

		/// <summary>An item of a scrolled sender list, drawn at the top of the list, is painted where it is.</summary>
		[Fact]
		public void SenderBicItemIsDrawnInItsBounds()
		{
			// Six items are loaded and the last one, index 5, is drawn into a rectangle at the
			// very top of the bitmap. The test passes only if dark pixels appear inside that first
			// item-height band, meaning the item was painted at the bounds it was given rather
			// than offset by its list position.
			foreach (BaseEsidForm form in new BaseEsidForm[] { new ED503Form(null), new ED513Form(null) })
				using (form)
				using (var bitmap = new Bitmap(300, 200))
				using (var g = Graphics.FromImage(bitmap))
				{
					var combo = (ComboBox)Get(form, "cbSWIFTBICSnd");
					combo.Items.Clear();
					for (int i = 0; i < 6; i++)
						combo.Items.Add(new KeyValuePair<string, ItemInfo574>("AAAABBCC" + i, new ItemInfo574 { SWIFTBIC = "AAAABBCC" + i, Name = "BANK" }));
					Call(form, "cbSWIFTBICSnd_DrawItem", combo, new DrawItemEventArgs(g, combo.Font, new Rectangle(0, 0, 300, combo.ItemHeight), 5, DrawItemState.None));
					// Each p walks the band row by row, with x = p % 300 and y = p / 300. With an
					// item height of 15, for example, this checks 4500 pixels over rows 0-14 for
					// brightness below 0.5.
					Assert.Contains(Enumerable.Range(0, 300 * combo.ItemHeight), p => bitmap.GetPixel(p % 300, p / 300).GetBrightness() < 0.5f);
				}
		}

		/// <summary>Return in a choice that lists no type (Send mode, none enabled) closes it with no type.</summary>
		[Fact]
		public void ChoiceWithNoTypeEnabledGivesNoType()
		{
			// Writes a config in Send mode that disables every type in liOutEDcos. Each key is
			// built from the type number with its first character dropped, so the choice form has
			// nothing to list.
			File.WriteAllText(Path.Combine(Directories.Common.Cfg, "beltatra.cfg"), "[Mode]\nBeltatraWorkMode = Send\n[Input]\n"
				+ string.Concat(BeltatraInput.liOutEDcos.Select(t => $"IsEd{t.typeNo.Substring(1)}Enabled = False\n")));
			beltatraCfg.Init();
			// Sets the private static current user to an empty UserInfo, because the choice form
			// reads the user when it is built.
			typeof(BeltatraUsr).GetField("_currentUserInfo", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new UserInfo());
			using (var choice = new EsidChoiceForm())
			{
				Assert.Empty(choice.lvEsidList.Items);
				choice.DialogResult = DialogResult.OK;
				// Calls the Closed handler directly with an OK result. With no row selected,
				// EsidType stays at its zero value.
				Call(choice, "EsidChoiceForm_Closed", choice, EventArgs.Empty);
				Assert.Equal(0, (int)choice.EsidType);
			}
		}

		[Fact]
		public void Ed512FormNeedsAChangeAndTakesItsCounteragentsAndSenders()
		{
			using (var form = new ED512Form(null))
			{
				// CheckInput refuses while there is no change tab. AddNewMod with mode "2" adds
				// the first tab, whose first control is the change part.
				Assert.False((bool)Call(form, "CheckInput"));
				Call(form, "AddNewMod", null, "2");
				var part = (ED512ModPart)((TabControl)Get(form, "tabMods")).TabPages[0].Controls[0];
				((DataGridView)Get(part, "gridAgents")).Rows.Add("1234567890");
				var senders = (DataGridView)Get(part, "gridSenders");
				// An ED514 sender row may carry only one type. With two types listed, CheckInput
				// fails and sets error text on the type cell; once the cell is cut to one type,
				// CheckInput passes.
				senders.Rows.Add("ED514", "AAAABBCC", "2222222222", "DDDDEEFF", "pacs.008, pacs.009");
				Assert.False((bool)Call(form, "CheckInput"));
				Assert.NotEmpty(senders.Rows[0].Cells[4].ErrorText);
				senders.Rows[0].Cells[4].Value = "pacs.008";
				// An ED506 row is accepted without a BIC and with a comma-separated list of types.
				// GetFields splits that list into separate ISOTypeNo entries and places ED514 rows
				// under OURMXSWIFTBIC.
				senders.Rows.Add("ED506", null, "2222222222", "DDDDEEFF", "pacs.008, pacs.009");
				Assert.True((bool)Call(form, "CheckInput"));
				Call(form, "GetFields");
				var change = ((ED512)form.Document).ChangeCOSDirDataInfo.Single();
				Assert.Equal("2", change.DictionUpdateMode);
				Assert.Equal("1234567890", change.Counteragent.Single().UIS);
				Assert.Equal("pacs.008", change.OURMXSWIFTBIC.Single().MXSenderSWIFTBIC.Single().SwiftMxTypeList.SWIFTMXTypeNo);
				Assert.Equal(new[] { "pacs.008", "pacs.009" }, change.SenderISOUIS.Single().ISOTypeList.Select(t => t.ISOTypeNo));
			}
		}

		[Fact]
		public void Ed542FormBuildsTheReferenceOfTheRequestedMessage()
		{
			using (var form = new ED542Form(null))
			{
				// Leading zeros are dropped when the number is copied into EDRefID, so "00125"
				// becomes "125". RepeatReceptInqCode comes out as "1" without any control being
				// set.
				Text(form, "textBoxEDNo", "00125");
				((DateTextBox)Get(form, "textBoxEDDate")).Value = new DateTime(2024, 2, 29);
				Text(form, "textBoxAuthor", "1234567890");
				Assert.True((bool)Call(form, "CheckInput"));
				Call(form, "GetFields");
				var ed = (ED542)form.Document;
				Assert.Equal(new[] { "1", "125", "2024-02-29", "1234567890" },
					new[] { ed.RepeatReceptInqCode, ed.EDRefID.EDNo, ed.EDRefID.EDDate, ed.EDRefID.EDAuthor });
			}
		}

		[Fact]
		public void NewEd540IsValidatedAndStoredSignedAndReadyToSend()
		{
			string dir = Path.Combine(Directories.Root, "key");
			Directory.CreateDirectory(dir);
			// Makes a throwaway self-signed key with the openssl command line and packs it into a
			// password-protected PFX with the legacy algorithms. Standard error is drained before
			// WaitForExit so that a full pipe cannot stall the child process.
			foreach (string args in new[] { $"req -x509 -newkey rsa:2048 -nodes -keyout {dir}/k.pem -out {dir}/c.pem -days 30 -subj /CN=Oper",
				$"pkcs12 -export -legacy -in {dir}/c.pem -inkey {dir}/k.pem -out {dir}/sign.pfx -passout pass:pw" })
				using (var p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardError = true }))
				{
					p.StandardError.ReadToEnd();
					p.WaitForExit();
				}
			ObvezaSign.Init(true, Path.Combine(dir, "sign.pfx"), "pw");
			// The document storage is created in the folder of the storage assembly. The
			// try/finally closes both storage and signing even when an assertion fails.
			BeltatraStg.Create(Path.GetDirectoryName(typeof(StorageFile).Assembly.Location));
			BeltatraStg.InitDocumentStg();
			try
			{
				string id;
				using (var form = new ED540Form(null))
				{
					((RadioButton)Get(form, "rBtn2")).Checked = true;
					((ComboBox)Get(form, "EDTypeNo")).SelectedIndex = 0;
					Text(form, "ArmNo", "01");
					((DateTextBox)Get(form, "Date")).Value = new DateTime(2024, 3, 1);
					// GetFields must run before ValidateEd. StoreDocument then registers the
					// document in the input storage and returns its id.
					Call(form, "GetFields");
					Call(form, "ValidateEd");
					id = OperForm.StoreDocument(form.Document);
				}
				BeltatraStg.Storages.Input.Select(id, out byte[] data, out StorageAttributes record);
				// The stored record is expected to carry the first sequence number, 100, along
				// with the client UIC, Registered state and Gate source.
				Assert.Equal(new object[] { DocTypes.ED540, DocState.Registered, DocSource.Gate, "100", Uic },
					new object[] { record.DocType, record.State, record.Source, record.EDNo, record.EDAuthor });
				// The stored bytes are a signed envelope. Loading it into an envelope whose Object
				// is a MemoryStream yields the document XML, which is then checked against the
				// envelope's KA before being deserialised.
				var envelope = new SigEnvelope { Object = new MemoryStream() };
				envelope.Load(new MemoryStream(data));
				byte[] xml = ((MemoryStream)envelope.Object).ToArray();
				new AuthorizationCodeController().checkKA(xml, envelope.KA);
				var ed = (ED540)new EDSerializer().Deserialize(new StreamReader(new MemoryStream(xml)));
				// The second radio button gives exchange type "2", the first list entry gives
				// "0201", and the ARM number and inquiry date are copied as entered.
				Assert.Equal(new[] { "2", "0201", "01", "2024-03-01" }, new[] { ed.ExchangeTypeCode, ed.EDTypeNo, ed.ARMNo, ed.InquiryDate });
			}
			finally
			{
				BeltatraStg.Done(null);
				ObvezaSign.Done();
			}
		}

		/// <summary>
		/// Plays the operator window for the presenter. Load raises OperFormLoad, which the
		/// presenter is expected to have subscribed to in SetForm; without a subscriber the call
		/// throws. Day records what the presenter last showed.
		/// </summary>
		class Window : IOperForm
		{
			public string Day;
			public event EventHandler OperFormLoad;
			public void SetOperationalDay(string day) => Day = day;
			public void Load() => OperFormLoad(this, EventArgs.Empty);
		}

		[Fact]
		public void PresenterShowsTheDayArmsTheTimerForMidnightAndSwitchesTheDay()
		{
			// In timer mode, loading the window shows the processing date and arms a timer for the
			// day change.
			beltatraCfg.Processing.DayOpeningMode = DayOpeningMode.По_таймеру;
			var window = new Window();
			var presenter = new OperFormPresenter();
			presenter.SetForm(window);
			try
			{
				window.Load();
				Assert.Equal("01.03.2024", window.Day);
				var timer = (Timer)Get(presenter, "_timerodchange");
				// The expected interval runs from now to the next UTC midnight, converted to local
				// time. The timer may be up to a minute short of this or one second over.
				double toMidnight = (DateTime.UtcNow.Date.AddDays(1).ToLocalTime() - DateTime.Now).TotalMilliseconds;
				Assert.InRange(timer.Interval, toMidnight - 60000, toMidnight + 1000);
				// Stopping the timer keeps it from firing during the rest of the test. ChangeDay
				// then updates both the window and the configured processing date.
				timer.Stop();

				presenter.ChangeDay("02.03.2024");
				Assert.Equal("02.03.2024", window.Day);
				Assert.Equal(new DateTime(2024, 3, 2), beltatraCfg.Processing.ProcessingDate);
			}
			finally
			{
				// Clears this private static field back to null once the test is done.
				typeof(OpenDayUtils).GetField(nameof(OpenDayUtils.ReceiveEd574ModeByReglament), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			}
		}

		[Fact]
		public void NumberDialogOffersTheRangeOfTheSequence()
		{
			using (var dialog = new FEdNoFormDialog())
			{
				// The dialog takes its bounds, 100 and 500, from the configured range and shows
				// 100 as the current number.
				var next = (NumericTextBox)Get(dialog, "tbNextNoCOS");
				Assert.Equal(new[] { 100m, 500m }, new[] { next.RangeMin, next.RangeMax });
				Assert.Equal("100", ((TextBox)Get(dialog, "tbCurrNumCOS")).Text);
			}
		}
	}
}
