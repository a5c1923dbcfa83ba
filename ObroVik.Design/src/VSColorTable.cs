using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design {
    /// <summary>
    /// The IDE's tool window colours (taken from its renderer's table) with the tool window border
    /// colour for the borders of the strips and menus.
    /// </summary>
    internal class VSColorTable : ProfessionalColorTable {
        private readonly ProfessionalColorTable baseTable;
        private readonly Color border;

        /// <summary>
        /// Only the colours overridden below come from baseTable; every other colour keeps
        /// ProfessionalColorTable's own default.
        /// </summary>
        public VSColorTable(ProfessionalColorTable baseTable, Color border) {
            this.baseTable = baseTable;
            this.border = border;
        }

        /// <summary>
        /// The strip and menu borders both take the given colour, whatever baseTable holds.
        /// </summary>
        public override Color ToolStripBorder { get { return border; } }
        public override Color MenuBorder { get { return border; } }
        /// <summary>
        /// Each getter reads baseTable on every access, so these colours follow that table rather
        /// than a copy.
        /// </summary>
        public override Color ToolStripDropDownBackground { get { return baseTable.ToolStripDropDownBackground; } }
        public override Color ToolStripGradientBegin { get { return baseTable.ToolStripGradientBegin; } }
        public override Color ToolStripGradientMiddle { get { return baseTable.ToolStripGradientMiddle; } }
        public override Color ToolStripGradientEnd { get { return baseTable.ToolStripGradientEnd; } }
        public override Color MenuItemSelected { get { return baseTable.MenuItemSelected; } }
        public override Color MenuItemBorder { get { return baseTable.MenuItemBorder; } }
        public override Color ButtonSelectedHighlight { get { return baseTable.ButtonSelectedHighlight; } }
        public override Color ButtonCheckedGradientBegin { get { return baseTable.ButtonCheckedGradientBegin; } }
        public override Color ButtonCheckedGradientEnd { get { return baseTable.ButtonCheckedGradientEnd; } }
        public override Color SeparatorDark { get { return baseTable.SeparatorDark; } }
        public override Color SeparatorLight { get { return baseTable.SeparatorLight; } }
    }
}
