namespace ObroVik.IE.Design {
	/// <summary>
	///   Command Style Editor (for ADXIECustomCommand.Style property)
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class ADXIECommandStyleEditor : System.Drawing.Design.UITypeEditor {
		private System.Windows.Forms.Design.IWindowsFormsEditorService edSvc = null;
		private System.Windows.Forms.CheckedListBox listBox = null;

		/// <summary>
		/// The list is built once in the constructor and reused on every edit. Its two items,
		/// Button and ToggleButton, are at index 0 and index 1 in that order.
		/// </summary>
		public ADXIECommandStyleEditor() {
			this.listBox = new System.Windows.Forms.CheckedListBox();
			this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listBox.CheckOnClick = true;
			this.listBox.BeginUpdate();
			this.listBox.Items.Add("Button");
			this.listBox.Items.Add("ToggleButton");
			this.listBox.EndUpdate();
		}

		/// <summary>
		/// Shows Button and ToggleButton as check boxes and takes the one the user checks as the
		/// ADXIECommandStyle value. The value passes through unchanged when context,
		/// instance, provider or the editor service is missing.
		/// </summary>
		public override System.Object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, System.Object value) {
			if (context != null && context.Instance != null && provider != null) {
				try {
					this.edSvc = (System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
					if (this.edSvc != null) {
						// Casting a null or a value of another type throws, and the catch reports
						// it and returns the value unchanged.
						ADXIECommandStyle cStyle = (ADXIECommandStyle)value;
						this.listBox.SetItemCheckState(0, ((cStyle & ADXIECommandStyle.ADXIEButton) == ADXIECommandStyle.ADXIEButton) ? System.Windows.Forms.CheckState.Checked : System.Windows.Forms.CheckState.Unchecked);
						this.listBox.SetItemCheckState(1, ((cStyle & ADXIECommandStyle.ADXIEToggleButton) == ADXIECommandStyle.ADXIEToggleButton) ? System.Windows.Forms.CheckState.Checked : System.Windows.Forms.CheckState.Unchecked);

						this.edSvc.DropDownControl(this.listBox);
						// A style is one value: the item newly checked replaces the old style. With
						// nothing newly checked the style stays, so DropDown and WholeDropDown,
						// which the list does not show, are kept.
						if (this.listBox.GetItemCheckState(0) == System.Windows.Forms.CheckState.Checked && cStyle != ADXIECommandStyle.ADXIEButton) {
							value = ADXIECommandStyle.ADXIEButton;
						}
						if (this.listBox.GetItemCheckState(1) == System.Windows.Forms.CheckState.Checked && cStyle != ADXIECommandStyle.ADXIEToggleButton) {
							value = ADXIECommandStyle.ADXIEToggleButton;
						}
					}
				}
				catch (System.Exception ex) {
					System.Windows.Forms.MessageBox.Show(ex.Message, ex.Source, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				}
			}
			return value;
		}

		/// <summary>
		/// Asks for a drop-down only when an instance is present; otherwise the base style applies.
		/// </summary>
		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) {
			if (context != null && context.Instance != null) {
				return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
			}
			return base.GetEditStyle(context);
		}
	}
}
