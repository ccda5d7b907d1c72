using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using AMS.TextBox;
using beltatra.Cfg.ConfigMappers;
using beltatra.Common.Tools;
using beltatra.Common.UI;
using beltatra.Oper.Controls;
using beltatra.Oper.Properties;

namespace beltatra.Oper
{
	/// <summary>A document form laid out in code: rows of caption and field below the number and date.</summary>
	public abstract class CodeEsidForm : BaseEsidForm
	{
		protected readonly Label Number = new Label { AutoSize = true };
		protected readonly Label Date = new Label { AutoSize = true };
		protected readonly ErrorProvider error = new ErrorProvider();
		/// <summary>The rows sit in a plain panel: under Mono an ErrorProvider cannot add its icon to a TableLayoutPanel.</summary>
		private readonly Panel _body = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
		private int _top = 10;

		protected CodeEsidForm()
		{
			Name = GetType().Name;
			error.ContainerControl = this;
			ClientSize = new Size(540, 100);
			Controls.Add(_body);
			_body.BringToFront();
			AddRow(Resources.formNumber, Number);
			AddRow(Resources.formDate, Date);
		}

		/// <summary>A row of a caption and its field; without a caption the field takes the whole width.</summary>
		protected void AddRow(string caption, Control field)
		{
			int left = 12;
			if (caption != null)
			{
				_body.Controls.Add(new Label { Text = caption, AutoSize = true, Location = new Point(left, _top + 3) });
				left = 170;
			}
			else
			{
				field.Dock = DockStyle.None;
				field.Width = _body.ClientSize.Width - 2 * left;
				field.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			}
			field.Location = new Point(left, _top);
			_body.Controls.Add(field);
			_top += field.Height + 8;
			ClientSize = new Size(ClientSize.Width, Math.Max(ClientSize.Height, _top + panelTop.Height + panelBottom.Height + 10));
		}

		protected override void SetFields()
		{
			Number.Text = ed.EDNo;
			Date.Text = DateTime.ParseExact(ed.EDDate, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("dd.MM.yyyy");
		}

		/// <summary>Marks the field with the error and focuses it; always false, so a check can return it.</summary>
		protected bool Refuse(Control field, string text)
		{
			field.Focus();
			error.SetError(field, text);
			return false;
		}
	}

	/// <summary>
	/// A container of messages (ED504, ED506, ED509, ED514) with the checks of ED503Form and ED513Form:
	/// sender and receiver UIS, their SWIFT BICs where the type has them, and the list of messages.
	/// </summary>
	public abstract class ContainerEsidForm : CodeEsidForm
	{
		protected readonly IntegerTextBox UIS = UisBox();
		protected readonly IntegerTextBox ActualReceiver = UisBox();
		protected readonly ComboBox cbSWIFTBICSnd;
		protected readonly ComboBox cbSWIFTBICRcv;
		protected readonly ListView listDocs = new ListView { View = View.Details, FullRowSelect = true, HideSelection = false, Height = 180 };
		protected readonly Label labelListDoc = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
		protected readonly ToolStrip toolStrip1 = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.None, BackColor = Color.Transparent };
		protected readonly ToolStripButton toolStripButtonAdd = new ToolStripButton(Resources.Add);
		protected readonly ToolStripButton toolStripButtonDel = new ToolStripButton(Resources.formDelete) { Enabled = false };
		/// <summary>Set by the derived constructor before Initial.</summary>
		internal Iso20022ListView _listView;
		private readonly int _labelKind;
		private readonly string _emptyListError;

		/// <param name="labelKind">The UpdateDocsCountLabel case of the messages' kind.</param>
		protected ContainerEsidForm(int labelKind, bool withBics, string emptyListError)
		{
			_labelKind = labelKind;
			_emptyListError = emptyListError;
			if (withBics)
			{
				cbSWIFTBICSnd = BicBox(UIS);
				cbSWIFTBICRcv = BicBox(ActualReceiver);
				AddRow(Resources.formSenderBic, cbSWIFTBICSnd);
			}
			AddRow(Resources.formSenderUis, UIS);
			if (withBics)
				AddRow(Resources.formReceiverBic, cbSWIFTBICRcv);
			AddRow(Resources.formReceiverUis, ActualReceiver);
			toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripButtonAdd, toolStripButtonDel });
			AddRow(null, toolStrip1);
			AddRow(null, labelListDoc);
			AddRow(null, listDocs);
			listDocs.Columns.Add(Resources.formSessionNum, 200);
			listDocs.Columns.Add(Resources.formFormatType, 200);

			UIS.TextChanged += (s, e) => error.SetError(UIS, "");
			ActualReceiver.TextChanged += (s, e) => error.SetError(ActualReceiver, "");
			listDocs.SelectedIndexChanged += (s, e) => toolStripButtonDel.Enabled = listDocs.SelectedIndices.Count > 0;
			listDocs.DoubleClick += (s, e) => _listView.ShowDoc(false);
			toolStrip1.ItemClicked += (s, e) =>
			{
				error.SetError(labelListDoc, "");
				if (e.ClickedItem == toolStripButtonAdd)
					_listView.AddFilesFromFilesystem();
				else if (e.ClickedItem == toolStripButtonDel)
					_listView.RemoveFirstSelectedItem();
				UpdateDocsCountLabel(listDocs, labelListDoc, _labelKind);
			};
			Load += (s, e) => UpdateDocsCountLabel(listDocs, labelListDoc, _labelKind);
		}

		private static IntegerTextBox UisBox()
		{
			return new IntegerTextBox { AllowNegative = false, DigitsInGroup = 0, Flags = 0, MaxDecimalPlaces = 0, MaxWholeDigits = 10, Prefix = "",
				RangeMin = 0m, RangeMax = 9999999999m, BorderStyle = BorderStyle.FixedSingle, Width = 120 };
		}

		/// <summary>A SWIFT BIC picker of the directory's entries; a BIC found there fills the UIS field.</summary>
		private ComboBox BicBox(IntegerTextBox uis)
		{
			var box = new ComboBox { AutoCompleteMode = AutoCompleteMode.SuggestAppend, AutoCompleteSource = AutoCompleteSource.ListItems,
				DisplayMember = "key", ValueMember = "value", Sorted = true, Width = 200 };
			foreach (var item in SwiftBic.Instance.itemsSWIFT)
				box.Items.Add(item);
			box.TextChanged += (s, e) =>
			{
				error.SetError(box, "");
				SetUisToField(box, uis);
			};
			box.KeyPress += (s, e) => LetterToUpperCase(e);
			return box;
		}

		/// <summary>The fields every container has, and its messages as {session number, format, message}.</summary>
		protected void ShowContainer(string actualReceiver, string senderBic, string receiverBic, IEnumerable<string[]> messages)
		{
			base.SetFields();
			UIS.Text = ed.EDAuthor;
			ActualReceiver.Text = actualReceiver;
			if (cbSWIFTBICSnd != null)
			{
				cbSWIFTBICSnd.Text = senderBic;
				cbSWIFTBICRcv.Text = receiverBic;
			}
			listDocs.Items.Clear();
			foreach (string[] m in messages)
				listDocs.Items.Add(_listView.GetListViewItem(m[0], m[1], m[2]));
		}

		/// <summary>The rows of the list as {session number, format, message}, as ShowContainer takes them.</summary>
		protected IEnumerable<string[]> Messages
		{
			get { return listDocs.Items.Cast<ListViewItem>().Select(i => new[] { i.SubItems[0].Text, i.SubItems[1].Text, (string)i.Tag }).ToList(); }
		}

		/// <summary>An empty picker is stored as null.</summary>
		protected static string Bic(ComboBox box)
		{
			return box.Text.Length == 0 ? null : box.Text;
		}

		protected override bool CheckInput()
		{
			if (!SoapAddress.IsCorrectlyFormattedUIC(UIS.Text))
				return Refuse(UIS, Resources.ed506InvalidParamValue);
			if (!SoapAddress.IsCorrectlyFormattedUIC(ActualReceiver.Text))
				return Refuse(ActualReceiver, Resources.ed506InvalidParamValue);
			if (listDocs.Items.Count == 0)
			{
				error.SetError(labelListDoc, _emptyListError);
				toolStrip1.Focus();
				toolStripButtonAdd.Select();
				return false;
			}
			if (beltatraCfg.Processing.UseLogicalCheckInp)
			{
				if (SwiftBic.Instance.findUIS(UIS.Text) == null)
				{
					MsgBox.Show(string.Format(Resources.errUnknownAuthor, UIS.Text));
					UIS.Focus();
					return false;
				}
				if (SwiftBic.Instance.findUIS(ActualReceiver.Text) == null)
				{
					MsgBox.Show(string.Format(Resources.errUnknownReceiver, ActualReceiver.Text));
					ActualReceiver.Focus();
					return false;
				}
			}
			return true;
		}
	}
}
