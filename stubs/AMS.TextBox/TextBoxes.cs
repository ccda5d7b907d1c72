// Stand-in for the AMS.TextBox masked text boxes (outside code no package registry serves): the
// members the document forms and the report viewer use. Typing is filtered to what the box
// accepts; a value out of range keeps the focus in the box.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace AMS.TextBox
{
    public class NumericTextBox : System.Windows.Forms.TextBox
    {
        public bool AllowNegative { get; set; } = true;
        public int DigitsInGroup { get; set; }
        /// <summary>Behaviour flags, kept for the callers that set and change them.</summary>
        public int Flags { get; set; }
        public int MaxDecimalPlaces { get; set; } = 2;
        public int MaxWholeDigits { get; set; } = 9;
        public string Prefix { get; set; } = "";
        public decimal RangeMin { get; set; } = decimal.MinValue;
        public decimal RangeMax { get; set; } = decimal.MaxValue;

        public void ModifyFlags(int flags, bool addOrRemove)
        {
            Flags = addOrRemove ? Flags | flags : Flags & ~flags;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            string text = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.KeyChar.ToString());
            e.Handled = !char.IsControl(e.KeyChar) && !IsPartialNumber(text);
            base.OnKeyPress(e);
        }

        /// <summary>
        /// Whether text can still become a value: the sign and the digits allowed, and no more than
        /// RangeMax (more digits only make it larger).
        /// </summary>
        bool IsPartialNumber(string text)
        {
            string number = text.StartsWith("-") && AllowNegative ? text.Substring(1) : text;
            string[] parts = number.Split('.');
            if (parts.Length > (MaxDecimalPlaces > 0 ? 2 : 1) || parts[0].Length > MaxWholeDigits
                || (parts.Length == 2 && parts[1].Length > MaxDecimalPlaces) || number.Replace(".", "").Trim("0123456789".ToCharArray()).Length > 0)
                return false;
            return !decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) || value <= RangeMax;
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            e.Cancel = Text.Length > 0 && (!decimal.TryParse(Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value)
                || value < RangeMin || value > RangeMax);
            base.OnValidating(e);
        }
    }

    public class IntegerTextBox : NumericTextBox
    {
        public IntegerTextBox()
        {
            MaxDecimalPlaces = 0;
        }
    }

    /// <summary>
    /// A date typed as dd.MM.yyyy; Value is the DateTime, or null while the text is no date.
    /// </summary>
    public class DateTextBox : System.Windows.Forms.TextBox
    {
        const string Format = "dd.MM.yyyy";

        public int Flags { get; set; }
        public DateTime RangeMin { get; set; } = DateTime.MinValue;
        public DateTime RangeMax { get; set; } = DateTime.MaxValue;

        public void ModifyFlags(int flags, bool addOrRemove)
        {
            Flags = addOrRemove ? Flags | flags : Flags & ~flags;
        }

        public object Value
        {
            get
            {
                return DateTime.TryParseExact(Text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? (object)date : null;
            }
            set { Text = value is DateTime date ? date.ToString(Format, CultureInfo.InvariantCulture) : ""; }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            e.Handled = !char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '.';
            base.OnKeyPress(e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            object value = Value;
            e.Cancel = Text.Length > 0 && (value == null || (DateTime)value < RangeMin || (DateTime)value > RangeMax);
            base.OnValidating(e);
        }
    }
}
