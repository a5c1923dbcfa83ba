/*
 * Converters that shape how the design-time property grid shows and parses values for the IE
 * command components. The events converter renders a set of flag bits as a ';'-joined list of
 * names and parses such a list back into flags. The two image index converters map grid text to an
 * index limited to the normal or large image list of the command's owner, and back, with -1 shown
 * as "(none)". The style converter maps the four command styles to and from their names, and the
 * collection converter shows any collection as "(Items)". Name matching throughout goes through
 * Globals.CompareOBDELIXStrings.
 */
using System;
using System.Collections.Generic;
using ObroVik.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Drawing;
using System.Globalization;

namespace ObroVik.IE.Design {
	/// <summary>
	/// Flag-set converter: display text is built from the property's current value, and edited text
	/// is parsed back into ADXIEHTMLSupportedEvents flags.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIEEventsSetConvertor : TypeConverter {
		/// <summary>
		/// Claims every destination type; any destination other than string is passed to the base
		/// class by ConvertTo.
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType) {
			return true;
		}

		/// <summary>
		/// The value argument is ignored: the flags are read again through the context's property
		/// descriptor, so context, its PropertyDescriptor and Instance must all be set.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
			if (destinationType == typeof(string)) {
				string result = string.Empty;

				// The stored value has to unbox as long for this cast to succeed; each flag below
				// is then masked out of it.
				long events = (long)context.PropertyDescriptor.GetValue(context.Instance);

				// Every set flag appends its name followed by ';', in the fixed order of this
				// chain and not in bit order. With heBody and heForm set, the result is
				// "Body;Form;".
				result = (
					((events & (long)ADXIEHTMLSupportedEvents.heAnchors) == (long)ADXIEHTMLSupportedEvents.heAnchors ? "Anchors;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heArea) == (long)ADXIEHTMLSupportedEvents.heArea ? "Area;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heBlock) == (long)ADXIEHTMLSupportedEvents.heBlock ? "Block;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heBody) == (long)ADXIEHTMLSupportedEvents.heBody ? "Body;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heBR) == (long)ADXIEHTMLSupportedEvents.heBR ? "BR;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heButton) == (long)ADXIEHTMLSupportedEvents.heButton ? "Button;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heDocument) == (long)ADXIEHTMLSupportedEvents.heDocument ? "Document;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heEmbed) == (long)ADXIEHTMLSupportedEvents.heEmbed ? "Embed;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heFieldSet) == (long)ADXIEHTMLSupportedEvents.heFieldSet ? "FieldSet;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heFont) == (long)ADXIEHTMLSupportedEvents.heFont ? "Font;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heForm) == (long)ADXIEHTMLSupportedEvents.heForm ? "Form;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heFrame) == (long)ADXIEHTMLSupportedEvents.heFrame ? "Frame;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heFrameSet) == (long)ADXIEHTMLSupportedEvents.heFrameSet ? "FrameSet;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heImage) == (long)ADXIEHTMLSupportedEvents.heImage ? "Image;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heInputButton) == (long)ADXIEHTMLSupportedEvents.heInputButton ? "InputButton;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heInputFile) == (long)ADXIEHTMLSupportedEvents.heInputFile ? "InputFile;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heInputImage) == (long)ADXIEHTMLSupportedEvents.heInputImage ? "InputImage;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heInputText) == (long)ADXIEHTMLSupportedEvents.heInputText ? "InputText;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heLabel) == (long)ADXIEHTMLSupportedEvents.heLabel ? "Label;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heLink) == (long)ADXIEHTMLSupportedEvents.heLink ? "Link;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heList) == (long)ADXIEHTMLSupportedEvents.heList ? "List;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heMap) == (long)ADXIEHTMLSupportedEvents.heMap ? "Map;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heMarquee) == (long)ADXIEHTMLSupportedEvents.heMarquee ? "Marquee;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heObject) == (long)ADXIEHTMLSupportedEvents.heObject ? "Object;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heOption) == (long)ADXIEHTMLSupportedEvents.heOption ? "Option;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heOptionButton) == (long)ADXIEHTMLSupportedEvents.heOptionButton ? "OptionButton;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.hePara) == (long)ADXIEHTMLSupportedEvents.hePara ? "Para;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heParam) == (long)ADXIEHTMLSupportedEvents.heParam ? "Param;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.hePhrase) == (long)ADXIEHTMLSupportedEvents.hePhrase ? "Phrase;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heScript) == (long)ADXIEHTMLSupportedEvents.heScript ? "Script;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heSelect) == (long)ADXIEHTMLSupportedEvents.heSelect ? "Select;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heStyle) == (long)ADXIEHTMLSupportedEvents.heStyle ? "Style;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heTable) == (long)ADXIEHTMLSupportedEvents.heTable ? "Table;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heTableCaption) == (long)ADXIEHTMLSupportedEvents.heTableCaption ? "TableCaption;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heTableCell) == (long)ADXIEHTMLSupportedEvents.heTableCell ? "TableCell;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heTableCol) == (long)ADXIEHTMLSupportedEvents.heTableCol ? "TableCol;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heTableRow) == (long)ADXIEHTMLSupportedEvents.heTableRow ? "TableRow;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heTableSection) == (long)ADXIEHTMLSupportedEvents.heTableSection ? "TableSection;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heTextArea) == (long)ADXIEHTMLSupportedEvents.heTextArea ? "TextArea;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heTitle) == (long)ADXIEHTMLSupportedEvents.heTitle ? "Title;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heDiv) == (long)ADXIEHTMLSupportedEvents.heDiv ? "Div;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heSpan) == (long)ADXIEHTMLSupportedEvents.heSpan ? "Span;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heHtml) == (long)ADXIEHTMLSupportedEvents.heHtml ? "Html;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heHeader) == (long)ADXIEHTMLSupportedEvents.heHeader ? "Header;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heLI) == (long)ADXIEHTMLSupportedEvents.heLI ? "LI;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heUList) == (long)ADXIEHTMLSupportedEvents.heUList ? "UList;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heIFrame) == (long)ADXIEHTMLSupportedEvents.heIFrame ? "IFrame;" : "") +
					((events & (long)ADXIEHTMLSupportedEvents.heWindow) == (long)ADXIEHTMLSupportedEvents.heWindow ? "Window;" : ""));
				// Since every name ends in ';', a non-empty result always ends in one, and it is
				// removed: "Body;Form;" becomes "Body;Form". With no matching flag the text is
				// empty and is shown as "Unknown", which ConvertFrom reads back as no flags.
				if (result.Length > 0) { if (result[result.Length - 1] == ';') { result = result.Remove(result.Length - 1, 1); } }
				else {
					result = "Unknown";
				}
				return result;
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// Claims every source type; ConvertFrom handles strings itself and hands anything else to
		/// the base class.
		/// </summary>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			return true;
		}

		/// <summary>
		/// Turns the grid text back into flags: each name between ';' separators sets its flag.
		/// Order does not matter, and an unrecognised word adds nothing.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			// Each name is looked up separately, so tokens may come in any order. "Form; Body"
			// gives heBody | heForm, the same as "Body;Form".
			if (value is string) {
				// Starts from no flags, so an empty string or "Unknown" yields the zero value.
				ADXIEHTMLSupportedEvents events = (ADXIEHTMLSupportedEvents) 0;
				string properties = (string) value;

				// Each name counts as present when it stands as a whole token, ignoring case, so
				// "FrameSet" does not also set Frame, nor "TableCell" Table.
				if (IndexOfToken(properties, "Anchors") >= 0) { events |= ADXIEHTMLSupportedEvents.heAnchors; }
				if (IndexOfToken(properties, "Area") >= 0) { events |= ADXIEHTMLSupportedEvents.heArea; }
				if (IndexOfToken(properties, "Block") >= 0) { events |= ADXIEHTMLSupportedEvents.heBlock; }
				if (IndexOfToken(properties, "Body") >= 0) { events |= ADXIEHTMLSupportedEvents.heBody; }
				if (IndexOfToken(properties, "BR") >= 0) { events |= ADXIEHTMLSupportedEvents.heBR; }
				if (IndexOfToken(properties, "Button") >= 0) { events |= ADXIEHTMLSupportedEvents.heButton; }
				if (IndexOfToken(properties, "Document") >= 0) { events |= ADXIEHTMLSupportedEvents.heDocument; }
				if (IndexOfToken(properties, "Embed") >= 0) { events |= ADXIEHTMLSupportedEvents.heEmbed; }
				if (IndexOfToken(properties, "FieldSet") >= 0) { events |= ADXIEHTMLSupportedEvents.heFieldSet; }
				if (IndexOfToken(properties, "Font") >= 0) { events |= ADXIEHTMLSupportedEvents.heFont; }
				if (IndexOfToken(properties, "Form") >= 0) { events |= ADXIEHTMLSupportedEvents.heForm; }
				if (IndexOfToken(properties, "Frame") >= 0) { events |= ADXIEHTMLSupportedEvents.heFrame; }
				if (IndexOfToken(properties, "FrameSet") >= 0) { events |= ADXIEHTMLSupportedEvents.heFrameSet; }
				if (IndexOfToken(properties, "Image") >= 0) { events |= ADXIEHTMLSupportedEvents.heImage; }
				if (IndexOfToken(properties, "InputButton") >= 0) { events |= ADXIEHTMLSupportedEvents.heInputButton; }
				if (IndexOfToken(properties, "InputFile") >= 0) { events |= ADXIEHTMLSupportedEvents.heInputFile; }
				if (IndexOfToken(properties, "InputImage") >= 0) { events |= ADXIEHTMLSupportedEvents.heInputImage; }
				if (IndexOfToken(properties, "InputText") >= 0) { events |= ADXIEHTMLSupportedEvents.heInputText; }
				if (IndexOfToken(properties, "Label") >= 0) { events |= ADXIEHTMLSupportedEvents.heLabel; }
				if (IndexOfToken(properties, "Link") >= 0) { events |= ADXIEHTMLSupportedEvents.heLink; }
				if (IndexOfToken(properties, "List") >= 0) { events |= ADXIEHTMLSupportedEvents.heList; }
				if (IndexOfToken(properties, "Map") >= 0) { events |= ADXIEHTMLSupportedEvents.heMap; }
				if (IndexOfToken(properties, "Marquee") >= 0) { events |= ADXIEHTMLSupportedEvents.heMarquee; }
				if (IndexOfToken(properties, "Object") >= 0) { events |= ADXIEHTMLSupportedEvents.heObject; }
				if (IndexOfToken(properties, "Option") >= 0) { events |= ADXIEHTMLSupportedEvents.heOption; }
				if (IndexOfToken(properties, "OptionButton") >= 0) { events |= ADXIEHTMLSupportedEvents.heOptionButton; }
				if (IndexOfToken(properties, "Para") >= 0) { events |= ADXIEHTMLSupportedEvents.hePara; }
				if (IndexOfToken(properties, "Param") >= 0) { events |= ADXIEHTMLSupportedEvents.heParam; }
				if (IndexOfToken(properties, "Phrase") >= 0) { events |= ADXIEHTMLSupportedEvents.hePhrase; }
				if (IndexOfToken(properties, "Script") >= 0) { events |= ADXIEHTMLSupportedEvents.heScript; }
				if (IndexOfToken(properties, "Select") >= 0) { events |= ADXIEHTMLSupportedEvents.heSelect; }
				if (IndexOfToken(properties, "Style") >= 0) { events |= ADXIEHTMLSupportedEvents.heStyle; }
				if (IndexOfToken(properties, "Table") >= 0) { events |= ADXIEHTMLSupportedEvents.heTable; }
				if (IndexOfToken(properties, "TableCaption") >= 0) { events |= ADXIEHTMLSupportedEvents.heTableCaption; }
				if (IndexOfToken(properties, "TableCell") >= 0) { events |= ADXIEHTMLSupportedEvents.heTableCell; }
				if (IndexOfToken(properties, "TableCol") >= 0) { events |= ADXIEHTMLSupportedEvents.heTableCol; }
				if (IndexOfToken(properties, "TableRow") >= 0) { events |= ADXIEHTMLSupportedEvents.heTableRow; }
				if (IndexOfToken(properties, "TableSection") >= 0) { events |= ADXIEHTMLSupportedEvents.heTableSection; }
				if (IndexOfToken(properties, "TextArea") >= 0) { events |= ADXIEHTMLSupportedEvents.heTextArea; }
				if (IndexOfToken(properties, "Title") >= 0) { events |= ADXIEHTMLSupportedEvents.heTitle; }
				if (IndexOfToken(properties, "Window") >= 0) { events |= ADXIEHTMLSupportedEvents.heWindow; }

				// These names are tested after Window and not in the display order of ConvertTo;
				// since results are ORed together, the order of tests has no effect on the
				// outcome.
				if (IndexOfToken(properties, "Div") >= 0) { events |= ADXIEHTMLSupportedEvents.heDiv; }
				if (IndexOfToken(properties, "Span") >= 0) { events |= ADXIEHTMLSupportedEvents.heSpan; }
				if (IndexOfToken(properties, "Html") >= 0) { events |= ADXIEHTMLSupportedEvents.heHtml; }
				if (IndexOfToken(properties, "Header") >= 0) { events |= ADXIEHTMLSupportedEvents.heHeader; }
				if (IndexOfToken(properties, "LI") >= 0) { events |= ADXIEHTMLSupportedEvents.heLI; }
				if (IndexOfToken(properties, "UList") >= 0) { events |= ADXIEHTMLSupportedEvents.heUList; }
				if (IndexOfToken(properties, "IFrame") >= 0) { events |= ADXIEHTMLSupportedEvents.heIFrame; }

				// Returned as the enum type, whereas ConvertTo reads the stored value as long.
				return events;
			}
			else {
				return base.ConvertFrom(context, culture, value);
			}
		}

		/// <summary>The position of name among the ';'-separated tokens of text, ignoring case; -1 if absent.</summary>
		private static int IndexOfToken(string text, string name) {
			// The text is split again for each name tested. Blank pieces, such as those from a
			// trailing ';', never match a name.
			string[] tokens = text.Split(';');
			for (int i = 0; i < tokens.Length; i++) {
				// Surrounding spaces are trimmed before comparing, so " Body " matches "Body"; the
				// index of the first matching token is returned.
				if (Globals.CompareOBDELIXStrings(tokens[i].Trim(), name)) { return i; }
			}
			return -1;
		}
	}

	/// <summary>
	/// Index converter for the normal image list of the command's owner; -1 is the "no image"
	/// value.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIENormalImageIndexConverter : ImageIndexConverter {
		/// <summary>
		/// "(none)" and the empty string both become -1 straight away.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			if (value is string) {
				if (!Globals.CompareOBDELIXStrings((string) value, "(none)") && (string) value != string.Empty) {
					int index = -1;
					// Text that does not parse as an integer throws here; the exception is
					// swallowed and index stays -1.
					try {
						index = Int32.Parse((string) value);
					}
					catch {
					}

					// The index is limited only when a designer host is present and the instance
					// is an ADXIECustomCommand whose owner has a normal image list. Otherwise the
					// parsed number is returned as typed, even if out of range.
					IDesignerHost host = context.GetService(typeof(IDesignerHost)) as IDesignerHost;
					if (host != null) {
						ImageList activeImageList = null;
						if (context.Instance is ADXIECustomCommand) {
							ADXIECustomCommand customCommand = context.Instance as ADXIECustomCommand;
							activeImageList = customCommand.Collection.Owner.NormalImages;
						}
						if (activeImageList != null) {
							// Too large an index is cut to the last image: with 3 images, "7"
							// becomes 2. With an empty list, Count - 1 is -1, so any index becomes
							// "no image".
							if (index >= activeImageList.Images.Count) {
								index = activeImageList.Images.Count - 1;
							}
							else if (index < 0) {
								index = -1;
							}
						}
					}

					return index;
				}
				else {
					return -1;
				}
			}
			else
				return null;
		}

		/// <summary>
		/// destinationType is not checked: any int gives its decimal text, and any other value
		/// gives null.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			if (value is int) {
				if ((int) value >= 0) {
					return ((int) value).ToString();
				}
				else {
					// Every negative index is shown as "(none)", the text that ConvertFrom maps
					// back to -1.
					return "(none)";
				}
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// The drop-down lists the index of every image in the owner's normal list, then -1 at the
		/// end; with 2 images it shows 0, 1 and -1, displayed as "(none)".
		/// </summary>
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
			ImageList imageList = null;
			System.Collections.ArrayList values = new System.Collections.ArrayList();

			if (context.Instance != null) {
				IDesignerHost host = context.GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (host != null) {
					if (context.Instance is ADXIECustomCommand) {
						ADXIECustomCommand customCommand = context.Instance as ADXIECustomCommand;
						imageList = customCommand.Collection.Owner.NormalImages;
					}

					// With no host, a non-command instance, or no image list, the collection stays
					// empty, and -1 is not added either.
					if (imageList != null) {
						for (int i = 0; i < imageList.Images.Count; i++) {
							values.Add(i);
						}

						values.Add(-1);
					}
				}
			}

			TypeConverter.StandardValuesCollection valuesCollection = new TypeConverter.StandardValuesCollection(values);

			return valuesCollection;
		}

		/// <summary>
		/// The drop-down is offered only when the grid has an instance to edit.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			if (context.Instance != null) return true;
			return false;
		}
	}

	/// <summary>
	/// Same rules as the normal image index converter, except that limits and choices come from the
	/// owner's LargeImages list.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIELargeImageIndexConverter : ImageIndexConverter {
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {
			if (value is string) {
				// "(none)" or empty text means no image, -1.
				if (!Globals.CompareOBDELIXStrings((string) value, "(none)") && (string) value != string.Empty) {
					int index = -1;
					try {
						index = Int32.Parse((string) value);
					}
					catch {
					}

					// Without a host, an ADXIECustomCommand instance or a large image list, the
					// parsed index passes through without limits.
					IDesignerHost host = context.GetService(typeof(IDesignerHost)) as IDesignerHost;
					if (host != null) {
						ImageList activeImageList = null;
						if (context.Instance is ADXIECustomCommand) {
							ADXIECustomCommand customCommand = context.Instance as ADXIECustomCommand;
							activeImageList = customCommand.Collection.Owner.LargeImages;
						}
						if (activeImageList != null) {
							// Clamped to the last large image, or to -1 when the list is empty.
							if (index >= activeImageList.Images.Count) {
								index = activeImageList.Images.Count - 1;
							}
							else if (index < 0) {
								index = -1;
							}
						}
					}

					return index;
				}
				else {
					return -1;
				}
			}
			else
				return null;
		}

		/// <summary>
		/// Non-negative ints become decimal text, negatives become "(none)", and anything else
		/// becomes null.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
			if (value is int) {
				if ((int) value >= 0) {
					return ((int) value).ToString();
				}
				else {
					return "(none)";
				}
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// Indices 0 to Count - 1 of the large list come first, then -1; the collection is empty
		/// when no large list can be found.
		/// </summary>
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
			System.Collections.ArrayList values = new System.Collections.ArrayList();
			ImageList imageList = null;

			if (context.Instance != null) {
				IDesignerHost host = context.GetService(typeof(IDesignerHost)) as IDesignerHost;
				if (host != null) {
					if (context.Instance is ADXIECustomCommand) {
						ADXIECustomCommand customCommand = context.Instance as ADXIECustomCommand;
						imageList = customCommand.Collection.Owner.LargeImages;
					}

					if (imageList != null) {
						for (int i = 0; i < imageList.Images.Count; i++) {
							values.Add(i);
						}

						values.Add(-1);
					}
				}
			}

			TypeConverter.StandardValuesCollection valuesCollection = new TypeConverter.StandardValuesCollection(values);

			return valuesCollection;
		}

		/// <summary>
		/// Offered only when an instance is being edited.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			if (context.Instance != null) return true;
			return false;
		}
	}

	/// <summary>
	/// Converts ADXIECommandStyle values to and from their display names for the grid.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ADXIECommandStyleConvertor : TypeConverter {
		public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType) {
			return true;
		}

		/// <summary>
		/// Only the four known styles get a name here. Other values, including an enum value
		/// outside these four, go to the base converter.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
			if (value is ADXIECommandStyle) {
				ADXIECommandStyle commandStyle = (ADXIECommandStyle) value;

				switch (commandStyle) {
					case ADXIECommandStyle.csButton: {
							return "Button";
						}
					case ADXIECommandStyle.csToggleButton: {
							return "ToggleButton";
						}
					case ADXIECommandStyle.csDropDown: {
							return "DropDown";
						}
					case ADXIECommandStyle.csWholeDropDown: {
							return "WholeDropDown";
						}
				}
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			return true;
		}

		/// <summary>
		/// Text is compared with the four names in turn through Globals.CompareOBDELIXStrings, and
		/// the first match wins.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			if (value is string) {
				string commandStyle = (string) value;

				if (commandStyle != string.Empty) {
					if (Globals.CompareOBDELIXStrings(commandStyle, "Button"))
						return ADXIECommandStyle.csButton;
					if (Globals.CompareOBDELIXStrings(commandStyle, "ToggleButton"))
						return ADXIECommandStyle.csToggleButton;
					if (Globals.CompareOBDELIXStrings(commandStyle, "DropDown"))
						return ADXIECommandStyle.csDropDown;
					if (Globals.CompareOBDELIXStrings(commandStyle, "WholeDropDown"))
						return ADXIECommandStyle.csWholeDropDown;
				}

				// Empty or unrecognised text falls back to csButton, so no string ever produces an
				// error here.
				return ADXIECommandStyle.csButton;
			}

			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// Fixed choice list in the same order as the names in ConvertTo; it does not depend on the
		/// context.
		/// </summary>
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
			System.Collections.ArrayList values = new System.Collections.ArrayList();
			values.Add(ADXIECommandStyle.csButton);
			values.Add(ADXIECommandStyle.csToggleButton);
			values.Add(ADXIECommandStyle.csDropDown);
			values.Add(ADXIECommandStyle.csWholeDropDown);

			return new TypeConverter.StandardValuesCollection(values);
		}

		/// <summary>
		/// A null context would fail on context.Instance; the list is offered only when an instance
		/// is being edited.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			if (context.Instance != null) return true;
			return false;
		}
	}

    /// <summary>
    /// Shows menu item collections in the grid as a fixed label rather than by their contents.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ADXIEMenuItemsCollectionConverter : System.ComponentModel.CollectionConverter {
        public ADXIEMenuItemsCollectionConverter() {
        }
        
        /// <summary>
        /// Converts the given value object to the specified destination type.
        /// </summary>
        /// <param name="context">The ITypeDescriptorContext that indicates context (if any).</param>
        /// <param name="culture">The CultureInfo to use. This is usually derived from Culture.</param>
        /// <param name="value">The object value to convert.</param>
        /// <param name="destinationType">The Type to convert the object to.</param>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destinationType) {
            // Any ICollection, empty or not, is shown as "(Items)"; other values and destination
            // types go to CollectionConverter.
            if ((destinationType == typeof(string)) && (value is System.Collections.ICollection)) {
                return "(Items)";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
