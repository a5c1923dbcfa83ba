using System;
using System.IO;
using EnvDTE;

namespace ObroVik.Tests
{
	/// <summary>
	/// Test double of an EnvDTE project: MyAddon.csproj in a folder, with the members the publish
	/// dialog reads (Name, FileName, FullName, Kind); the others are not used here.
	/// </summary>
	class ProjectDouble : Project
	{
		readonly string fileName;

		public ProjectDouble(string directory)
		{
			fileName = Path.Combine(directory, "MyAddon.csproj");
		}

		public string Name { get { return "MyAddon"; } set { throw new NotImplementedException(); } }
		public string FileName { get { return fileName; } }
		public string FullName { get { return fileName; } }
		public string Kind { get { return "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"; } }
		public DTE DTE { get { return null; } }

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
}
