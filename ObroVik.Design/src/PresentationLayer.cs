using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObroVik.Design {
    /// <summary>
    /// The view side of the bottom designer pane: a preview of the designed items as the user will
    /// see them, a menu strip whose entries nest as the components do. The pane drives it by the
    /// ids of its <see cref="ControlInfo"/> entries.
    /// </summary>
    internal class PresentationLayer {
        private readonly Control host;
        private MenuStrip view;
        private readonly Dictionary<int, ToolStripMenuItem> items = new Dictionary<int, ToolStripMenuItem>();

        public PresentationLayer(Control host) {
            this.host = host;
        }

        /// <summary>The preview strip, null before CreateView and after DestroyView.</summary>
        public MenuStrip View {
            get { return view; }
        }

        public void CreateView() {
            view = new MenuStrip();
            view.Dock = DockStyle.Top;
            host.Controls.Add(view);
        }

        public void DestroyView() {
            if (view != null) {
                host.Controls.Remove(view);
                view.Dispose();
                view = null;
            }
            items.Clear();
        }

        /// <summary>Id 0 stands for the whole view.</summary>
        public void BeginUpdateView(int id) {
            if (view != null) view.SuspendLayout();
        }

        public void EndUpdateView(int id) {
            if (view != null) view.ResumeLayout(true);
        }

        public void AddControlView(string typeName, int id) {
            ToolStripMenuItem item = new ToolStripMenuItem(typeName.Substring(typeName.LastIndexOf('.') + 1));
            items[id] = item;
            if (view != null) view.Items.Add(item);
        }

        /// <summary>Puts the item at the index (-1: last) of its parent's entries.</summary>
        public void SetParentControlView(int parentId, int id, int index, string collection) {
            ToolStripMenuItem item, parent;
            if (!items.TryGetValue(id, out item)) {
                return;
            }
            ToolStripItemCollection owner = items.TryGetValue(parentId, out parent) ? parent.DropDownItems : (view != null ? view.Items : null);
            if (owner == null) {
                return;
            }
            if (item.Owner != null) {
                item.Owner.Items.Remove(item);
            }
            if (index < 0 || index > owner.Count) {
                owner.Add(item);
            }
            else {
                owner.Insert(index, item);
            }
        }

        public void DeleteControlView(int id, int parentId) {
            ToolStripMenuItem item;
            if (items.TryGetValue(id, out item)) {
                items.Remove(id);
                if (item.Owner != null) {
                    item.Owner.Items.Remove(item);
                }
                item.Dispose();
            }
        }

        public void SelectControlView(int id, string collection, int index) {
            ToolStripMenuItem item;
            if (items.TryGetValue(id, out item) && item.Owner == view && view != null) {
                item.Select();
            }
        }

        public void UpdateControlPropertyView(int id, string propName, object value) {
            ToolStripMenuItem item;
            if (items.TryGetValue(id, out item) && (propName == "Caption" || propName == "Text") && value is string) {
                item.Text = ((string)value).Length > 0 ? (string)value : item.Text;
            }
        }
    }
}
