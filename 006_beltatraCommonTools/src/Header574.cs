namespace beltatra.Common.Tools
{
    using obveza.Ufebs;

    /// <summary>
    /// First line of swift.nsi: the ED574 that last updated the directory, as EDAuthor#EDDate#EDNo.
    /// </summary>
    public class Header574
    {
        private readonly string line;

        public Header574(string line)
        {
            this.line = line;
        }

        public Header574(EDRefID edRefId)
        {
            line = string.Join("#", edRefId.EDAuthor, edRefId.EDDate, edRefId.EDNo);
        }

        public override string ToString()
        {
            return line;
        }
    }
}
