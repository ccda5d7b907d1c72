/*
 * Edits a cos.Ufebs.ED540 on a BaseEsidForm. SetFields copies the object into the controls, and
 * GetFields writes them back. The two radio buttons set the exchange type code to "1" or "2", and
 * each code gives the type combo its own list: outbound for "1" and inbound for "2". nInd1 and
 * nInd2 remember the combo index for each list, so switching back and forth restores the user's
 * earlier pick.
 */
using obveza.Tools.Extensions;

namespace beltatra.Oper;

public class ED540Form : BaseEsidForm
{
	private int nInd1;
	private int nInd2;

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.GroupBox groupBox1;

	private System.Windows.Forms.RadioButton rBtn1;

	private System.Windows.Forms.RadioButton rBtn2;

	private System.Windows.Forms.ComboBox EDTypeNo;

	private System.Windows.Forms.Label label3;

	private AMS.TextBox.IntegerTextBox ArmNo;

	private System.Windows.Forms.Label label4;

	private AMS.TextBox.DateTextBox Date;

	private System.Windows.Forms.Label label2;
	public ED540Form()
	{
		InitializeComponent();
	}

	public ED540Form(obveza.Ufebs.Esid esid) : this()
	{
		Initial(esid);
		Date.ModifyFlags(amsValid, true);
		ArmNo.ModifyFlags(amsFullInput, true);
	}

	protected override void CreateEsid()
	{
		ed = new cos.Ufebs.ED540();
	}

	protected override void SetFields()
	{
		// Both remembered indices start at -1, so the first switch to either list shows no
		// selection.
		nInd1 = (nInd2 = -1);
		if (((cos.Ufebs.ED540)ed).ExchangeTypeCode == "2")
		{
			rBtn2.Checked = true;
			// Setting rBtn2 only raises rBtn1's event if rBtn1 was checked before, so the handler
			// is called directly to make sure the inbound list is loaded.
			rBtn1_CheckedChanged(null, null);
		}
		else
		{
			rBtn1.Checked = true;
		}
		if (((cos.Ufebs.ED540)ed).ARMNo != null)
		{
			ArmNo.Text = ((cos.Ufebs.ED540)ed).ARMNo;
		}
		// Only a four-character code is put into the combo; any other value clears the selection.
		if (((cos.Ufebs.ED540)ed).EDTypeNo != null && ((cos.Ufebs.ED540)ed).EDTypeNo.Length == 4)
		{
			EDTypeNo.SelectedValue = ((cos.Ufebs.ED540)ed).EDTypeNo;
		}
		else
		{
			EDTypeNo.SelectedIndex = -1;
		}
		Date.Value = (((cos.Ufebs.ED540)ed).InquiryDate != null) ? (object)obveza.Tools.Input.StrToDate(((cos.Ufebs.ED540)ed).InquiryDate) : null;
	}

	/// <summary>
	/// Empty controls become null fields. The date is read through Date.Value only when its text is
	/// non-empty.
	/// </summary>
	protected override void GetFields()
	{
		((cos.Ufebs.ED540)ed).ExchangeTypeCode = (rBtn1.Checked ? "1" : "2");
		((cos.Ufebs.ED540)ed).ARMNo = ((ArmNo.Text.Length > 0) ? ArmNo.Text : null);
		((cos.Ufebs.ED540)ed).EDTypeNo = ((EDTypeNo.SelectedIndex != -1) ? ((string)EDTypeNo.SelectedValue) : null);
		((cos.Ufebs.ED540)ed).InquiryDate = ((Date.TextLength > 0) ? ((System.DateTime)Date.Value).ToGostDateString() : null);
	}

	/// <summary>
	/// Rebinding DataSource resets the combo's selection, so callers must restore the index
	/// afterwards.
	/// </summary>
	private void UpdateList()
	{
		System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
		if (rBtn1.Checked)
		{
			arrayList.AddRange(beltatra.Common.Tools.BeltatraInput.liOutEDcos);
		}
		else
		{
			arrayList.AddRange(beltatra.Common.Tools.BeltatraInput.liInEDcos);
		}
		EDTypeNo.DataSource = arrayList;
		EDTypeNo.DisplayMember = "docType";
		EDTypeNo.ValueMember = "typeNo";
	}

	/// <summary>
	/// The DropDownList style allows no typed input, so Delete is the only way to clear the type.
	/// </summary>
	private void EDTypeNo_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		if (e.KeyCode == System.Windows.Forms.Keys.Delete)
		{
			EDTypeNo.SelectedIndex = -1;
		}
	}

	/// <summary>
	/// This runs on both transitions of rBtn1. When rBtn1 becomes checked, the combo still shows
	/// list 2, so its index is saved to nInd2 before the rebuild. For example, pick index 3 on list
	/// 1 and switch to rBtn2: nInd1 becomes 3 and list 2 shows nInd2, which is -1. Switching back
	/// shows index 3 again.
	/// </summary>
	private void rBtn1_CheckedChanged(object sender, System.EventArgs e)
	{
		if (rBtn1.Checked)
		{
			nInd2 = EDTypeNo.SelectedIndex;
		}
		else
		{
			nInd1 = EDTypeNo.SelectedIndex;
		}
		UpdateList();
		EDTypeNo.SelectedIndex = (rBtn1.Checked ? nInd1 : nInd2);
		// Focus follows the checked button, including when the change came from code.
		if (rBtn1.Checked)
		{
			if (!rBtn1.Focused)
			{
				rBtn1.Focus();
			}
		}
		else if (!rBtn2.Focused)
		{
			rBtn2.Focus();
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
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ED540Form));
		groupBox1 = new System.Windows.Forms.GroupBox();
		rBtn1 = new System.Windows.Forms.RadioButton();
		rBtn2 = new System.Windows.Forms.RadioButton();
		EDTypeNo = new System.Windows.Forms.ComboBox();
		label3 = new System.Windows.Forms.Label();
		ArmNo = new AMS.TextBox.IntegerTextBox();
		label4 = new System.Windows.Forms.Label();
		Date = new AMS.TextBox.DateTextBox();
		label2 = new System.Windows.Forms.Label();
		panelTop.SuspendLayout();
		panelBottom.SuspendLayout();
		groupBox1.SuspendLayout();
		SuspendLayout();
		resources.ApplyResources(panelTop, "panelTop");
		resources.ApplyResources(panelBottom, "panelBottom");
		resources.ApplyResources(btnOk, "btnOk");
		resources.ApplyResources(btnClose, "btnClose");
		resources.ApplyResources(btnCancel, "btnCancel");
		resources.ApplyResources(groupBox1, "groupBox1");
		groupBox1.Controls.Add(rBtn1);
		groupBox1.Controls.Add(rBtn2);
		groupBox1.Name = "groupBox1";
		groupBox1.TabStop = false;
		resources.ApplyResources(rBtn1, "rBtn1");
		rBtn1.Name = "rBtn1";
		rBtn1.CheckedChanged += new System.EventHandler(rBtn1_CheckedChanged);
		resources.ApplyResources(rBtn2, "rBtn2");
		rBtn2.Name = "rBtn2";
		resources.ApplyResources(EDTypeNo, "EDTypeNo");
		EDTypeNo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		EDTypeNo.FormattingEnabled = true;
		EDTypeNo.Name = "EDTypeNo";
		EDTypeNo.KeyDown += new System.Windows.Forms.KeyEventHandler(EDTypeNo_KeyDown);
		resources.ApplyResources(label3, "label3");
		label3.Name = "label3";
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
		resources.ApplyResources(label4, "label4");
		label4.Name = "label4";
		Date.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		Date.Flags = 65536;
		resources.ApplyResources(Date, "Date");
		Date.Name = "Date";
		Date.RangeMax = new System.DateTime(3000, 12, 31, 0, 0, 0, System.DateTimeKind.Unspecified);
		Date.RangeMin = new System.DateTime(1990, 1, 1, 0, 0, 0, System.DateTimeKind.Unspecified);
		resources.ApplyResources(label2, "label2");
		label2.Name = "label2";
		AcceptButtonVisible = true;
		resources.ApplyResources(this, "$this");
		Controls.Add(ArmNo);
		Controls.Add(label4);
		Controls.Add(Date);
		Controls.Add(label2);
		Controls.Add(EDTypeNo);
		Controls.Add(label3);
		Controls.Add(groupBox1);
		base.Name = "ED540Form";
		base.Controls.SetChildIndex(panelBottom, 0);
		base.Controls.SetChildIndex(panelTop, 0);
		base.Controls.SetChildIndex(groupBox1, 0);
		base.Controls.SetChildIndex(label3, 0);
		base.Controls.SetChildIndex(EDTypeNo, 0);
		base.Controls.SetChildIndex(label2, 0);
		base.Controls.SetChildIndex(Date, 0);
		base.Controls.SetChildIndex(label4, 0);
		base.Controls.SetChildIndex(ArmNo, 0);
		panelTop.ResumeLayout(false);
		panelBottom.ResumeLayout(false);
		groupBox1.ResumeLayout(false);
		groupBox1.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}
}
