namespace ObroVik.IE.Wizard
{
	using System;
	using System.Globalization;
	using ObroVik.Projects.Common;

	/// <summary>
	/// The WiX user interface pieces the setup wizard writes, per language (by LCID; 0 is the
	/// neutral language), made from the templates in UIMultiLang: BaseUI_* is the inline UI of a
	/// single-language product, Strings_* the .wxl strings of a language, StandardUI_* the
	/// dialog source of a single-language dual setup and StandardUI_multilang[_dual] that of a
	/// multi-language one. Every language carries the English texts.
	/// </summary>
	internal static class UIMultiLangResources
	{
		/// <summary>
		/// Resource names are this prefix plus the template file name, so a renamed or moved
		/// template needs the prefix changed here.
		/// </summary>
		private static string Get(string fileName)
		{
			return Utilities.GetEmbeddedText("ObroVik.IE.Wizard.UIMultiLang." + fileName);
		}

		private static string BaseUI(int lcid)
		{
			return Get("BaseUI.wxi");
		}

		private static string Strings(int lcid)
		{
			// LCID 0 has no culture of its own, so the codepage comes from the 1033 culture while
			// {Culture} becomes "neutral" and {LCID} stays "0".
			CultureInfo culture = new CultureInfo(lcid == 0 ? 1033 : lcid);
			return Get("Strings.wxl").Replace("{Culture}", lcid == 0 ? "neutral" : culture.Name)
				.Replace("{Codepage}", culture.TextInfo.ANSICodePage.ToString()).Replace("{LCID}", lcid.ToString());
		}

		private static string Dialogs(bool dual)
		{
			string text = Get("StandardUI.wxs");
			if (!dual) return text.Replace("@DUAL@", string.Empty).Replace("@DUALPROPS@", string.Empty);
			return text.Replace("@DUAL@",
				"        <Control Id=\"Scope\" Type=\"RadioButtonGroup\" X=\"20\" Y=\"70\" Width=\"330\" Height=\"40\" Property=\"ALLUSERS\" />\r\n")
				.Replace("@DUALPROPS@",
				"    <Property Id=\"ALLUSERS\" Value=\"1\" />\r\n" +
				"    <UI>\r\n      <RadioButtonGroup Property=\"ALLUSERS\">\r\n" +
				"        <RadioButton Value=\"1\" X=\"0\" Y=\"0\" Width=\"330\" Height=\"18\" Text=\"!(loc.AllUsers)\" />\r\n" +
				"        <RadioButton Value=\"{}\" X=\"0\" Y=\"20\" Width=\"330\" Height=\"18\" Text=\"!(loc.OnlyMe)\" />\r\n" +
				"      </RadioButtonGroup>\r\n    </UI>\r\n");
		}

		/// <summary>The dual dialogs with the texts of the language written in, for a setup with no .wxl files.</summary>
		private static string StandardUI(int lcid)
		{
			// Uses the dual dialogs, so a single-language dual setup always offers the per-machine
			// or per-user choice.
			string text = Dialogs(true);
			// Each String element must open and close on one line. The value is taken between the
			// first '>' and the last "</" of that line, and the '\r' left by splitting on '\n'
			// falls after it.
			foreach (string line in Strings(lcid).Split('\n'))
			{
				int start = line.IndexOf("<String Id=\"", StringComparison.Ordinal);
				if (start < 0) continue;
				// 12 is the length of <String Id=", so the id runs from there to the next quote.
				string id = line.Substring(start + 12, line.IndexOf('"', start + 12) - start - 12);
				string value = line.Substring(line.IndexOf('>') + 1, line.LastIndexOf("</", StringComparison.Ordinal) - line.IndexOf('>') - 1);
				// Values are copied as written in the .wxl, entities included. Any reference with
				// no matching id stays as !(loc.X).
				text = text.Replace("!(loc." + id + ")", value);
			}
			return text;
		}

		/// <summary>
		/// These keep their !(loc.*) references, which the .wxl files of each language resolve.
		/// </summary>
		internal static string StandardUI_multilang { get { return Dialogs(false); } }
		internal static string StandardUI_multilang_dual { get { return Dialogs(true); } }

		/// <summary>
		/// The BaseUI_, Strings_ and StandardUI_ lists cover the same languages, so a language
		/// added to one list needs the other two.
		/// </summary>
		internal static string BaseUI_0 { get { return BaseUI(0); } }
		internal static string BaseUI_1028 { get { return BaseUI(1028); } }
		internal static string BaseUI_1029 { get { return BaseUI(1029); } }
		internal static string BaseUI_1031 { get { return BaseUI(1031); } }
		internal static string BaseUI_1033 { get { return BaseUI(1033); } }
		internal static string BaseUI_1036 { get { return BaseUI(1036); } }
		internal static string BaseUI_1040 { get { return BaseUI(1040); } }
		internal static string BaseUI_1041 { get { return BaseUI(1041); } }
		internal static string BaseUI_1042 { get { return BaseUI(1042); } }
		internal static string BaseUI_1045 { get { return BaseUI(1045); } }
		internal static string BaseUI_1046 { get { return BaseUI(1046); } }
		internal static string BaseUI_1049 { get { return BaseUI(1049); } }
		internal static string BaseUI_1055 { get { return BaseUI(1055); } }
		internal static string BaseUI_2052 { get { return BaseUI(2052); } }
		internal static string BaseUI_3082 { get { return BaseUI(3082); } }

		internal static string Strings_0 { get { return Strings(0); } }
		internal static string Strings_1028 { get { return Strings(1028); } }
		internal static string Strings_1029 { get { return Strings(1029); } }
		internal static string Strings_1031 { get { return Strings(1031); } }
		internal static string Strings_1033 { get { return Strings(1033); } }
		internal static string Strings_1036 { get { return Strings(1036); } }
		internal static string Strings_1040 { get { return Strings(1040); } }
		internal static string Strings_1041 { get { return Strings(1041); } }
		internal static string Strings_1042 { get { return Strings(1042); } }
		internal static string Strings_1045 { get { return Strings(1045); } }
		internal static string Strings_1046 { get { return Strings(1046); } }
		internal static string Strings_1049 { get { return Strings(1049); } }
		internal static string Strings_1055 { get { return Strings(1055); } }
		internal static string Strings_2052 { get { return Strings(2052); } }
		internal static string Strings_3082 { get { return Strings(3082); } }

		internal static string StandardUI_0 { get { return StandardUI(0); } }
		internal static string StandardUI_1028 { get { return StandardUI(1028); } }
		internal static string StandardUI_1029 { get { return StandardUI(1029); } }
		internal static string StandardUI_1031 { get { return StandardUI(1031); } }
		internal static string StandardUI_1033 { get { return StandardUI(1033); } }
		internal static string StandardUI_1036 { get { return StandardUI(1036); } }
		internal static string StandardUI_1040 { get { return StandardUI(1040); } }
		internal static string StandardUI_1041 { get { return StandardUI(1041); } }
		internal static string StandardUI_1042 { get { return StandardUI(1042); } }
		internal static string StandardUI_1045 { get { return StandardUI(1045); } }
		internal static string StandardUI_1046 { get { return StandardUI(1046); } }
		internal static string StandardUI_1049 { get { return StandardUI(1049); } }
		internal static string StandardUI_1055 { get { return StandardUI(1055); } }
		internal static string StandardUI_2052 { get { return StandardUI(2052); } }
		internal static string StandardUI_3082 { get { return StandardUI(3082); } }
	}
}
