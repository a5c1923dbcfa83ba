/*
 * Flex setting values: none or not set. _Max equals int.MaxValue.
 */
namespace mshtml {
    public enum _styleMsFlex {
        styleMsFlexNone = 0,
        styleMsFlexNotSet = 1,
        styleMsFlex_Max = 0x7FFFFFFF
    }
}
