/*
 * Two page orientation values; po_port is zero, so it is the default.
 */
namespace obveza.Print {
    public enum PageOrientation {
        po_port, po_land
    }
}
