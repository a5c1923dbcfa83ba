/*
 * Flex wrap modes: no wrap, wrap, reverse wrap, or not set. _Max equals int.MaxValue.
 */
namespace mshtml {
    public enum _styleMsFlexWrap {
        styleMsFlexWrapNowrap = 0,
        styleMsFlexWrapWrap = 1,
        styleMsFlexWrapWrapReverse = 2,
        styleMsFlexWrapNotSet = 3,
        styleMsFlexWrap_Max = 0x7FFFFFFF
    }
}
