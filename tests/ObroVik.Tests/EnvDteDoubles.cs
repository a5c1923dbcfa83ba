using System;
using System.IO;
using EnvDTE;

namespace ObroVik.Tests
{
	/// <summary>
	/// Test double of an EnvDTE project: MyAddon.csproj in a folder, with the members the publish
	/// dialog reads (Name, FileName, FullName, Kind, DTE); the others are not used here.
	/// </summary>
	class ProjectDouble : Project
	{
		readonly string fileName;
		readonly DTE dte = new DteDouble();

		public ProjectDouble(string directory)
		{
			fileName = Path.Combine(directory, "MyAddon.csproj");
		}

		public string Name { get { return "MyAddon"; } set { throw new NotImplementedException(); } }
		public string FileName { get { return fileName; } }
		public string FullName { get { return fileName; } }
		public string Kind { get { return "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"; } }
		public DTE DTE { get { return dte; } }

		public bool IsDirty { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.Projects Collection { get { throw new NotImplementedException(); } }
		public void SaveAs(string NewFileName) { throw new NotImplementedException(); }
		public ProjectItems ProjectItems { get { throw new NotImplementedException(); } }
		public Properties Properties { get { throw new NotImplementedException(); } }
		public string UniqueName { get { throw new NotImplementedException(); } }
		public object Object { get { throw new NotImplementedException(); } }
		public object get_Extender(string ExtenderName) { throw new NotImplementedException(); }
		public object ExtenderNames { get { throw new NotImplementedException(); } }
		public string ExtenderCATID { get { throw new NotImplementedException(); } }
		public bool Saved { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public ConfigurationManager ConfigurationManager { get { throw new NotImplementedException(); } }
		public Globals Globals { get { throw new NotImplementedException(); } }
		public void Save(string FileName) { throw new NotImplementedException(); }
		public ProjectItem ParentProjectItem { get { throw new NotImplementedException(); } }
		public CodeModel CodeModel { get { throw new NotImplementedException(); } }
		public void Delete() { throw new NotImplementedException(); }
	}

	/// <summary>Test double of the IDE's DTE object: its Version; the other members are not used here.</summary>
	class DteDouble : DTE, _DTE
	{
		public string Version { get { return "17.0"; } }

		public string Name { get { throw new NotImplementedException(); } }
		public string FileName { get { throw new NotImplementedException(); } }
		public object CommandBars { get { throw new NotImplementedException(); } }
		public EnvDTE.Windows Windows { get { throw new NotImplementedException(); } }
		public EnvDTE.Events Events { get { throw new NotImplementedException(); } }
		public EnvDTE.AddIns AddIns { get { throw new NotImplementedException(); } }
		public EnvDTE.Window MainWindow { get { throw new NotImplementedException(); } }
		public EnvDTE.Window ActiveWindow { get { throw new NotImplementedException(); } }
		public EnvDTE.vsDisplay DisplayMode { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.Solution Solution { get { throw new NotImplementedException(); } }
		public EnvDTE.Commands Commands { get { throw new NotImplementedException(); } }
		public EnvDTE.SelectedItems SelectedItems { get { throw new NotImplementedException(); } }
		public string CommandLineArguments { get { throw new NotImplementedException(); } }
		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public int LocaleID { get { throw new NotImplementedException(); } }
		public EnvDTE.WindowConfigurations WindowConfigurations { get { throw new NotImplementedException(); } }
		public EnvDTE.Documents Documents { get { throw new NotImplementedException(); } }
		public EnvDTE.Document ActiveDocument { get { throw new NotImplementedException(); } }
		public EnvDTE.Globals Globals { get { throw new NotImplementedException(); } }
		public EnvDTE.StatusBar StatusBar { get { throw new NotImplementedException(); } }
		public string FullName { get { throw new NotImplementedException(); } }
		public bool UserControl { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.ObjectExtenders ObjectExtenders { get { throw new NotImplementedException(); } }
		public EnvDTE.Find Find { get { throw new NotImplementedException(); } }
		public EnvDTE.vsIDEMode Mode { get { throw new NotImplementedException(); } }
		public EnvDTE.ItemOperations ItemOperations { get { throw new NotImplementedException(); } }
		public EnvDTE.UndoContext UndoContext { get { throw new NotImplementedException(); } }
		public EnvDTE.Macros Macros { get { throw new NotImplementedException(); } }
		public object ActiveSolutionProjects { get { throw new NotImplementedException(); } }
		public EnvDTE.DTE MacrosIDE { get { throw new NotImplementedException(); } }
		public string RegistryRoot { get { throw new NotImplementedException(); } }
		public EnvDTE.DTE Application { get { throw new NotImplementedException(); } }
		public EnvDTE.ContextAttributes ContextAttributes { get { throw new NotImplementedException(); } }
		public EnvDTE.SourceControl SourceControl { get { throw new NotImplementedException(); } }
		public bool SuppressUI { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.Debugger Debugger { get { throw new NotImplementedException(); } }
		public string Edition { get { throw new NotImplementedException(); } }
		public void Quit() { throw new NotImplementedException(); }
		public object GetObject(string Name) { throw new NotImplementedException(); }
		public EnvDTE.Window OpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
		public void ExecuteCommand(string CommandName, string CommandArgs) { throw new NotImplementedException(); }
		public EnvDTE.wizardResult LaunchWizard(string VSZFile, ref System.Object[] ContextParams) { throw new NotImplementedException(); }
		public string SatelliteDllPath(string Path, string Name) { throw new NotImplementedException(); }
		public EnvDTE.Properties get_Properties(string Category, string Page) { throw new NotImplementedException(); }
		public bool get_IsOpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
	}
}
