using System.Windows.Forms;

namespace beltatra.Common.UI
{
    /// <summary>
    /// A configuration control that checks its own value.
    /// </summary>
    public interface IAuditable
    {
        bool IsValueInvalid { get; }

        bool SetFocus();
    }

    /// <summary>
    /// Switches the configuration window to the page that holds a control.
    /// </summary>
    public interface IConfigPageSwitcher
    {
        void SwitchTo(Control page);
    }
}
