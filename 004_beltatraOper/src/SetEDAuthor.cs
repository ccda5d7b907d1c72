using beltatra.Common.UI;

namespace beltatra.Oper
{
    /// <summary>
    /// Picks the client of the service office on whose behalf a message is sent (its new EDAuthor)
    /// from the same client list as BranchBrowseDialog.
    /// </summary>
    public class SetEDAuthor : BranchBrowseDialog
    {
        public SetEDAuthor(string currentAuthor)
        {
            Caption = string.Format(Properties.Resources.toClentSoFromSK, currentAuthor);
        }

        public string ChangeAuthor => SelectedUis;
    }
}
