namespace beltatra.Oper
{
    /// <summary>
    /// What Ed512SenderForEd5xxForm asks of the sender grid it fills: the offered items
    /// ("UIS - SWIFTBIC"), filtered by a regular expression, and the choice of one or all of them.
    /// </summary>
    internal abstract class AED512GridConnector
    {
        public string[] getDropDownListItems()
        {
            return getDropDownListItems(string.Empty);
        }

        public abstract string[] getDropDownListItems(string regexFilter);

        public void selectAll()
        {
            foreach (string item in getDropDownListItems())
                selectUIS(item);
        }

        public abstract void selectUIS(string item);
    }
}
