/*
 * Preferred flex size values: auto or not set. _Max equals int.MaxValue.
 */
namespace mshtml {
    public enum _styleMsFlexPreferredSize {
        styleMsFlexPreferredSizeAuto = 0,
        styleMsFlexPreferredSizeNotSet = 1,
        styleMsFlexPreferredSize_Max = 0x7FFFFFFF
    }
}
