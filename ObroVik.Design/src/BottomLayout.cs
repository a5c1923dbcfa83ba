using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Design {
    /// <summary>
    /// The bottom area of the designer surface: the help panel (a strip of links with a close
    /// button and the version link) above the bottom designer pane, which the surface adds.
    /// </summary>
    internal class BottomLayout : UserControl {
        public readonly ToolStrip HelpToolStrip;
        public readonly Panel HelpPanel;
        public readonly ToolStripLabel VersionLabel;
        public readonly ToolStripButton HelpCloseButton;

        public BottomLayout() {
            HelpPanel = new Panel();
            HelpPanel.Dock = DockStyle.Top;
            HelpPanel.Height = 27;

            HelpToolStrip = new ToolStrip();
            HelpToolStrip.Dock = DockStyle.Fill;
            HelpToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            // Links use ImageIndex verb + 2: the first two images belong to the close and version items
            // (blank placeholders).
            ImageList images = new ImageList();
            images.ImageSize = new Size(16, 16);
            for (int i = 0; i < 8; i++) {
                images.Images.Add(new Bitmap(16, 16));
            }
            HelpToolStrip.ImageList = images;

            HelpCloseButton = new ToolStripButton("Close");
            HelpCloseButton.Alignment = ToolStripItemAlignment.Right;
            HelpCloseButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            VersionLabel = new ToolStripLabel();
            VersionLabel.Alignment = ToolStripItemAlignment.Right;
            HelpToolStrip.Items.Add(HelpCloseButton);
            HelpToolStrip.Items.Add(VersionLabel);

            HelpPanel.Controls.Add(HelpToolStrip);
            Controls.Add(HelpPanel);
            Dock = DockStyle.Bottom;
        }
    }

    /// <summary>The splitter above the bottom area; moving it sizes the bottom designer pane.</summary>
    internal class BottomUISplitter : Splitter {
        public BottomUISplitter() {
            Dock = DockStyle.Bottom;
            Height = 4;
        }
    }
}
