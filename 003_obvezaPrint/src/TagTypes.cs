/*
 * Tag type codes with explicit values; NONE and NUMBER share one value, so they compare equal.
 */
namespace obveza.Print {
    public enum TagTypes {
        NONE = 0x4E, PAGE = 0x50, BLOCK = 0x42,
        FRAGMENT = 0x46, NUMBER = 0x4E, END = 0x45
    }
}
