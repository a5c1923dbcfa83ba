using System;

namespace ObroVik.IE.Design {
	/// <summary>
	///   Menus Collection Editor (for ADXIEMainMenu.Menus)
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class ADXIEMainMenuCollectionEditor : ADXIECustomTreeViewCollectionEditor {
		/// <summary>
		/// New menus are created as ADXIEMainMenuItem, the only type listed in the field the base
		/// editor reads.
		/// </summary>
		public ADXIEMainMenuCollectionEditor(Type type) : base(type) {
			this.types = new Type[] { typeof(ADXIEMainMenuItem) };
		}

		/// <summary>
		///   Returns an instance of the ADXIEMainMenuEditorForm
		/// </summary>
		/// <returns>
		///   Object of the ADXIEMainMenuEditorForm
		/// </returns>
		protected override ADXIECustomTreeViewCollectionEditor.ADXIECustomCollectionForm CreateCollectionForm() {
			// Returns the form the base editor shows for this collection; it is built around this
			// editor instance.
			return new ADXIEMainMenuEditorForm(this);
		}
	}
}
