/*
 * Flex direction values: row or column, each also in reverse, plus not set. _Max equals
 * int.MaxValue.
 */
namespace mshtml {
    public enum _styleMsFlexDirection {
        styleMsFlexDirectionRow = 0,
        styleMsFlexDirectionRowReverse = 1,
        styleMsFlexDirectionColumn = 2,
        styleMsFlexDirectionColumnReverse = 3,
        styleMsFlexDirectionNotSet = 4,
        styleMsFlexDirection_Max = 0x7FFFFFFF
    }
}
