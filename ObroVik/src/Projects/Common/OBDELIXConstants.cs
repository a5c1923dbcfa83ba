/*
 * Holds the fixed identifiers that the rest of the program looks up instead of spelling out: COM
 * and type-library GUID strings, strong assembly names per host application, registry key paths
 * and format templates, window class names, command IDs and project-kind GUIDs. The class has no
 * state beyond these values and no methods, so nothing here needs calling in any order. Several
 * groups are parallel arrays that share an index: the five per-application arrays line up on one
 * slot per host application, and every *_PIANames array lines up on one slot per version. Editing
 * one array of a group means editing every array in that group at the same position.
 */
using System;
using System.Runtime.InteropServices;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// ComVisible(false) keeps this type out of what the assembly exposes to COM, even when the
	/// assembly as a whole is marked COM-visible.
	/// </summary>
	[ComVisible(false)]
	internal class OBDELIXConstants
	{
		#region GUID constants

		/// <summary>
		/// The trailing backslash lets callers append a product name directly.
		/// obdelixProductInstRegKey below is exactly this string plus obdelixProductName plus a
		/// closing backslash, so the three values must change together.
		/// </summary>
		public const string obdelixInstRegKey = @"SOFTWARE\ObroVik\InstalledProducts\";

		/// <summary>
		/// These GUID strings have no braces, while the ones from ExcelID onward have them. Guid
		/// parsing accepts both forms, but a plain string comparison against a braced value will
		/// not match, so keep each group's format when adding entries.
		/// </summary>
		public const string RTDUpdateEventID = "A43788C1-D91B-11D3-8F39-00C04F3651B8";
		public const string RtdServerID = "EC0E6191-DB51-11D3-8F3E-00C04F3651B8";
		public const string OBDELIXLibraryID = "00000000-0000-0000-0000-000000000000";
		public const string CreateITypeLibID = "00020406-0000-0000-C000-000000000046";
		public const string AssemblyCacheID = "E707DCDE-D1CD-11D2-BAB9-00C04F8ECEAE";
		/// <summary>
		/// Unlike its neighbours, this value has lowercase hex digits ("11d2"). Parsing it as a
		/// Guid ignores case, but an ordinal string comparison does not.
		/// </summary>
		public const string AssemblyNameID = "CD193BC0-B4BC-11d2-9833-00C04FC31D2E";
		public const string InstallReferenceItemID = "582DAC66-E678-449F-ABA6-6FAAEC8A9394";
		public const string InstallReferenceEnumID = "56B1A988-7C0C-4AA2-8639-C3EB5A90226F";
		public const string ExcelID = "{00020813-0000-0000-C000-000000000046}";
		public const string WordID = "{00020905-0000-0000-C000-000000000046}";
		public const string OutlookID = "{00062FFF-0000-0000-C000-000000000046}";
		public const string PowerPointID = "{91493440-5A91-11CF-8700-00AA0060263B}";
		public const string AccessID = "{4AFFC9A0-5F99-101B-AF4E-00AA003F0F07}";
		public const string ProjectID = "{A7107640-94DF-1068-855E-00DD01075445}";
		public const string FrontPageID = "{3824BCD5-7042-11CE-8E17-0020AF9F9648}";
		public const string MapPointID = "{15A40120-24D2-4FDB-8155-5F65FCE7017F}";
		public const string VisioID = "{00021A98-0000-0000-C000-000000000046}";
		public const string PublisherID = "{0002123C-0000-0000-C000-000000000046}";
		public const string OfficeID = "{2DF8D04C-5BFA-101B-BDE5-00AA0044DE52}";
		public const string VBEID = "{0002E157-0000-0000-C000-000000000046}";
		public const string InfoPathID = "{FD34A360-115F-43CA-8D6F-BBD45FD6F828}";
		/// <summary>
		/// Differs from InfoPathID in a single hex digit, so check both when editing either one.
		/// </summary>
		public const string InfoPath64ID = "{FD34A370-115F-43CA-8D6F-BBD45FD6F828}";
		public const string OneNoteID = "{0EA692EE-BB50-4E3C-AEF0-356D91732725}";

		public const string DAOID = "{00025E01-0000-0000-C000-000000000046}";
		public const string ADODBID = "{EF53050B-882E-4776-B643-EDA472E8E3F2}";
		public const string IEID = "{EAB22AC0-30C1-11CF-A7EB-0000C05BAE0B}";

		/// <summary>
		/// Each *_PIANames array holds six strong assembly display names (name, version, culture,
		/// public key token), one per version slot, and every array here has exactly six entries. A
		/// lookup with index i in one array refers to the same slot in all the others, so a new
		/// slot must be added to every array. In most arrays the last two slots hold the same 15.0
		/// name.
		/// </summary>
		public static readonly string[] Office_PIANames = {"Office, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
                                                           "Office, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
                                                           "Office, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                   "Office, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                   "Office, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C" ,
		                                                   "Office, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		/// <summary>
		/// The first slot carries version 10.0.4504.0 with a different public key token from the
		/// later slots. Code that loads by name gets whichever exact identity sits in the chosen
		/// slot, because the full display name includes version and token.
		/// </summary>
		public static readonly string[] Excel_PIANames = {"Microsoft.Office.Interop.Excel, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                  "Microsoft.Office.Interop.Excel, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
		                                                  "Microsoft.Office.Interop.Excel, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                  "Microsoft.Office.Interop.Excel, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                  "Microsoft.Office.Interop.Excel, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                  "Microsoft.Office.Interop.Excel, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] Word_PIANames = {"Microsoft.Office.Interop.Word, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                 "Microsoft.Office.Interop.Word, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
		                                                 "Microsoft.Office.Interop.Word, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                 "Microsoft.Office.Interop.Word, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                 "Microsoft.Office.Interop.Word, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                 "Microsoft.Office.Interop.Word, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] Outlook_PIANames = {"Microsoft.Office.Interop.Outlook, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                    "Microsoft.Office.Interop.Outlook, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
		                                                    "Microsoft.Office.Interop.Outlook, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                    "Microsoft.Office.Interop.Outlook, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                    "Microsoft.Office.Interop.Outlook, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                    "Microsoft.Office.Interop.Outlook, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] PowerPoint_PIANames = {"Microsoft.Office.Interop.PowerPoint, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                       "Microsoft.Office.Interop.PowerPoint, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
		                                                       "Microsoft.Office.Interop.PowerPoint, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                       "Microsoft.Office.Interop.PowerPoint, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                       "Microsoft.Office.Interop.PowerPoint, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                       "Microsoft.Office.Interop.PowerPoint, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] Access_PIANames = {"Microsoft.Office.Interop.Access, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                   "Microsoft.Office.Interop.Access, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
		                                                   "Microsoft.Office.Interop.Access, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                   "Microsoft.Office.Interop.Access, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                   "Microsoft.Office.Interop.Access, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                   "Microsoft.Office.Interop.Access, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] Project_PIANames = {"Microsoft.Office.Interop.MSProject, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                    "Microsoft.Office.Interop.MSProject, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
		                                                    "Microsoft.Office.Interop.MSProject, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                    "Microsoft.Office.Interop.MSProject, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                    "Microsoft.Office.Interop.MSProject, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                    "Microsoft.Office.Interop.MSProject, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		/// <summary>
		/// Only the first two slots hold names; the other four are empty strings. A caller indexing
		/// by slot gets an empty string for those positions, not an exception, so it must check
		/// before loading.
		/// </summary>
		public static readonly string[] FrontPage_PIANames = {"Microsoft.Office.Interop.FrontPage, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                      "Microsoft.Office.Interop.FrontPage, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c","","","","",};
		/// <summary>
		/// Has the same slot layout as FrontPage_PIANames: names only in slots 0 and 1.
		/// </summary>
		public static readonly string[] FrontPageEditor_PIANames = {"Microsoft.Office.Interop.FrontPageEditor, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                            "Microsoft.Office.Interop.FrontPageEditor, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c","","","","",};
		public static readonly string[] Visio_PIANames = {"Microsoft.Office.Interop.Visio, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                  "Microsoft.Office.Interop.Visio, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
		                                                  "Microsoft.Office.Interop.Visio, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                  "Microsoft.Office.Interop.Visio, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                  "Microsoft.Office.Interop.Visio, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                  "Microsoft.Office.Interop.Visio, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		public static readonly string[] Publisher_PIANames = {"Microsoft.Office.Interop.Publisher, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                      "Microsoft.Office.Interop.Publisher, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
		                                                      "Microsoft.Office.Interop.Publisher, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                      "Microsoft.Office.Interop.Publisher, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                      "Microsoft.Office.Interop.Publisher, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                      "Microsoft.Office.Interop.Publisher, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		/// <summary>
		/// Versioned like the Office application arrays, but under the Microsoft.Vbe.Interop name
		/// rather than Microsoft.Office.Interop.*.
		/// </summary>
		public static readonly string[] Vbe_PIANames = {"Microsoft.Vbe.Interop, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                "Microsoft.Vbe.Interop, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
		                                                "Microsoft.Vbe.Interop, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                "Microsoft.Vbe.Interop, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                "Microsoft.Vbe.Interop, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                "Microsoft.Vbe.Interop, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		/// <summary>
		/// The first two slots are empty strings; names start at slot 2 with version 12.0.0.0.
		/// </summary>
		public static readonly string[] InfoPath_PIANames = {"","","Microsoft.Office.Interop.InfoPath, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                     "Microsoft.Office.Interop.InfoPath, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                     "Microsoft.Office.Interop.InfoPath, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                     "Microsoft.Office.Interop.InfoPath, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		/// <summary>
		/// Only slot 2 holds a name, yet the array keeps all six slots so its indexing matches the
		/// other *_PIANames arrays.
		/// </summary>
		public static readonly string[] InfoPathXml_PIANames = {"","","Microsoft.Office.Interop.InfoPath.Xml, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C","","","",};
		public static readonly string[] OneNote_PIANames = {"","","",
		                                                    "Microsoft.Office.Interop.OneNote, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                    "Microsoft.Office.Interop.OneNote, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C",
		                                                    "Microsoft.Office.Interop.OneNote, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71E9BCE111E9429C"};
		
		/// <summary>
		/// Slots 0–2 repeat the same dao 10.0 name, and slots 3–5 switch to a different assembly
		/// name, Microsoft.Office.Interop.Access.Dao. For example, slot 3 resolves to the 14.0
		/// Access.Dao name rather than to "dao".
		/// </summary>
		public static readonly string[] DAO_PIANames = {"dao, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35","dao, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                "dao, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
		                                                "Microsoft.Office.Interop.Access.Dao, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
														"Microsoft.Office.Interop.Access.Dao, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
														"Microsoft.Office.Interop.Access.Dao, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c"};
		/// <summary>
		/// All six slots hold the identical ADODB 7.0.3300.0 name, so any slot index yields the
		/// same assembly.
		/// </summary>
		public static readonly string[] ADODB_PIANames = {"ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a","ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
		                                                  "ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a","ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
														  "ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a","ADODB, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"};
		/// <summary>
		/// Only slot 0 is filled; indexes 1–5 return empty strings.
		/// </summary>
		public static readonly string[] OWC_PIANames = {"Microsoft.Office.Interop.Owc, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35","","","","",""};
		/// <summary>
		/// Same layout as OWC_PIANames: a single name at slot 0.
		/// </summary>
		public static readonly string[] MSCOMCtl_PIANames = {"mscomctl, Version=10.0.4504.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35","","","","",""};
		
		#endregion
		
		/// <summary>
		/// There are three fixed names. Reordering them or inserting one in the middle changes the
		/// index of every later name for any code that maps names and positions to each other.
		/// </summary>
		public static readonly string[] obdelixStartModeNames = {"FIRSTSTART", "NORMAL", "UNINSTALL"};
		
		/// <summary>
		/// This is the first of five parallel arrays (display names, keys, ProgIDs, IIDs, process
		/// names), and each has thirteen entries. Index 0 is a placeholder, and indexes 1–12 name
		/// the same host application in each array. For example, index 6 gives "Microsoft Project"
		/// here, "MS Project" in the keys, "MSProject.Application" as the ProgID and "msproject" as
		/// the process name.
		/// </summary>
		public static readonly string[] obdelixOfficeAppNames = {"(None)", "Excel", "Word", "Outlook", "PowerPoint", "Access", "Microsoft Project",
		                                                     "FrontPage", "Microsoft MapPoint", "Visio", "Microsoft Publisher", "Microsoft Office InfoPath",
		                                                     "Microsoft Office OneNote"};
		/// <summary>
		/// These are shorter forms of the display names. They differ from obdelixOfficeAppNames for
		/// Project, MapPoint, Publisher, InfoPath and OneNote, so the two arrays cannot stand in
		/// for each other.
		/// </summary>
		public static readonly string[] obdelixOfficeAppKeys = {"(None)", "Excel", "Word", "Outlook", "PowerPoint", "Access", "MS Project",
		                                                    "FrontPage", "MapPoint", "Visio", "Publisher", "InfoPath", "OneNote"};
		/// <summary>
		/// Most entries follow the "&lt;App&gt;.Application" ProgID pattern. Visio, at index 9,
		/// uses "Visio.InvisibleApp" instead, so a ProgID cannot be built from the key name.
		/// </summary>
		public static readonly string[] obdelixOfficeProgIDs = {"(None)", "Excel.Application", "Word.Application", "Outlook.Application", "PowerPoint.Application",
		                                                    "Access.Application", "MSProject.Application", "FrontPage.Application", "MapPoint.Application",
		                                                    "Visio.InvisibleApp", "Publisher.Application", "InfoPath.Application", "OneNote.Application"};
		/// <summary>
		/// Each entry is an interface ID, in the same order as obdelixOfficeAppNames. Entry 0 is
		/// the "(None)" text, not a GUID, so parse only from index 1 on.
		/// </summary>
		public static readonly String[] obdelixOfficeIIDs = {"(None)", "{000208D5-0000-0000-C000-000000000046}", "{00020970-0000-0000-C000-000000000046}", 
		                                                 "{00063001-0000-0000-C000-000000000046}", "{91493442-5A91-11CF-8700-00AA0060263B}", "{68CCE6C0-6129-101B-AF4E-00AA003F0F07}",
		                                                 "{00020AFF-0000-0000-C000-000000000046}", "{04DF1014-7007-11D1-83BC-006097ABE675}", "{D6D389CE-1781-47A0-8984-4349687F65D6}",
		                                                 "{000D0700-0000-0000-C000-000000000046}", "{0002123E-0000-0000-C000-000000000046}", 
		                                                 "{096CD72E-0786-11D1-95FA-0080C78EE3BB}", "{452AC71A-B655-4967-A208-A4CC39DD7949}"};

		/// <summary>
		/// Process names are lowercase and have no ".exe" suffix. Several are not the application
		/// key: Word is "winword", PowerPoint is "powerpnt", Access is "msaccess" and Publisher is
		/// "mspub". Index 0 is an empty string here rather than the "(None)" used in the sibling
		/// arrays.
		/// </summary>
		public static readonly string[] obdelixOfficeProcessNames = {"", "excel", "winword", "outlook", "powerpnt", "msaccess", "msproject",
		                                                         "frontpage", "mappoint", "visio", "mspub", "infopath", "onenote"};

		#region ObroVik Registry constants

		// ObroVik registry keys
		public const string obdelixAddInRegKey = "Software\\Microsoft\\Office\\{0}\\AddIns\\{1}";
		/// <summary>
		/// Unlike obdelixAddInRegKey, the Office version is fixed at 12.0 in this template. Only
		/// {0} and {1} are filled by string.Format, so this key does not follow other Office
		/// versions.
		/// </summary>
		public const string obdelixDocInspectorRegKey = "Software\\Microsoft\\Office\\12.0\\{0}\\Document Inspectors\\{1}";
		/// <summary>
		/// This template has no Office version segment: {0} goes straight after
		/// "Software\Microsoft". Formatting it with "Visio" and an add-in name gives
		/// "Software\Microsoft\Visio\AddIns\&lt;name&gt;".
		/// </summary>
		public const string obdelixMapPointAndVisioRegKey = "Software\\Microsoft\\{0}\\AddIns\\{1}";
		/// <summary>
		/// The template already contains ".0", so callers pass only the major version. For example,
		/// string.Format with 12 gives "Software\Microsoft\Office\12.0\Excel\Options", while
		/// passing "12.0" would produce "12.0.0".
		/// </summary>
		public const string obdelixExcelAutomationAddInRegKey = "Software\\Microsoft\\Office\\{0}.0\\Excel\\Options";
		/// <summary>
		/// This key also takes only the major version for {0}, the same way as
		/// obdelixExcelAutomationAddInRegKey.
		/// </summary>
		public const string obdelixExcelAddInManagerRegKey = "Software\\Microsoft\\Office\\{0}.0\\Excel\\Add-in Manager";
		/// <summary>
		/// This is the Word counterpart of the Excel options key and follows the same
		/// major-version-only {0} rule.
		/// </summary>
		public const string obdelixWordAutomationAddInRegKey = "Software\\Microsoft\\Office\\{0}.0\\Word\\Options";

		// Application event class names
		public const string obdelixOutlookApplicationEventsClassName = "Microsoft Outlook Events";
		/// <summary>
		/// These strings are matched as exact text, so spacing and capitalization must stay as
		/// written.
		/// </summary>
		public const string obdelixWordApplicationEventsClassName = "Microsoft Word Events";
		public const string obdelixExcelApplicationEventsClassName = "Microsoft Excel Events";
		public const string obdelixProjectApplicationEventsClassName = "Microsoft Project Events";
		public const string obdelixPowerPointApplicationEventsClassName = "Microsoft PowerPoint Events";
		public const string obdelixVisioApplicationEventsClassName = "Microsoft Visio Events";
		public const string obdelixMapPointApplicationEventsClassName = "Microsoft MapPoint Events";
		public const string obdelixPublisherApplicationEventsClassName = "Microsoft Publisher Events";
		public const string obdelixFrontPageApplicationEventsClassName = "Microsoft FrontPage Events";
		public const string obdelixAccessApplicationEventsClassName = "Microsoft Access Events";
		public const string obdelixInfoPathApplicationEventsClassName = "Microsoft InfoPath Events";
		public const string obdelixOneNoteApplicationEventsClassName = "Microsoft OneNote Events";

		// 3rd-party installer search constants
		public const string InstallerAttributeName = "msi";
		/// <summary>
		/// This attribute name, together with CustomActionClassAttributeName, names the two
		/// attributes that carry a custom action's assembly and its class.
		/// </summary>
		public const string CustomActionAttributeName = "customActionAssembly";
		public const string CustomActionClassAttributeName = "customActionClass";
		/// <summary>
		/// This is a directory name, not an attribute name, so it is used as a path segment rather
		/// than as an attribute key.
		/// </summary>
		public const string CustomActionWebDirName = "actions";
		public const string PrerequisitesWebDirName = "prerequisites";

		#endregion

		#region PowerPack command constants

		/// <summary>
		/// The command IDs run in sequence from 0x0600 to 0x0609. Each must stay unique within its
		/// command set, so a new command takes the next free value, 0x060A.
		/// </summary>
		public const int cmdidRegisterCTXCommand = 0x0600;
		public const int cmdidUnregisterCTXCommand = 0x0601;
		public const int cmdidPublishCTXCommand = 0x0602;
		public const int cmdidCreateSetupCTXCommand	= 0x0603;
		public const int cmdidRegisterBuildCommand = 0x0604;
		public const int cmdidUnregisterBuildCommand = 0x0605;
		public const int cmdidPublishProjectCommand = 0x0606;
		public const int cmdidCreateSetupProjectCommand = 0x0607;
		public const int cmdidSignCTXCommand = 0x0608;
		public const int cmdidSignProjectCommand = 0x0609;

		#endregion
	
		#region ObroVik product constants

		/// <summary>
		/// Project-kind GUIDs are kept as braced uppercase strings. Compare them without regard to
		/// case, or parse them as Guid, if the other value may come in a different letter case.
		/// </summary>
		public const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
		public const string VBProjectKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
		public const string VCProjectKind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
		public const string JSharpProjectKind = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
		public const string ChromeProjectKind = "{656346D9-4656-40DA-A068-22D5425D4639}";
		public const string DeploymentProjectKind = "{54435603-DBB4-11D2-8724-00A0C9A8B90C}";
		public const string SolutionFolderKind = "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}";
		public const string ProjectFolderKind = "{6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C}";
		public const string MiscellaneousProjectKind = "{66A2671D-8FB5-11D2-AA7E-00C04F688DDE}";
		
		/// <summary>
		/// The minimum version is split into two ints. A minimum of 3.5 reads as major 3, minor 5,
		/// and both values must be read together to mean that.
		/// </summary>
		public const int MajorMinimumVersion = 3;
		public const int MinorMinimumVersion = 5;

		// ObroVik for IE constants
		public const string obdelixProductName = "ObroVik for Internet Explorer and .NET";
		public const string obdelixProductShortName = "ObroVik for Internet Explorer";
		public const string obdelixProductResourcesName = "ObroVik for Internet Explorer and .NET Resources Library";
		/// <summary>
		/// Like obdelixInstRegKey, these verbatim registry paths end with a backslash, so callers
		/// can append a subkey or value path directly.
		/// </summary>
		public const string obdelixProductRegKey = @"SOFTWARE\ObroVik\ObroVik for Internet Explorer\";
		public const string obdelixProductTrialRegKey = @"SOFTWARE\ObroVik\OBDELIX IE NET 9 Trial\";
		public const string obdelixProductInstRegKey = @"SOFTWARE\ObroVik\InstalledProducts\ObroVik for Internet Explorer and .NET\";
		public const string obdelixProductSettingsRegKey = @"SOFTWARE\ObroVik\User Settings\ObroVik for Internet Explorer and .NET\";

		/// <summary>
		/// These GUIDs are parsed when the class is first used. A malformed string here would throw
		/// during type initialization, and the class would then fail on every later access,
		/// including the plain string constants.
		/// </summary>
		public static readonly Guid guidProjectSubtypePkg = new Guid("{F030CE9B-52AB-4546-A980-356D27CE522F}");
		public static readonly Guid guidProjectSubtypeCmdSet = new Guid("{FEAA8BC7-3EF0-47cf-A019-51B5AC9FE4D2}");
		public static readonly Guid guidProjectFactory = new Guid("{FD53CB05-E0B3-4f91-B6CE-ED1AB522D632}");
		/// <summary>
		/// This holds the same GUID as guidProjectSubtypeCmdSet, as text. The two must be changed
		/// together, or code using the string form will refer to a different command set from code
		/// using the Guid.
		/// </summary>
		public static readonly string guidProjectSubtypeCmdSet_s = "{FEAA8BC7-3EF0-47cf-A019-51B5AC9FE4D2}";
		
		#endregion
		
	}
}
