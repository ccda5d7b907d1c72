/*
 * Edits an ED573 request through two drop-down lists whose item indexes map to codes in parallel
 * arrays. The customer property list is enabled only for the third request. SetFields maps codes
 * to indexes, and GetFields maps them back. GetFields relies on CheckInput having required a
 * property for that request.
 */
using System;
using System.Windows.Forms;
using beltatra.Oper.Properties;
using cos.Ufebs;
using obveza.Ufebs;

namespace beltatra.Oper
{
	/// <summary>
	/// Request of the service customers directory: the whole of it (1), its changes (2) or the customers
	/// with a property (3), which then is required: ED501 (1), SWIFT MT (3) or TSLC (4) exchange.
	/// </summary>
	public sealed class ED573Form : CodeEsidForm
	{
		/// <summary>
		/// Codes by item index of DictionRequest: index 0 gives "1", index 2 gives "3".
		/// </summary>
		private static readonly string[] Requests = { "1", "2", "3" };
		/// <summary>
		/// Property codes by index: 0 gives "1", 1 gives "3", 2 gives "4".
		/// </summary>
		private static readonly string[] CustomerProperties = { "1", "3", "4" };
		private readonly ComboBox DictionRequest = List(Resources.ed573Request1, Resources.ed573Request2, Resources.ed573Request3);
		private readonly ComboBox CustomerProperty = List(Resources.ed573Property1, Resources.ed573Property3, Resources.ed573Property4);

		public ED573Form(Esid esid)
		{
			AddRow(Resources.ed573Request, DictionRequest);
			AddRow(Resources.ed573Property, CustomerProperty);
			DictionRequest.SelectedIndexChanged += (s, e) =>
			{
				CustomerProperty.Enabled = DictionRequest.SelectedIndex == 2;
				// Clears any error mark an earlier refusal left on the property list.
				error.SetError(CustomerProperty, "");
			};
			Initial(esid);
		}

		private static ComboBox List(params string[] items)
		{
			var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 340 };
			box.Items.AddRange(items);
			return box;
		}

		protected override void CreateEsid()
		{
			ed = new ED573 { DictionRequest = "1" };
		}

		protected override void SetFields()
		{
			base.SetFields();
			var doc = (ED573)ed;
			// An unknown or null code gives -1, and Math.Max turns it into the first item, request
			// "1".
			DictionRequest.SelectedIndex = Math.Max(0, Array.IndexOf(Requests, doc.DictionRequest));
			CustomerProperty.Enabled = DictionRequest.SelectedIndex == 2;
			// A null or unknown property gives -1, which leaves nothing selected.
			CustomerProperty.SelectedIndex = Array.IndexOf(CustomerProperties, doc.COSCustomerProperty);
		}

		protected override bool CheckInput()
		{
			if (DictionRequest.SelectedIndex == 2 && CustomerProperty.SelectedIndex < 0)
				return Refuse(CustomerProperty, Resources.ed573errPropertyRequired);
			return true;
		}

		protected override void GetFields()
		{
			var doc = (ED573)ed;
			doc.DictionRequest = Requests[DictionRequest.SelectedIndex];
			// The property is stored only for request "3"; for example, property index 1 gives
			// "3". Other requests store null.
			doc.COSCustomerProperty = DictionRequest.SelectedIndex == 2 ? CustomerProperties[CustomerProperty.SelectedIndex] : null;
		}
	}
}
