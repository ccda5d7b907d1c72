using System.Windows.Forms;
using beltatra.Oper.Properties;
using cos.Ufebs;
using obveza.Ufebs;

namespace beltatra.Oper
{
	/// <summary>ED599 carries the base fields only: the form numbers the message and shows them.</summary>
	public sealed class ED599Form : CodeEsidForm
	{
		private readonly Label Author = new Label { AutoSize = true };

		public ED599Form(Esid esid)
		{
			AddRow(Resources.formSenderUis, Author);
			Initial(esid);
		}

		protected override void CreateEsid()
		{
			ed = new ED599();
		}

		protected override void SetFields()
		{
			base.SetFields();
			Author.Text = ed.EDAuthor;
		}
	}
}
