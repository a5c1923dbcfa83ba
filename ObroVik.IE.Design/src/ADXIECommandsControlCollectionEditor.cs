/*
 * Adapts the stock designer collection editor to a commands-and-controls collection.
 * CreateNewItemTypes hands back the types field, so the Add button offers ADXIECommandButton and
 * ADXIECommandDropDown. CreateCollectionForm takes the base dialog and retitles it. It renames the
 * members label to Controls, turns OK into a Close button in column 1 with Cancel hidden in column
 * 0, and makes the window a sizable tool window.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace ObroVik.IE.Design {
	/// <summary>
	///   Commands and Controls Collection Editor
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class ADXIECommandsControlCollectionEditor : CollectionEditor {
		CollectionForm collectionForm;
		Type collectionType;
		// Set before the base constructor runs: Mono's CollectionEditor asks for the new item
		// types from its constructor.
		Type[] types = new Type[] { typeof(ADXIECommandButton), typeof(ADXIECommandDropDown) };

		/// <summary>
		/// The type is kept so that EditValue can create another editor for the same collection
		/// type.
		/// </summary>
		public ADXIECommandsControlCollectionEditor(Type type) : base(type) {
			this.collectionType = type;
		}

		protected override Type[] CreateNewItemTypes() {
			return this.types;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			if ((this.collectionForm != null) && (this.collectionForm.Visible)) {
				ADXIECommandsControlCollectionEditor editor = new ADXIECommandsControlCollectionEditor(this.collectionType);
				return editor.EditValue(context, provider, value);
			}
			return base.EditValue(context, provider, value);
		}

		protected override CollectionForm CreateCollectionForm() {
			CollectionForm frm = base.CreateCollectionForm();
			Form frm_ = frm as Form;
			frm_.Text = "ADXIECommands Collection Editor";
			// Assumes the first control of the base form holds the named children searched below;
			// any child whose name matches neither case is left as it is.
			Control tlp = frm_.Controls[0];
			foreach (Control con in tlp.Controls) {
				switch (con.Name) {
					case "okCancelTableLayoutPanel":
						TableLayoutControlCollection tblControls = con.Controls as TableLayoutControlCollection;
						int w_ = con.Width;
						Control okButton_ = con.Controls[0];
						Control cancelButton_ = con.Controls[1];
						okButton_.Text = "Close";
						cancelButton_.Visible = false;
						tblControls.Remove(okButton_);
						tblControls.Remove(cancelButton_);
						tblControls.Add(okButton_, 1, 0);
						tblControls.Add(cancelButton_, 0, 0);
						// The panel width read before the buttons were moved is set back after
						// they are re-added.
						con.Width = w_;
						break;
					case "membersLabel":
						con.Text = "Controls";
						break;
				}
			}
			frm_.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			return frm;
		}
	}
}
