/*
 * Two page format values; pf_A4 is zero, so it is the default.
 */
namespace obveza.Print {
    public enum PageFormat {
        pf_A4, pf_A3
    }
}
