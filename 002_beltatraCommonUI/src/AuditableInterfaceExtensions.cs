using System.Collections.Generic;
using System.Linq;

namespace beltatra.Common.UI
{
    public static class AuditableInterfaceExtensions
    {
        /// <param name="controlCollection">Collection of <see cref="IAuditable"/> controls to validate.</param>
        /// <param name="pageSwitcher">Node manager to switch before setting a focus.</param>
        /// <param name="configPage">Page attached to the node for the node manager to switch before setting a focus.</param>
        /// <returns>
        ///   <see langword="true"/> if there is an invalid control, and <paramref name="pageSwitcher"/> was
        ///   successfully switched to appropriate page to make the invalid control visible, and the focus
        ///   was successfully set to the first invalid control; or <see langword="false"/> otherwise.
        /// </returns>
        public static bool SwitchToInvalid(
            this IReadOnlyCollection<IAuditable> controlCollection, IConfigPageSwitcher pageSwitcher,
            System.Windows.Forms.Control configPage)
        {
            // Collection order decides which invalid control gets focus; an empty collection gives
            // null, the same as an all-valid one.
            var firstInvalidControl = controlCollection.FirstOrDefault(x => x.IsValueInvalid);
            if (firstInvalidControl == null)
            {
                return false;
            }

            // The switcher is optional; without it the focus is set on whatever page is showing.
            if (pageSwitcher != null)
            {
                // Switch first so the invalid control is visible before it takes focus.
                pageSwitcher.SwitchTo(configPage);
            }

            firstInvalidControl.SetFocus();
            return true;
        }
    }
}
