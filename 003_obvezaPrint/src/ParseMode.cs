/*
 * Three parse mode values; pm_header is zero, so it is the default.
 */
namespace obveza.Print {
    public enum ParseMode {
        pm_header, pm_data, pm_all
    }
}
