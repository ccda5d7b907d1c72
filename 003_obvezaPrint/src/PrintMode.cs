/*
 * Two print mode values; pm_preview is zero, so it is the default.
 */
namespace obveza.Print {
    public enum PrintMode {
        pm_preview, pm_print
    }
}
