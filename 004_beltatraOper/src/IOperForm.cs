using System;

namespace beltatra.Oper
{
    /// <summary>
    /// The operator's window as OperFormPresenter sees it.
    /// </summary>
    public interface IOperForm
    {
        event EventHandler OperFormLoad;

        /// <summary>Shows the operational day (dd.MM.yyyy).</summary>
        void SetOperationalDay(string day);
    }
}
