/*
 * Declares the callback signature that passes a single checked-state flag.
 */
namespace beltatra.Common.UI {
    public delegate void OnMarkChanged(bool cbChecked);
}
