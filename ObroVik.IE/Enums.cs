using System;

namespace ObroVik.IE
{
	/// <summary>
	/// The HTML element kinds whose events a module handles. The editor names the flags plainly
	/// (Anchors), the converter with the "he" prefix (heAnchors); both name the same bits.
	/// </summary>
	[Flags]
	public enum ADXIEHTMLSupportedEvents : long
	{
		Anchors = 1L << 0,
		Area = 1L << 1,
		Block = 1L << 2,
		Body = 1L << 3,
		BR = 1L << 4,
		Button = 1L << 5,
		Div = 1L << 6,
		Document = 1L << 7,
		Embed = 1L << 8,
		FieldSet = 1L << 9,
		Font = 1L << 10,
		Form = 1L << 11,
		Frame = 1L << 12,
		FrameSet = 1L << 13,
		Header = 1L << 14,
		Html = 1L << 15,
		IFrame = 1L << 16,
		Image = 1L << 17,
		InputButton = 1L << 18,
		InputFile = 1L << 19,
		InputImage = 1L << 20,
		InputText = 1L << 21,
		Label = 1L << 22,
		LI = 1L << 23,
		Link = 1L << 24,
		List = 1L << 25,
		Map = 1L << 26,
		Marquee = 1L << 27,
		Object = 1L << 28,
		Option = 1L << 29,
		OptionButton = 1L << 30,
		Para = 1L << 31,
		Param = 1L << 32,
		Phrase = 1L << 33,
		Script = 1L << 34,
		Select = 1L << 35,
		Span = 1L << 36,
		Style = 1L << 37,
		Table = 1L << 38,
		TableCaption = 1L << 39,
		TableCell = 1L << 40,
		TableCol = 1L << 41,
		TableRow = 1L << 42,
		TableSection = 1L << 43,
		TextArea = 1L << 44,
		Title = 1L << 45,
		UList = 1L << 46,
		Window = 1L << 47,
		heAnchors = Anchors,
		heArea = Area,
		heBlock = Block,
		heBody = Body,
		heBR = BR,
		heButton = Button,
		heDiv = Div,
		heDocument = Document,
		heEmbed = Embed,
		heFieldSet = FieldSet,
		heFont = Font,
		heForm = Form,
		heFrame = Frame,
		heFrameSet = FrameSet,
		heHeader = Header,
		heHtml = Html,
		heIFrame = IFrame,
		heImage = Image,
		heInputButton = InputButton,
		heInputFile = InputFile,
		heInputImage = InputImage,
		heInputText = InputText,
		heLabel = Label,
		heLI = LI,
		heLink = Link,
		heList = List,
		heMap = Map,
		heMarquee = Marquee,
		heObject = Object,
		heOption = Option,
		heOptionButton = OptionButton,
		hePara = Para,
		heParam = Param,
		hePhrase = Phrase,
		heScript = Script,
		heSelect = Select,
		heSpan = Span,
		heStyle = Style,
		heTable = Table,
		heTableCaption = TableCaption,
		heTableCell = TableCell,
		heTableCol = TableCol,
		heTableRow = TableRow,
		heTableSection = TableSection,
		heTextArea = TextArea,
		heTitle = Title,
		heUList = UList,
		heWindow = Window
	}

	/// <summary>A command's style; the ADXIE names are the ones the style editor uses.</summary>
	public enum ADXIECommandStyle
	{
		csButton = 1,
		csToggleButton = 2,
		csDropDown = 4,
		csWholeDropDown = 8,
		ADXIEButton = csButton,
		ADXIEToggleButton = csToggleButton
	}

	/// <summary>The Internet Explorer menu a command is shown in.</summary>
	[Flags]
	public enum ADXIECommandMenuType
	{
		DontShow = 0,
		Help = 1,
		Tools = 2
	}

	public enum ADXIELoadBehavior
	{
		Disconnected = 0,
		LoadAtStartup = 1,
		LoadOnDemand = 2
	}

	public enum ADXIEToolBarPosition
	{
		Default = 0,
		NewRow = 1
	}

	/// <summary>The context menus of Internet Explorer an item is added to; none set means all.</summary>
	[Flags]
	public enum ADXIEMenuContexts : byte
	{
		Default = 1,
		Images = 2,
		Controls = 4,
		Tables = 8,
		TextSelection = 16,
		Anchor = 32
	}
}
