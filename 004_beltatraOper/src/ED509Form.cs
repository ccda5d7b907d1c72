/*
 * Edits an ED509, a container of ISO 20022 messages laid out like the ED506 form: UIS and SWIFT
 * BICs of sender and receiver, and the message list. It reuses the ED506 empty-list text, parser
 * and size limit, but stores its entries as ED509IsoContainer.
 */
using System.Linq;
using beltatra.Cfg.ConfigMappers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.XmlValidation;
using beltatra.Oper.Controls;
using beltatra.Oper.Properties;
using cos.Ufebs;
using obveza.Ufebs;
using obveza.Ufebs.Enums;

namespace beltatra.Oper
{
	/// <summary>ISO 20022 messages to a receiver, as ED506Form takes them, in the ED509 container (the ED506 size limit).</summary>
	public sealed class ED509Form : ContainerEsidForm
	{
		public ED509Form(Esid esid) : base(1, true, Resources.ed506errEmptyDocList)
		{
			// Same limits as the ED506 form: Ed506MaxSize bounds the size, and 0 leaves the count
			// unchecked.
			_listView = new Iso20022ListView(listDocs, new Ed506IsoAttributesParser(), DocTypes.ED509, Resources.Add, beltatraCfg.Ufebs.Ed506MaxSize, 0);
			Initial(esid);
		}

		protected override void CreateEsid()
		{
			ed = new ED509();
		}

		protected override void SetFields()
		{
			var doc = (ED509)ed;
			ShowContainer(doc.ActualReceiver, doc.SenderSWIFTBIC, doc.ReceiverSWIFTBIC, doc.ISOContainer.Select(c => new[] { c.TerminalSessionNum, c.FormatType, c.ISODocument }));
		}

		protected override void GetFields()
		{
			var doc = (ED509)ed;
			doc.EDAuthor = UIS.Text;
			doc.ActualReceiver = ActualReceiver.Text;
			doc.SenderSWIFTBIC = Bic(cbSWIFTBICSnd);
			doc.ReceiverSWIFTBIC = Bic(cbSWIFTBICRcv);
			// Cleared and refilled from the list's rows, so removed rows leave the document; the
			// quantity is the new count as text, e.g. four rows give "4".
			doc.ISOContainer.Clear();
			doc.ISOContainer.AddRange(Messages.Select(m => new ED509IsoContainer { TerminalSessionNum = m[0], FormatType = m[1], ISODocument = m[2] }));
			doc.ISOContainerQuantity = doc.ISOContainer.Count.ToString();
		}

		protected override void ValidateEd()
		{
			XmlValidators.IsoValidator.ValidateEsid(Document);
		}
	}
}
