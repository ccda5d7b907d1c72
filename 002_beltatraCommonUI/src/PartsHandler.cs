/*
 * Collects and validates the parts of a document that is split into numbered parts. GetAllParts
 * reads the part id of the document at the given key, gathers every document in the Accept storage
 * with that part id and sorts them by Number. TestArrayList then checks document type and
 * duplicate numbers, and through CheckQuantityAndOrder and EqualPartQuantity it checks the
 * declared part count and numbering. A failing check shows a message and makes GetAllParts return
 * an empty array. The bError flag chooses between an ErrorBox logged as an error and a warning
 * MsgBox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using obveza.Logs;
using beltatra.Common.Tools;
using beltatra.Common.UI.Properties;
using beltatra.Stg;
using beltatra.Stg.defs;


namespace beltatra.Common.UI
{
    public static class PartsHandler
    {
		public static PartialEdDescriptor[] GetAllParts(IStorageForGui stg, string key, bool bError)
        {
            // Empty result shared by every failure path; callers get an empty array, never null.
            PartialEdDescriptor[] tmp = new PartialEdDescriptor[0];

            if (key == null) return tmp;

            PartialEdDescriptor partIfo = new PartialEdDescriptor(stg, key);
            // A document without a part id is not partial, so there is nothing to collect.
            if (String.IsNullOrEmpty(partIfo.PartId)) return tmp;

            // The stg argument is used only to read this starting document; the parts themselves
            // always come from the Accept storage.
            PartialEdDescriptor[] partIfoObjects = GetOrderedParts(partIfo.PartId);
            return (partIfoObjects.Length > 0 && TestArrayList(partIfo, partIfoObjects, bError)) ? partIfoObjects : tmp;
        }
        

        private static PartialEdDescriptor[] GetOrderedParts(string partID)
        {
			// Sorting puts parts with equal Number next to each other, which the neighbour-based
			// duplicate check in TestArrayList relies on.
			var orderedArray = from i in GetKeysPartInfo(partID, BeltatraStg.Storages.Accept)
                                        orderby i.Number
                                        select i;

            return orderedArray.ToArray();
        }
		private static List<PartialEdDescriptor> GetKeysPartInfo(string partID, IStorageForGui stg)
        {
            List<PartialEdDescriptor> array = new List<PartialEdDescriptor>();

			// Every key returned by Find(null) becomes a descriptor, kept only when its PartId is
			// ordinally equal to partID, so each stored document is examined.
			foreach (String key in stg.Find(null))
            {
                PartialEdDescriptor partIfo = new PartialEdDescriptor(stg, key);

                if (partIfo.PartId == partID)
                {
                    array.Add(partIfo);
                }
            }

            return array;
        }

        private static bool TestArrayList(PartialEdDescriptor partInfo, 
                                          PartialEdDescriptor[] partInfoObjects, bool bError)
        {
            // Each part's DocType is compared with the starting document's; the first mismatch is
            // reported and ends validation.
            foreach (PartialEdDescriptor pInfo in partInfoObjects)
            {
                /*сравнивание типов документов*/
                if (partInfo.DocType != pInfo.DocType)
                {
                    if (bError) ErrorBox.Show(
                             Resources.stgCntrlReportFromPartsCaption, 
                             String.Format(Resources.stgCntrlPartsTypeMismatchText1, partInfo.EDNo), LogMsgTypes.Error, true);
                    else MsgBox.Show(String.Format(
                             Resources.stgCntrlPartsTypeMismatchText1, partInfo.EDNo), 
                             Resources.stgCntrlReportFromPartsCaption, 
                             MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            /* проверка дублирования частей */
            for (int i = 1; i < partInfoObjects.Length; i++)
            {
                // Because the array is sorted, comparing neighbours finds any repeated number;
                // e.g. 1, 2, 2, 3 fails at i = 2.
                if (partInfoObjects[i-1].Number == partInfoObjects[i].Number)
                {
                    if (bError) ErrorBox.Show(
                             Resources.stgCntrlReportFromPartsCaption, 
                             Resources.stgCntrlDuplicatedPartsText, LogMsgTypes.Error, true);
                    else MsgBox.Show(String.Format(
                             Resources.stgCntrlReportPartsDuplicationError, partInfo.EDNo), 
                              Resources.stgCntrlReportFromPartsCaption, 
                              MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            if (!CheckQuantityAndOrder(partInfo, partInfoObjects, bError))
                return false;
            
            return true;
        }

        private static bool CheckQuantityAndOrder(PartialEdDescriptor partInfo, 
                                                  PartialEdDescriptor[] partInfoObjects, bool bError)
        {
            // First, every part must declare the same Quantity as the starting document.
            if (!EqualPartQuantity(partInfoObjects, partInfo.Quantity, bError))
                return false;

            // Quantity is a string, so the part count is compared as text; on a match the set is
            // accepted without checking the numbering.
            if (partInfo.Quantity == partInfoObjects.Length.ToString()) 
                return true;

            bool bEqual = true;
            // Empty-bodied loop checking that numbers run 1, 2, 3 in order: parts[i] is read
            // before ++i, so each step compares the i-th part with i + 1. Example: numbers 1, 2, 4
            // pass 1 == 1 and 2 == 2, then 4 == 3 sets bEqual false and ends the loop.
            for (int i = 0; bEqual && (i < partInfoObjects.Length); bEqual = partInfoObjects[i].Number == (++i)) ;

            // Parts numbered from 1 without gaps but fewer than declared are still returned; a
            // warning is shown only when bError is set.
            if (bEqual)
            {
                if (bError)
                {
                    /* предлагать ли выполнение отчета */
                    MsgBox.Show(String.Format(Resources.stgCntrlWrongNumberOfPartsError1, 
                                              partInfoObjects.Length, partInfo.Quantity) +
                                Resources.stgCntrlReportIsNotFullWarning,
                                Resources.stgCntrlReportFromPartsCaption,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return true;
            }

            // Reached when the count differs from Quantity and the numbering has a gap or does not
            // start at 1; the set is rejected.
            if (bError) ErrorBox.Show(Resources.stgCntrlReportFromPartsCaption,
                                       String.Format(Resources.stgCntrlWrongNumberOfPartsError1,
                                                     partInfoObjects.Length, partInfo.Quantity) +
                                       "\n" + Resources.stgCntrlNoReportWarning, LogMsgTypes.Error, true);
            else
            {
                MsgBox.Show(String.Format(Resources.stgCntrlWrongNumberOfPartsError1,
                                                         partInfoObjects.Length, partInfo.Quantity) +
                                           String.Format(Resources.stgCntrlNoReportWarning1, partInfo.EDNo),
                                           Resources.stgCntrlReportFromPartsCaption,
                                           MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return false;
        }

        private static bool EqualPartQuantity(PartialEdDescriptor[] partInfoObjects, 
                                              string PartQuantity, bool bError)
        {
            /* проверка соответствия количества частей документа */
            foreach (PartialEdDescriptor pInfo in partInfoObjects)
            {
                // The first part whose Quantity differs is reported with its own quantity, its
                // EDNo and the expected value.
                if (pInfo.Quantity != PartQuantity)
                {
                    if (bError) ErrorBox.Show(Resources.stgCntrlReportFromPartsCaption,
                                               String.Format(Resources.stgCntrlWrongNumberOfPartsError2,
                                                             pInfo.Quantity, pInfo.EDNo, PartQuantity) +
                                               "\n" + Resources.stgCntrlNoReportWarning, LogMsgTypes.Error, true);
                    else MsgBox.Show(String.Format(Resources.stgCntrlWrongNumberOfPartsError2,
                                                   pInfo.Quantity, pInfo.EDNo, PartQuantity) +
                                        Resources.stgCntrlNoReportWarning2,
                                        Resources.stgCntrlReportFromPartsCaption,
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            return true;
        }
    }
}
