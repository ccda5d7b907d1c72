/*
 * Tests shared WinForms pieces in a temporary root: DocBrowser paging and saving of reports,
 * StgControl listing, sorting and filtering a file storage, ErrorBox parsing of exceptions,
 * PartsHandler gathering multi-part documents, MsgBox default buttons, GradientPanel painting and
 * the WinToolTip owner. A modal dialog is answered by a Forms Timer, whose Tick runs on the
 * message loop the dialog itself pumps, so the blocked call can return.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using beltatra.Cfg.Helpers;
using beltatra.Common.UI;
using beltatra.Common.UI.ExtendedControls;
using beltatra.Common.UI.StgCtrl;
using beltatra.Stg;
using beltatra.Stg.File;
using obveza.Tools;
using Xunit;

namespace beltatra.Tests
{
	[Collection("Directories.Root")]
	public class CommonUiTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own root.
		/// </summary>
		readonly string _root = Path.Combine(Path.GetTempPath(), "btui" + Path.GetRandomFileName());

		/// <summary>
		/// Builds a StorageFile with the named columns in a subfolder of _root and calls Init
		/// before returning it.
		/// </summary>
		StorageFile Storage(string nick, params string[] columns)
		{
			var sd = new StorageDescription { NickName = nick, Directory = Path.Combine(_root, nick) };
			foreach (string c in columns)
				sd.ColumnDescriptions.Add(new ColumnDescription { Name = c });
			var stg = new StorageFile(sd);
			stg.Init();
			return stg;
		}

		[Fact]
		public void ReportFragmentsArePagedAndSaved()
		{
			Directory.CreateDirectory(_root);
			string report = Path.Combine(_root, "r.xml");
			File.WriteAllText(report, "<report><header><parameters><media>A4</media></parameters></header><data>"
				+ "<fragment id=\"1\" amount=\"1\"><![CDATA[$newPage\nfirst\n  longest line\n]]></fragment>"
				+ "<fragment id=\"2\" amount=\"1\"><![CDATA[$newPage\nsecond\n]]></fragment><![CDATA[\ntable\n]]></data></report>");
			// The two fragments and the trailing text become three pages: the $newPage marker and
			// empty lines are dropped, MaximalString is the longest line, and "first" / "  longest
			// line" form page one.
			DocBrowser.ShowReport(report, false, false);
			Assert.Equal(3, DocBrowser.arrCount);
			Assert.Equal(new[] { "first", "  longest line" }, (string[])DocBrowser.arrStrRep[0]);
			Assert.Equal("  longest line", DocBrowser.MaximalString);
			Assert.False(DocBrowser.frg);
			string text = Path.Combine(_root, "r.txt");
			DocBrowser.SaveArrReports(text, DocBrowser.arrStrRep);
			// Pages are saved with a form feed between them and CRLF line ends; the Replace makes
			// the comparison independent of the platform's NewLine.
			Assert.Equal("first\r\n  longest line\r\n\fsecond\r\n\ftable\r\n", File.ReadAllText(text).Replace(Environment.NewLine, "\r\n"));
		}

		[Fact]
		public void StgControlListsFiltersAndSortsAStorage()
		{
			var stg = Storage("acp", "EDNo", "EDDate");
			foreach (string no in new[] { "10", "2", "1" })
				stg.Insert(new byte[0], new StorageAttributes { EDNo = no, EDDate = "2024-03-0" + no.Length });
			int loads = 0;
			var control = new StgControl();
			control.OnDataLoaded += s => loads++;
			control.Storage = stg;
			var list = control.Controls.OfType<ListView>().Single();
			_ = list.Handle; // Mono keeps a selection only once the list has its window
			Func<string[]> numbers = () => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
			Assert.Equal(new[] { "EDNo", "EDDate" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
			// OnColumnClick is protected, so a header click is simulated by reflection; the first
			// click sorts numerically ("1","2","10", not text order "1","10","2"), the second
			// reverses it.
			MethodInfo click = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);
			click.Invoke(list, new object[] { new ColumnClickEventArgs(0) });
			Assert.Equal(new[] { "1", "2", "10" }, numbers());
			click.Invoke(list, new object[] { new ColumnClickEventArgs(0) });
			Assert.Equal(new[] { "10", "2", "1" }, numbers());
			// The selection set before filtering must still be reported after SetFilter.
			control.SelectedKeys = new[] { stg.Find(null)[0] };
			var filter = new FilterAttributes();
			filter.Add(StorageAttribute.EDDate, AttributeType.Date, new Filter("2024-03-02"));
			control.SetFilter(filter);
			Assert.Equal(new[] { "10" }, numbers());
			Assert.Equal(new[] { stg.Find(null)[0] }, control.SelectedKeys);
			Assert.Equal(4, loads);
		}

		[Fact]
		public void ParseExceptionJoinsMessagesAndAdvisesOnUnexpectedFaults()
		{
			// For an ObvezaException the messages of outer and inner exceptions are joined by
			// NewLine, and there is no advice.
			ErrorBox.ParseException(new ObvezaException("outer", new IOException("inner")), out string full, out string whatToDo);
			Assert.Equal("outer" + Environment.NewLine + "inner", full);
			Assert.Equal("", whatToDo);
			// An unexpected exception type gets advice that names the type.
			ErrorBox.ParseException(new IOException("disk"), out full, out whatToDo);
			Assert.Contains("IOException", whatToDo);
		}

		[Fact]
		public void PartsAreGatheredFromAcceptedAndChecked()
		{
			Directories.Root = _root;
			BeltatraStg.Done(null);
			BeltatraStg.Create(Path.GetDirectoryName(typeof(StorageFile).Assembly.Location));
			IStorageForGui accept = BeltatraStg.Storages.Accept;
			accept.Init();
			// Inserts an empty document with EDNo 5 and the given PartInfo text, and returns its
			// id; series A has parts 1 to 3, series B lacks 2.
			Func<string, string> part = info =>
			{
				var a = new StorageAttributes { EDNo = "5" };
				a[StorageAttribute.PartInfo] = info;
				return accept.Insert(new byte[0], a);
			};
			string whole = part("");
			string first = part("2;3;A");
			part("1;3;A");
			part("3;3;A");
			part("1;3;B");
			part("3;3;B");
			// A document with empty PartInfo has no parts.
			Assert.Empty(PartsHandler.GetAllParts(accept, whole, false));
			Assert.Equal(new[] { 1, 2, 3 }, PartsHandler.GetAllParts(accept, first, false).Select(p => p.Number));
			int boxes = 0;
			// For the incomplete B series, GetAllParts shows one MsgBox and returns nothing; the
			// timer closes that box so the call can return, and counts it.
			var timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) => Application.OpenForms.OfType<MsgBox>().ToList().ForEach(f => { boxes++; f.Close(); });
			timer.Start();
			Assert.Empty(PartsHandler.GetAllParts(accept, accept.Find(null).Last(), false));
			timer.Stop();
			Assert.Equal(1, boxes);
			BeltatraStg.Done(null);
		}

		[Fact]
		public void YesNoCancelBoxFocusesTheChosenDefaultButton()
		{
			// Clicks whichever button has focus in every open MsgBox; with default buttons 1, 2
			// and 3 the answers are Yes, No and Cancel, which proves the chosen default gets
			// focus.
			var timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) => Application.OpenForms.OfType<MsgBox>().ToList().ForEach(f => ((Button)f.ActiveControl).PerformClick());
			timer.Start();
			var answers = new[] { MessageBoxDefaultButton.Button1, MessageBoxDefaultButton.Button2, MessageBoxDefaultButton.Button3 }
				.Select(b => MsgBox.Show("text", "caption", MessageBoxButtons.YesNoCancel, MessageBoxIcon.None, b)).ToArray();
			timer.Stop();
			Assert.Equal(new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }, answers);
		}

		[Fact]
		public void GradientPanelFillsItsBackground()
		{
			using (var panel = new GradientPanel { Dock = DockStyle.Top, Size = new Size(100, 40) })
			using (var bitmap = new Bitmap(100, 40))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				// OnPaint is called by reflection onto a bitmap; the centre must be opaque, and
				// the top and bottom pixels must differ, which shows a vertical gradient.
				typeof(GradientPanel).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(panel, new object[] { new PaintEventArgs(g, panel.ClientRectangle) });
				Assert.Equal(255, bitmap.GetPixel(50, 20).A);
				Assert.NotEqual(bitmap.GetPixel(50, 2), bitmap.GetPixel(50, 37));
			}
		}

		[Fact]
		public void ToolTipSurvivesItsOwnerBeingCleared()
		{
			// WinToolTip is not public, so it is found by name, and its static methods are invoked
			// with a null target.
			Type tip = typeof(MsgBox).Assembly.GetType("beltatra.Common.UI.WinToolTip");
			using (var owner = new Form())
			{
				tip.GetMethod("SetOwner").Invoke(null, new object[] { owner });
				// Xvfb has no window manager to activate the owner, so its Activated is raised here.
				typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { EventArgs.Empty });
				// After the owner was activated it is cleared, and HideTip must then run without
				// throwing; the test has no asserts besides that.
				tip.GetMethod("SetOwner").Invoke(null, new object[] { null });
				tip.GetMethod("HideTip").Invoke(null, new object[0]);
			}
		}
	}
}
