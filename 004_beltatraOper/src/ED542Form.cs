/*
 * Edits a cos.Ufebs.ED542 whose RepeatReceptInqCode chooses between two modes. With code "1", the
 * reference group (number, date, author) is shown and turned into an EDRefID. With code "3", a
 * type combo bound to the inbound list is shown instead. The constructor loads the combo before
 * Initial, so SetFields can select a stored type in it. CheckInput enforces the fields the chosen
 * mode needs, and GetFields writes back only the fields of that mode.
 */
using obveza.Tools.Extensions;
using beltatra.Cfg.ConfigMappers;
using beltatra.Common.Tools;
using beltatra.Common.UI;

namespace beltatra.Oper;

public class ED542Form : BaseEsidForm
{
	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.GroupBox groupBoxType;

	private System.Windows.Forms.RadioButton rBtn3;

	private System.Windows.Forms.RadioButton rBtn1;

	private AMS.TextBox.IntegerTextBox ArmNo;

	private System.Windows.Forms.Label label1;

	private System.Windows.Forms.GroupBox groupBoxRefId;

	private AMS.TextBox.IntegerTextBox textBoxAuthor;

	private AMS.TextBox.DateTextBox textBoxEDDate;

	public AMS.TextBox.IntegerTextBox textBoxEDNo;

	private System.Windows.Forms.Label label4;

	private System.Windows.Forms.Label label5;

	private System.Windows.Forms.Label label6;

	private System.Windows.Forms.ComboBox cBoxEDTypeNo;

	private System.Windows.Forms.Label label3;

	/// <summary>
	/// Captured from the processing date in CreateEsid. SetFields uses it as the default date in
	/// type mode.
	/// </summary>
	private string _initialEDDate = string.Empty;
	public ED542Form()
	{
		InitializeComponent();
	}

	public ED542Form(obveza.Ufebs.Esid esid) : this()
	{
		LoadListEdTypeNo();
		Initial(esid);
		textBoxEDNo.ModifyFlags(amsValid, true);
		textBoxEDDate.ModifyFlags(amsValid, true);
		textBoxAuthor.ModifyFlags(2565, true);
		ArmNo.ModifyFlags(amsFullInput, true);
		// The radios are set after Initial. Changing rBtn1 fires rBtn1_CheckedChanged, which
		// reapplies the visibility that SetFields set.
		rBtn1.Checked = ((cos.Ufebs.ED542)ed).RepeatReceptInqCode != "3";
		rBtn3.Checked = !rBtn1.Checked;
	}

	protected override void CreateEsid()
	{
		ed = new cos.Ufebs.ED542();
		_initialEDDate = OperatorConfigMapper.Processing.ProcessingDateAsString;
	}

	protected override void SetFields()
	{
		// Any code other than "3", null included, means reference mode, so a new object opens with
		// the reference group shown.
		bool flag = ((cos.Ufebs.ED542)ed).RepeatReceptInqCode != "3";
		groupBoxRefId.Visible = flag;
		label3.Visible = (cBoxEDTypeNo.Visible = !flag);
		if (flag && ((cos.Ufebs.ED542)ed).EDRefID != null)
		{
			textBoxEDNo.Text = ((cos.Ufebs.ED542)ed).EDRefID.EDNo;
			textBoxEDDate.Value = obveza.Tools.Input.StrToDate(((cos.Ufebs.ED542)ed).EDRefID.EDDate);
			textBoxAuthor.Text = ((cos.Ufebs.ED542)ed).EDRefID.EDAuthor;
		}
		else
		{
			textBoxEDNo.Text = string.Empty;
			// In reference mode without a stored reference, the date defaults to the current
			// processing date.
			if (flag)
			{
				textBoxEDDate.Text = OperatorConfigMapper.Processing.ProcessingDateAsString;
			}
			else
			{
				textBoxEDDate.Text = ((!string.IsNullOrEmpty(_initialEDDate)) ? _initialEDDate : string.Empty);
			}
			textBoxAuthor.Text = string.Empty;
		}
		if (((cos.Ufebs.ED542)ed).ARMNo != null)
		{
			ArmNo.Text = ((cos.Ufebs.ED542)ed).ARMNo;
		}
		if (((cos.Ufebs.ED542)ed).EDTypeNo != null && ((cos.Ufebs.ED542)ed).EDTypeNo.Length == 4)
		{
			cBoxEDTypeNo.SelectedValue = ((cos.Ufebs.ED542)ed).EDTypeNo;
		}
		else
		{
			cBoxEDTypeNo.SelectedIndex = -1;
		}
	}

	protected override void GetFields()
	{
		((cos.Ufebs.ED542)ed).RepeatReceptInqCode = (rBtn1.Checked ? "1" : "3");
		((cos.Ufebs.ED542)ed).ARMNo = ((ArmNo.Text.Length > 0) ? ArmNo.Text : null);
		((cos.Ufebs.ED542)ed).EDTypeNo = ((rBtn3.Checked && cBoxEDTypeNo.SelectedIndex != -1) ? ((string)cBoxEDTypeNo.SelectedValue) : null);
		// In reference mode, an EDRefID is built if any field has text. int.Parse removes leading
		// zeros from the number, so "007" is stored as "7".
		if (rBtn1.Checked && (textBoxEDNo.Text.Length > 0 || textBoxEDDate.Text.Length > 0 || textBoxAuthor.Text.Length > 0))
		{
			((cos.Ufebs.ED542)ed).EDRefID = new obveza.Ufebs.EDRefID
			{
				EDNo = int.Parse(textBoxEDNo.Text).ToString(),
				EDAuthor = textBoxAuthor.Text,
				EDDate = ((System.DateTime)textBoxEDDate.Value).ToGostDateString()
			};
		}
		else
		{
			((cos.Ufebs.ED542)ed).EDRefID = null;
		}
	}

	/// <summary>
	/// Both modes share the inbound list; it is never rebuilt after construction.
	/// </summary>
	protected void LoadListEdTypeNo()
	{
		System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
		arrayList.AddRange(beltatra.Common.Tools.BeltatraInput.liInEDcos);
		cBoxEDTypeNo.DataSource = arrayList;
		cBoxEDTypeNo.DisplayMember = "docType";
		cBoxEDTypeNo.ValueMember = "typeNo";
	}

	private void cBoxEDTypeNo_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		if (e.KeyCode == System.Windows.Forms.Keys.Delete)
		{
			((System.Windows.Forms.ComboBox)sender).SelectedIndex = -1;
		}
	}

	/// <summary>
	/// Returns false after showing a message and focusing the first field that is missing. In type
	/// mode a type must be chosen; in reference mode all three reference fields must be filled.
	/// </summary>
	protected override bool CheckInput()
	{
		if (rBtn3.Checked && cBoxEDTypeNo.SelectedIndex == -1)
		{
			MsgBox.Show(Oper.Properties.Resources.ed542errMessTypeNeeded);
			cBoxEDTypeNo.Focus();
			return false;
		}
		if (rBtn1.Checked && (textBoxEDNo.Text.Length == 0 || textBoxEDDate.Text.Length == 0 || textBoxAuthor.Text.Length == 0))
		{
			MsgBox.Show(Oper.Properties.Resources.ed542errEDRefIdFieldsNeeded);
			if (textBoxEDNo.Text.Length == 0)
			{
				textBoxEDNo.Focus();
			}
			else if (textBoxEDDate.Text.Length == 0)
			{
				textBoxEDDate.Focus();
			}
			else if (textBoxAuthor.Text.Length == 0)
			{
				textBoxAuthor.Focus();
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only rBtn1 is wired. Both radios sit in one group, so this handler runs whenever either one
	/// is selected.
	/// </summary>
	private void rBtn1_CheckedChanged(object sender, System.EventArgs e)
	{
		label3.Visible = (cBoxEDTypeNo.Visible = rBtn3.Checked);
		groupBoxRefId.Visible = rBtn1.Checked;
	}

	/// <summary>
	/// When the combo is entered in type mode, its list opens at once.
	/// </summary>
	private void cBoxEDTypeNo_Enter(object sender, System.EventArgs e)
	{
		if (rBtn3.Checked && !cBoxEDTypeNo.DroppedDown && !cBoxEDTypeNo.Focused)
		{
			cBoxEDTypeNo.DroppedDown = true;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	protected void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ED542Form));
		groupBoxType = new System.Windows.Forms.GroupBox();
		rBtn3 = new System.Windows.Forms.RadioButton();
		rBtn1 = new System.Windows.Forms.RadioButton();
		ArmNo = new AMS.TextBox.IntegerTextBox();
		label1 = new System.Windows.Forms.Label();
		groupBoxRefId = new System.Windows.Forms.GroupBox();
		textBoxAuthor = new AMS.TextBox.IntegerTextBox();
		textBoxEDDate = new AMS.TextBox.DateTextBox();
		textBoxEDNo = new AMS.TextBox.IntegerTextBox();
		label4 = new System.Windows.Forms.Label();
		label5 = new System.Windows.Forms.Label();
		label6 = new System.Windows.Forms.Label();
		cBoxEDTypeNo = new System.Windows.Forms.ComboBox();
		label3 = new System.Windows.Forms.Label();
		panelTop.SuspendLayout();
		panelBottom.SuspendLayout();
		groupBoxType.SuspendLayout();
		groupBoxRefId.SuspendLayout();
		SuspendLayout();
		resources.ApplyResources(panelTop, "panelTop");
		resources.ApplyResources(panelBottom, "panelBottom");
		resources.ApplyResources(btnOk, "btnOk");
		resources.ApplyResources(btnClose, "btnClose");
		resources.ApplyResources(btnCancel, "btnCancel");
		resources.ApplyResources(groupBoxType, "groupBoxType");
		groupBoxType.Controls.Add(rBtn3);
		groupBoxType.Controls.Add(rBtn1);
		groupBoxType.Name = "groupBoxType";
		groupBoxType.TabStop = false;
		resources.ApplyResources(rBtn3, "rBtn3");
		rBtn3.Name = "rBtn3";
		resources.ApplyResources(rBtn1, "rBtn1");
		rBtn1.Name = "rBtn1";
		rBtn1.CheckedChanged += new System.EventHandler(rBtn1_CheckedChanged);
		ArmNo.AllowNegative = false;
		ArmNo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		ArmNo.DigitsInGroup = 0;
		ArmNo.Flags = 65536;
		resources.ApplyResources(ArmNo, "ArmNo");
		ArmNo.MaxDecimalPlaces = 0;
		ArmNo.MaxWholeDigits = 2;
		ArmNo.Name = "ArmNo";
		ArmNo.Prefix = "";
		ArmNo.RangeMax = new decimal(new int[4] { 99, 0, 0, 0 });
		ArmNo.RangeMin = new decimal(new int[4]);
		resources.ApplyResources(label1, "label1");
		label1.Name = "label1";
		resources.ApplyResources(groupBoxRefId, "groupBoxRefId");
		groupBoxRefId.Controls.Add(textBoxAuthor);
		groupBoxRefId.Controls.Add(textBoxEDDate);
		groupBoxRefId.Controls.Add(textBoxEDNo);
		groupBoxRefId.Controls.Add(label4);
		groupBoxRefId.Controls.Add(label5);
		groupBoxRefId.Controls.Add(label6);
		groupBoxRefId.Name = "groupBoxRefId";
		groupBoxRefId.TabStop = false;
		textBoxAuthor.AllowNegative = false;
		textBoxAuthor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		textBoxAuthor.DigitsInGroup = 0;
		textBoxAuthor.Flags = 65536;
		resources.ApplyResources(textBoxAuthor, "textBoxAuthor");
		textBoxAuthor.MaxDecimalPlaces = 0;
		textBoxAuthor.MaxWholeDigits = 10;
		textBoxAuthor.Name = "textBoxAuthor";
		textBoxAuthor.Prefix = "";
		textBoxAuthor.RangeMax = new decimal(new int[4] { 1410065407, 2, 0, 0 });
		textBoxAuthor.RangeMin = new decimal(new int[4]);
		textBoxEDDate.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		textBoxEDDate.Flags = 65536;
		resources.ApplyResources(textBoxEDDate, "textBoxEDDate");
		textBoxEDDate.Name = "textBoxEDDate";
		textBoxEDDate.RangeMax = new System.DateTime(3000, 12, 31, 0, 0, 0, System.DateTimeKind.Unspecified);
		textBoxEDDate.RangeMin = new System.DateTime(1990, 1, 1, 0, 0, 0, System.DateTimeKind.Unspecified);
		textBoxEDNo.AllowNegative = false;
		textBoxEDNo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		textBoxEDNo.DigitsInGroup = 0;
		textBoxEDNo.Flags = 65536;
		resources.ApplyResources(textBoxEDNo, "textBoxEDNo");
		textBoxEDNo.MaxDecimalPlaces = 0;
		textBoxEDNo.MaxWholeDigits = 9;
		textBoxEDNo.Name = "textBoxEDNo";
		textBoxEDNo.Prefix = "";
		textBoxEDNo.RangeMax = new decimal(new int[4] { 999999999, 0, 0, 0 });
		textBoxEDNo.RangeMin = new decimal(new int[4] { 1, 0, 0, 0 });
		resources.ApplyResources(label4, "label4");
		label4.Name = "label4";
		resources.ApplyResources(label5, "label5");
		label5.Name = "label5";
		resources.ApplyResources(label6, "label6");
		label6.Name = "label6";
		resources.ApplyResources(cBoxEDTypeNo, "cBoxEDTypeNo");
		cBoxEDTypeNo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		cBoxEDTypeNo.FormattingEnabled = true;
		cBoxEDTypeNo.Name = "cBoxEDTypeNo";
		cBoxEDTypeNo.Enter += new System.EventHandler(cBoxEDTypeNo_Enter);
		cBoxEDTypeNo.KeyDown += new System.Windows.Forms.KeyEventHandler(cBoxEDTypeNo_KeyDown);
		resources.ApplyResources(label3, "label3");
		label3.Name = "label3";
		AcceptButtonVisible = true;
		resources.ApplyResources(this, "$this");
		Controls.Add(cBoxEDTypeNo);
		Controls.Add(label3);
		Controls.Add(groupBoxRefId);
		Controls.Add(ArmNo);
		Controls.Add(label1);
		Controls.Add(groupBoxType);
		base.Name = "ED542Form";
		base.Controls.SetChildIndex(panelBottom, 0);
		base.Controls.SetChildIndex(panelTop, 0);
		base.Controls.SetChildIndex(groupBoxType, 0);
		base.Controls.SetChildIndex(label1, 0);
		base.Controls.SetChildIndex(ArmNo, 0);
		base.Controls.SetChildIndex(groupBoxRefId, 0);
		base.Controls.SetChildIndex(label3, 0);
		base.Controls.SetChildIndex(cBoxEDTypeNo, 0);
		panelTop.ResumeLayout(false);
		panelBottom.ResumeLayout(false);
		groupBoxType.ResumeLayout(false);
		groupBoxType.PerformLayout();
		groupBoxRefId.ResumeLayout(false);
		groupBoxRefId.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}
}
