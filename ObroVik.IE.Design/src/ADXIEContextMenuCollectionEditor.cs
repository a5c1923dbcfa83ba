using System;

namespace ObroVik.IE.Design {
	/// <summary>
	///   Context Menu Collection Editor (for ADXIEToolbar.ContextMenu and ADXIECommandsAndControlsDockingPane.ContextMenu properties)
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class ADXIEContextMenuCollectionEditor : ADXIECustomTreeViewCollectionEditor {
		/// <summary>
		/// Only ADXIEMenuItem entries can be added, since the field set here is what the base
		/// editor offers when a new item is created.
		/// </summary>
		public ADXIEContextMenuCollectionEditor(Type type) : base(type) {
			this.types = new Type[] { typeof(ADXIEMenuItem) };
		}

		/// <summary>
		///   Returns an instance of the ADXIEContextMenuEditorForm
		/// </summary>
		/// <returns>
		///   Object of the ADXIEContextMenuEditorForm
		/// </returns>
		protected override ADXIECustomTreeViewCollectionEditor.ADXIECustomCollectionForm CreateCollectionForm() {
			// The base editor shows whatever form is returned here, and this form is given the
			// editor so it can use its item types.
			return new ADXIEContextMenuEditorForm(this);
		}
	}
}
