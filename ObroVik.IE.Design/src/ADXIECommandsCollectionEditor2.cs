using System;

namespace ObroVik.IE.Design {
	/// <summary>
	///   Commands Collection Editor (for ADXIECommandsAndControlsDockingPane.Commands only)
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class ADXIECommandsCollectionEditor2 : ADXIECustomTreeViewCollectionEditor {
		/// <summary>
		/// Restricts the items this editor can create to ADXIECommandButton; the base editor reads
		/// this field when offering new item types.
		/// </summary>
		public ADXIECommandsCollectionEditor2(Type type) : base(type) {
			this.types = new Type[] { typeof(ADXIECommandButton) };
		}

		/// <summary>
		///   Returns an instance of the ADXIECommandsEditorForm
		/// </summary>
		/// <returns>
		///   Object of the ADXIECommandsEditorForm
		/// </returns>
		protected override ADXIECustomTreeViewCollectionEditor.ADXIECustomCollectionForm CreateCollectionForm() {
			// The base editor calls this to get the form it shows; the form receives this editor
			// so it can reach its settings.
			return new ADXIECommandsEditorForm(this);
		}
	}
}
