/*
 * Converts one directory participant between a swift.nsi line or a CosCustomerInfo and its fields,
 * and back to a line with get. An empty BIC field is read as null, and a null BIC is written as an
 * empty field, so a line and its fields convert both ways.
 */
namespace beltatra.Common.Tools
{
    using cos.Ufebs;

    /// <summary>
    /// One participant of the directory. In swift.nsi a line is UIS#SWIFTBIC#Enabled501#Enabled503#Name,
    /// with several BICs joined by "," and the flags written as 1/0.
    /// </summary>
    public class ItemInfo574
    {
        public string UIS { get; set; }
        public string SWIFTBIC { get; set; }
        public string Name { get; set; }
        public bool Enabled501 { get; set; }
        public bool Enabled503 { get; set; }

        public void set(string line)
        {
            // The split makes at most five pieces, so a '#' inside the name stays in Name. A line
            // with fewer than five fields throws on the missing index.
            var fields = line.Split(new[] { '#' }, 5);
            UIS = fields[0];
            SWIFTBIC = fields[1].Length == 0 ? null : fields[1];
            Enabled501 = fields[2] == "1";
            Enabled503 = fields[3] == "1";
            Name = fields[4];
        }

        public void set(CosCustomerInfo cci)
        {
            UIS = cci.UIS;
            SWIFTBIC = string.IsNullOrEmpty(cci.SWIFTBIC) ? null : cci.SWIFTBIC;
            Name = cci.Name;
            Enabled501 = cci.Enabled501;
            Enabled503 = cci.Enabled503;
        }

        public string get()
        {
            return string.Join("#", UIS, SWIFTBIC, Enabled501 ? "1" : "0", Enabled503 ? "1" : "0", Name);
        }
    }
}
