/*
 * Lets the designer edit an ADXIEHTMLSupportedEvents flags value through a drop-down list of 48
 * check boxes, one per named flag. EditValue builds the list on first use and keeps it in a field.
 * It checks the items whose flags are set in the incoming value, shows the list through the editor
 * service, then rebuilds the value from zero by OR-ing in the flag of every checked item. Item
 * position is the only link between text and flag, so the Items order, the SetItemCheckState
 * indices and the GetItemCheckState indices must all follow the same order. GetEditStyle makes the
 * property grid open this as a drop-down.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace ObroVik.IE.Design {

	/// <summary>
	///   Supported Events Editor (for ADXIEExplorer.Events.SupportedEvents)
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class ADXIESupportedEventsEditor : UITypeEditor {
		/// <summary>
		/// Fetched again from the provider on every EditValue call; the stored reference is only
		/// relied on within that call.
		/// </summary>
		private IWindowsFormsEditorService edSvc = null;
		/// <summary>
		/// Null until the first EditValue call that passes the context and provider check. From
		/// then on, every later call on this editor instance reuses the same list and its items,
		/// and only the check states change.
		/// </summary>
		private CheckedListBox listBox = null;

		/// <summary>
		/// Nothing is built here; EditValue creates the list on demand.
		/// </summary>
		public ADXIESupportedEventsEditor() {
		}

		/// <summary>
		/// Returns the value unchanged when context or provider is null, when no editor service is
		/// found, or when anything inside throws. Otherwise it returns a new flags value holding
		/// exactly the flags of the checked items.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			// Unlike GetEditStyle, this check does not look at context.Instance.
			if (context != null && provider != null) {
				try {
					// The items are added only while the field is still null, so a second call
					// finds all 48 already present and goes straight to setting check states.
					if (this.listBox == null) {
						this.listBox = new CheckedListBox();
						this.listBox.BorderStyle = BorderStyle.None;
						// One click toggles an item's check, with no need to select it first.
						this.listBox.CheckOnClick = true;
						// BeginUpdate and EndUpdate bracket the adds so the list is not redrawn
						// after each one.
						this.listBox.BeginUpdate();
						// Position 0. Each item's position here is the index used for the same
						// flag in both blocks below: Anchors is 0, Area 1, Body 3, and so on up to
						// Window at 47. Inserting or removing an item shifts every later index, so
						// both blocks must change with it.
						this.listBox.Items.Add("Anchors");
						this.listBox.Items.Add("Area");
						this.listBox.Items.Add("Block");
						this.listBox.Items.Add("Body");
						this.listBox.Items.Add("BR");
						this.listBox.Items.Add("Button");
						this.listBox.Items.Add("Div");
						this.listBox.Items.Add("Document");
						this.listBox.Items.Add("Embed");
						this.listBox.Items.Add("FieldSet");
						this.listBox.Items.Add("Font");
						this.listBox.Items.Add("Form");
						this.listBox.Items.Add("Frame");
						this.listBox.Items.Add("FrameSet");
						this.listBox.Items.Add("Header");
						// Position 15, matched by the Html tests at index 15 below.
						this.listBox.Items.Add("Html");
						this.listBox.Items.Add("IFrame");
						this.listBox.Items.Add("Image");
						this.listBox.Items.Add("InputButton");
						this.listBox.Items.Add("InputFile");
						this.listBox.Items.Add("InputImage");
						this.listBox.Items.Add("InputText");
						this.listBox.Items.Add("Label");
						this.listBox.Items.Add("LI");
						// Position 24; Link is set and read at 24.
						this.listBox.Items.Add("Link");
						this.listBox.Items.Add("List");
						this.listBox.Items.Add("Map");
						this.listBox.Items.Add("Marquee");
						this.listBox.Items.Add("Object");
						this.listBox.Items.Add("Option");
						this.listBox.Items.Add("OptionButton");
						this.listBox.Items.Add("Para");
						this.listBox.Items.Add("Param");
						this.listBox.Items.Add("Phrase");
						this.listBox.Items.Add("Script");
						this.listBox.Items.Add("Select");
						this.listBox.Items.Add("Span");
						this.listBox.Items.Add("Style");
						// Position 38; Table is set and read at 38.
						this.listBox.Items.Add("Table");
						this.listBox.Items.Add("TableCaption");
						this.listBox.Items.Add("TableCell");
						this.listBox.Items.Add("TableCol");
						this.listBox.Items.Add("TableRow");
						this.listBox.Items.Add("TableSection");
						this.listBox.Items.Add("TextArea");
						this.listBox.Items.Add("Title");
						this.listBox.Items.Add("UList");
						// Position 47, the last of the 48 items.
						this.listBox.Items.Add("Window");
						this.listBox.EndUpdate();
						// Fixes the drop-down height at 300 pixels whatever the item count; items
						// below that height are reached by scrolling the list.
						this.listBox.Height = 300;
					}
					// DropDownControl needs this service; without it no list is shown and the
					// value comes back unchanged.
					this.edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
					if (this.edSvc != null) {
						// Unboxes the value: a null or a value of another type throws here, the
						// catch below reports it, and the original value is returned.
						ADXIEHTMLSupportedEvents supp = (ADXIEHTMLSupportedEvents)value;
						// Each test requires every bit of the flag to be set in supp. Example:
						// supp = Anchors | Body checks items 0 and 3 and clears the other 46.
						// Every item is set checked or unchecked, so states left over from an
						// earlier call on this reused list are overwritten.
						this.listBox.SetItemCheckState(0, ((supp & ADXIEHTMLSupportedEvents.Anchors) == ADXIEHTMLSupportedEvents.Anchors) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(1, ((supp & ADXIEHTMLSupportedEvents.Area) == ADXIEHTMLSupportedEvents.Area) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(2, ((supp & ADXIEHTMLSupportedEvents.Block) == ADXIEHTMLSupportedEvents.Block) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(3, ((supp & ADXIEHTMLSupportedEvents.Body) == ADXIEHTMLSupportedEvents.Body) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(4, ((supp & ADXIEHTMLSupportedEvents.BR) == ADXIEHTMLSupportedEvents.BR) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(5, ((supp & ADXIEHTMLSupportedEvents.Button) == ADXIEHTMLSupportedEvents.Button) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(6, ((supp & ADXIEHTMLSupportedEvents.Div) == ADXIEHTMLSupportedEvents.Div) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(7, ((supp & ADXIEHTMLSupportedEvents.Document) == ADXIEHTMLSupportedEvents.Document) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(8, ((supp & ADXIEHTMLSupportedEvents.Embed) == ADXIEHTMLSupportedEvents.Embed) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(9, ((supp & ADXIEHTMLSupportedEvents.FieldSet) == ADXIEHTMLSupportedEvents.FieldSet) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(10, ((supp & ADXIEHTMLSupportedEvents.Font) == ADXIEHTMLSupportedEvents.Font) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(11, ((supp & ADXIEHTMLSupportedEvents.Form) == ADXIEHTMLSupportedEvents.Form) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(12, ((supp & ADXIEHTMLSupportedEvents.Frame) == ADXIEHTMLSupportedEvents.Frame) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(13, ((supp & ADXIEHTMLSupportedEvents.FrameSet) == ADXIEHTMLSupportedEvents.FrameSet) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(14, ((supp & ADXIEHTMLSupportedEvents.Header) == ADXIEHTMLSupportedEvents.Header) ? CheckState.Checked : CheckState.Unchecked);
						// Index 15 must match the Html item added at position 15 above.
						this.listBox.SetItemCheckState(15, ((supp & ADXIEHTMLSupportedEvents.Html) == ADXIEHTMLSupportedEvents.Html) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(16, ((supp & ADXIEHTMLSupportedEvents.IFrame) == ADXIEHTMLSupportedEvents.IFrame) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(17, ((supp & ADXIEHTMLSupportedEvents.Image) == ADXIEHTMLSupportedEvents.Image) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(18, ((supp & ADXIEHTMLSupportedEvents.InputButton) == ADXIEHTMLSupportedEvents.InputButton) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(19, ((supp & ADXIEHTMLSupportedEvents.InputFile) == ADXIEHTMLSupportedEvents.InputFile) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(20, ((supp & ADXIEHTMLSupportedEvents.InputImage) == ADXIEHTMLSupportedEvents.InputImage) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(21, ((supp & ADXIEHTMLSupportedEvents.InputText) == ADXIEHTMLSupportedEvents.InputText) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(22, ((supp & ADXIEHTMLSupportedEvents.Label) == ADXIEHTMLSupportedEvents.Label) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(23, ((supp & ADXIEHTMLSupportedEvents.LI) == ADXIEHTMLSupportedEvents.LI) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(24, ((supp & ADXIEHTMLSupportedEvents.Link) == ADXIEHTMLSupportedEvents.Link) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(25, ((supp & ADXIEHTMLSupportedEvents.List) == ADXIEHTMLSupportedEvents.List) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(26, ((supp & ADXIEHTMLSupportedEvents.Map) == ADXIEHTMLSupportedEvents.Map) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(27, ((supp & ADXIEHTMLSupportedEvents.Marquee) == ADXIEHTMLSupportedEvents.Marquee) ? CheckState.Checked : CheckState.Unchecked);
						// Index 28, the Object item's position in the list.
						this.listBox.SetItemCheckState(28, ((supp & ADXIEHTMLSupportedEvents.Object) == ADXIEHTMLSupportedEvents.Object) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(29, ((supp & ADXIEHTMLSupportedEvents.Option) == ADXIEHTMLSupportedEvents.Option) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(30, ((supp & ADXIEHTMLSupportedEvents.OptionButton) == ADXIEHTMLSupportedEvents.OptionButton) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(31, ((supp & ADXIEHTMLSupportedEvents.Para) == ADXIEHTMLSupportedEvents.Para) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(32, ((supp & ADXIEHTMLSupportedEvents.Param) == ADXIEHTMLSupportedEvents.Param) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(33, ((supp & ADXIEHTMLSupportedEvents.Phrase) == ADXIEHTMLSupportedEvents.Phrase) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(34, ((supp & ADXIEHTMLSupportedEvents.Script) == ADXIEHTMLSupportedEvents.Script) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(35, ((supp & ADXIEHTMLSupportedEvents.Select) == ADXIEHTMLSupportedEvents.Select) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(36, ((supp & ADXIEHTMLSupportedEvents.Span) == ADXIEHTMLSupportedEvents.Span) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(37, ((supp & ADXIEHTMLSupportedEvents.Style) == ADXIEHTMLSupportedEvents.Style) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(38, ((supp & ADXIEHTMLSupportedEvents.Table) == ADXIEHTMLSupportedEvents.Table) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(39, ((supp & ADXIEHTMLSupportedEvents.TableCaption) == ADXIEHTMLSupportedEvents.TableCaption) ? CheckState.Checked : CheckState.Unchecked);
						// Index 40 pairs with the TableCell item.
						this.listBox.SetItemCheckState(40, ((supp & ADXIEHTMLSupportedEvents.TableCell) == ADXIEHTMLSupportedEvents.TableCell) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(41, ((supp & ADXIEHTMLSupportedEvents.TableCol) == ADXIEHTMLSupportedEvents.TableCol) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(42, ((supp & ADXIEHTMLSupportedEvents.TableRow) == ADXIEHTMLSupportedEvents.TableRow) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(43, ((supp & ADXIEHTMLSupportedEvents.TableSection) == ADXIEHTMLSupportedEvents.TableSection) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(44, ((supp & ADXIEHTMLSupportedEvents.TextArea) == ADXIEHTMLSupportedEvents.TextArea) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(45, ((supp & ADXIEHTMLSupportedEvents.Title) == ADXIEHTMLSupportedEvents.Title) ? CheckState.Checked : CheckState.Unchecked);
						this.listBox.SetItemCheckState(46, ((supp & ADXIEHTMLSupportedEvents.UList) == ADXIEHTMLSupportedEvents.UList) ? CheckState.Checked : CheckState.Unchecked);
						// The last index; all 48 items, 0 through 47, are refreshed before the
						// list is shown.
						this.listBox.SetItemCheckState(47, ((supp & ADXIEHTMLSupportedEvents.Window) == ADXIEHTMLSupportedEvents.Window) ? CheckState.Checked : CheckState.Unchecked);
						// Blocks until the drop-down closes; the check states read below are
						// whatever the user left when it closed.
						this.edSvc.DropDownControl(this.listBox);
						// Starting from no flags means the result holds only checked items. In the
						// Anchors | Body example, unchecking Body gives Anchors alone. A bit of
						// the incoming value that none of the 48 items stands for does not survive
						// this step.
						supp = (ADXIEHTMLSupportedEvents)0;
						// Each test below ORs in one flag for one checked index, in the same 0 to
						// 47 order as the setting block; the order of the ORs does not change the
						// result.
						if (this.listBox.GetItemCheckState(0) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Anchors);
						}
						if (this.listBox.GetItemCheckState(1) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Area);
						}
						if (this.listBox.GetItemCheckState(2) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Block);
						}
						if (this.listBox.GetItemCheckState(3) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Body);
						}
						if (this.listBox.GetItemCheckState(4) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.BR);
						}
						if (this.listBox.GetItemCheckState(5) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Button);
						}
						if (this.listBox.GetItemCheckState(6) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Div);
						}
						if (this.listBox.GetItemCheckState(7) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Document);
						}
						if (this.listBox.GetItemCheckState(8) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Embed);
						}
						if (this.listBox.GetItemCheckState(9) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.FieldSet);
						}
						if (this.listBox.GetItemCheckState(10) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Font);
						}
						if (this.listBox.GetItemCheckState(11) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Form);
						}
						if (this.listBox.GetItemCheckState(12) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Frame);
						}
						if (this.listBox.GetItemCheckState(13) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.FrameSet);
						}
						if (this.listBox.GetItemCheckState(14) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Header);
						}
						// Index 15 read back as Html, matching both the item position and the
						// setting block.
						if (this.listBox.GetItemCheckState(15) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Html);
						}
						if (this.listBox.GetItemCheckState(16) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.IFrame);
						}
						if (this.listBox.GetItemCheckState(17) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Image);
						}
						if (this.listBox.GetItemCheckState(18) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.InputButton);
						}
						if (this.listBox.GetItemCheckState(19) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.InputFile);
						}
						if (this.listBox.GetItemCheckState(20) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.InputImage);
						}
						if (this.listBox.GetItemCheckState(21) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.InputText);
						}
						if (this.listBox.GetItemCheckState(22) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Label);
						}
						if (this.listBox.GetItemCheckState(23) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.LI);
						}
						if (this.listBox.GetItemCheckState(24) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Link);
						}
						if (this.listBox.GetItemCheckState(25) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.List);
						}
						if (this.listBox.GetItemCheckState(26) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Map);
						}
						if (this.listBox.GetItemCheckState(27) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Marquee);
						}
						// Index 28 read back as Object.
						if (this.listBox.GetItemCheckState(28) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Object);
						}
						if (this.listBox.GetItemCheckState(29) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Option);
						}
						if (this.listBox.GetItemCheckState(30) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.OptionButton);
						}
						if (this.listBox.GetItemCheckState(31) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Para);
						}
						if (this.listBox.GetItemCheckState(32) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Param);
						}
						if (this.listBox.GetItemCheckState(33) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Phrase);
						}
						if (this.listBox.GetItemCheckState(34) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Script);
						}
						if (this.listBox.GetItemCheckState(35) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Select);
						}
						if (this.listBox.GetItemCheckState(36) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Span);
						}
						if (this.listBox.GetItemCheckState(37) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Style);
						}
						if (this.listBox.GetItemCheckState(38) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Table);
						}
						if (this.listBox.GetItemCheckState(39) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.TableCaption);
						}
						// Index 40 read back as TableCell.
						if (this.listBox.GetItemCheckState(40) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.TableCell);
						}
						if (this.listBox.GetItemCheckState(41) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.TableCol);
						}
						if (this.listBox.GetItemCheckState(42) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.TableRow);
						}
						if (this.listBox.GetItemCheckState(43) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.TableSection);
						}
						if (this.listBox.GetItemCheckState(44) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.TextArea);
						}
						if (this.listBox.GetItemCheckState(45) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Title);
						}
						if (this.listBox.GetItemCheckState(46) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.UList);
						}
						// Index 47, the last item, read back as Window; with every item unchecked,
						// supp stays zero.
						if (this.listBox.GetItemCheckState(47) == CheckState.Checked) {
							supp |= (ADXIEHTMLSupportedEvents.Window);
						}
						// The only assignment to value. An exception thrown before this line
						// leaves the caller's original value to be returned.
						value = supp;
					}
				}
				catch (Exception ex) {
					// Errors go to the user in a message box built from the exception's message
					// and source, and the method then returns normally.
					MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				}
			}
			// Either the rebuilt flags or, on any early exit or error, the value exactly as passed
			// in.
			return value;
		}

		/// <summary>
		/// DropDown only when an instance is being edited; otherwise the answer comes from the base
		/// class, which for UITypeEditor is None, so the grid offers no drop-down button.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			if (context != null && context.Instance != null) {
				return UITypeEditorEditStyle.DropDown;
			}
			return base.GetEditStyle(context);
		}
	}
}
