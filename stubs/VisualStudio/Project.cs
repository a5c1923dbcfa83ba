// Stand-in for Visual Studio: a project kept as its project file on disk (SDK-style or classic
// MSBuild, or any other file as a plain project), its items, properties and configurations, and
// the language objects behind Project.Object. Only the members that the add-in calls work; every
// other member throws NotImplementedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using EnvDTE;

namespace Stubs.VisualStudio
{
	class ProjectFile : Project
	{
		internal const string CSharp = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", VC = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
		static readonly Dictionary<string, string> kinds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
			{ ".csproj", CSharp }, { ".vbproj", "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}" }, { ".vcxproj", VC }, { ".vcproj", VC },
			{ ".vjsproj", "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}" }, { ".oxygene", "{656346D9-4656-40DA-A068-22D5425D4639}" },
			{ ".vdproj", "{54435603-DBB4-11D2-8724-00A0C9A8B90C}" }, { ".wixproj", "{930C7802-8A8C-48F9-8165-68863BCCD9DD}" },
			{ ".isproj", "{6141683F-8A12-4E36-9623-2EB02B2C2303}" } };
		// Item kinds that are no files of the project.
		static readonly string[] notFiles = { "Reference", "ProjectReference", "COMReference", "BootstrapperPackage", "ProjectConfiguration", "PackageReference", "WCFMetadata", "Service" };

		readonly Ide dte;
		readonly string file;
		internal readonly XmlDocument xml;
		internal readonly string Guid;
		ItemList items;
		internal ItemList Items => items ?? (items = LoadItems());

		internal ProjectFile(Ide dte, string file, string guid)
		{
			this.dte = dte;
			this.file = file;
			try
			{
				xml = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
				xml.Load(file);
			}
			catch (XmlException)
			{
				xml = null;
			}
			Guid = Evaluate("Debug", "").Get("ProjectGuid") ?? guid ?? System.Guid.NewGuid().ToString("B").ToUpperInvariant();
		}

		internal string Folder => Path.GetDirectoryName(file);
		internal bool IsSdk => xml != null && (xml.DocumentElement.HasAttribute("Sdk") || xml.DocumentElement["Sdk", xml.DocumentElement.NamespaceURI] != null);
		internal bool IsVC => Kind == VC;
		internal string SolutionPlatform => IsVC ? "Win32" : "Any CPU";

		public string Name { get => Path.GetFileNameWithoutExtension(file); set => throw new NotImplementedException(); }
		public string FullName => file;
		public string FileName => file;
		public string Kind
		{
			get
			{
				string kind;
				return kinds.TryGetValue(Path.GetExtension(file), out kind) ? kind : "{" + System.Guid.Empty.ToString().ToUpperInvariant() + "}";
			}
		}
		/// <summary>The project file's path relative to the solution's folder.</summary>
		public string UniqueName => SolutionFile.Relative(dte.solution.Directory, file).Replace('\\', Path.DirectorySeparatorChar);
		public DTE DTE => dte;
		public ProjectItems ProjectItems => Items;
		public ConfigurationManager ConfigurationManager => new ConfigurationList(this);

		/// <summary>The language's project object: References for managed projects; Save and Configurations for C++.</summary>
		public object Object => IsVC ? (object)new VCProjectObject(this) : new ProjectObject(this);

		/// <summary>The properties Visual Studio shows for the project, taken from the project file.</summary>
		public Properties Properties
		{
			get
			{
				Dictionary<string, object> p = new Dictionary<string, object> {
					{ "FullPath", Folder + Path.DirectorySeparatorChar }, { "FileName", Path.GetFileName(file) } };
				if (xml != null)
				{
					Dictionary<string, string> v = Evaluate("Debug", "AnyCPU");
					string assembly = v.Get("AssemblyName") ?? Name, type = v.Get("OutputType") ?? "Library";
					p["AssemblyName"] = assembly;
					p["RootNamespace"] = p["DefaultNamespace"] = v.Get("RootNamespace") ?? assembly;
					p["OutputType"] = type.Equals("WinExe", StringComparison.OrdinalIgnoreCase) ? 0 : type.Equals("Exe", StringComparison.OrdinalIgnoreCase) ? 1 : 2;
					p["OutputFileName"] = assembly + ((int)p["OutputType"] == 2 ? ".dll" : ".exe");
					// The framework as Visual Studio codes it: major in the high word, the minor digits in the low one (v4.8 and net48: 0x40008).
					string framework = (v.Get("TargetFrameworkVersion") ?? v.Get("TargetFramework") ?? "v4.0").TrimStart('v', 'n', 'e', 't').Replace(".", "");
					p["TargetFramework"] = (uint)((framework[0] - '0') << 16 | (framework.Length > 1 ? int.Parse(framework.Substring(1)) : 0));
				}
				return new PropertyList(p);
			}
		}

		/// <summary>Writes the project file (to its own path when fileName is empty).</summary>
		public void Save(string FileName = "")
		{
			if (xml != null)
				xml.Save(String.IsNullOrEmpty(FileName) ? file : FileName);
		}

		/// <summary>
		/// The project's properties for a configuration: the PropertyGroup entries whose conditions hold,
		/// in file order, with $(Name) references replaced. An unset property reads as null.
		/// </summary>
		internal Dictionary<string, string> Evaluate(string configuration, string platform)
		{
			Dictionary<string, string> v = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
				{ "Configuration", configuration }, { "Platform", platform }, { "ProjectName", Name }, { "MSBuildProjectName", Name },
				{ "ProjectDir", Folder + Path.DirectorySeparatorChar }, { "SolutionDir", (dte.solution.Directory ?? Folder) + Path.DirectorySeparatorChar } };
			if (xml != null)
				foreach (XmlElement group in xml.DocumentElement.ChildNodes.Elements())
					if (group.LocalName == "PropertyGroup" && Holds(group, v))
						foreach (XmlElement e in group.ChildNodes.Elements())
							if (Holds(e, v))
								v[e.LocalName] = Expand(e.InnerText, v);
			return v;
		}

		internal static string Expand(string text, Dictionary<string, string> v)
		{
			return Regex.Replace(text, @"\$\((\w+)\)", m => { string s; return v.TryGetValue(m.Groups[1].Value, out s) ? s : String.Empty; });
		}

		/// <summary>A condition holds when it is absent or compares two equal (==) or different (!=) strings.</summary>
		static bool Holds(XmlElement e, Dictionary<string, string> v)
		{
			if (!e.HasAttribute("Condition"))
				return true;
			Match m = Regex.Match(Expand(e.GetAttribute("Condition"), v), @"^\s*'([^']*)'\s*(==|!=)\s*'([^']*)'\s*$");
			return m.Success && String.Equals(m.Groups[1].Value.Trim(), m.Groups[3].Value.Trim(), StringComparison.OrdinalIgnoreCase) == (m.Groups[2].Value == "==");
		}

		/// <summary>The files of the project as Solution Explorer shows them, with their folders.</summary>
		ItemList LoadItems()
		{
			ItemList root = new ItemList(this, this);
			if (xml == null)
				return root;
			if (IsSdk)
				foreach (string f in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
				{
					string rel = SolutionFile.Relative(Folder, f);
					if (f != file && !Regex.IsMatch(rel, @"^(bin|obj|\.[^\\]*)\\", RegexOptions.IgnoreCase))
						root.Place(rel);
				}
			foreach (XmlElement e in xml.GetElementsByTagName("*").Elements())
				if (e.ParentNode.LocalName == "ItemGroup" && e.HasAttribute("Include") && Array.IndexOf(notFiles, e.LocalName) < 0 && e.GetAttribute("Include").IndexOf('*') < 0)
					root.Place(e.GetAttribute("Include"));
			return root;
		}

		/// <summary>
		/// Adds an item to the project file, in an ItemGroup with items of its kind, unless an
		/// SDK-style project already takes the file in by its default globs.
		/// </summary>
		internal XmlElement AddToFile(string kind, string include)
		{
			if (xml == null || IsSdk && kind != "Reference" && !include.StartsWith(".."))
				return null;
			XmlElement root = xml.DocumentElement, group = null;
			foreach (XmlElement e in root.GetElementsByTagName(kind, root.NamespaceURI).Elements())
				if (e.ParentNode.LocalName == "ItemGroup")
					group = (XmlElement)e.ParentNode;
			if (group == null)
				group = (XmlElement)root.AppendChild(xml.CreateElement("ItemGroup", root.NamespaceURI));
			XmlElement item = (XmlElement)group.AppendChild(xml.CreateElement(kind, root.NamespaceURI));
			item.SetAttribute("Include", include);
			return item;
		}

		bool Project.IsDirty { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		Projects Project.Collection { get => throw new NotImplementedException(); }
		object Project.get_Extender(string ExtenderName) => throw new NotImplementedException();
		object Project.ExtenderNames { get => throw new NotImplementedException(); }
		string Project.ExtenderCATID { get => throw new NotImplementedException(); }
		bool Project.Saved { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		Globals Project.Globals { get => throw new NotImplementedException(); }
		ProjectItem Project.ParentProjectItem { get => throw new NotImplementedException(); }
		CodeModel Project.CodeModel { get => throw new NotImplementedException(); }
		void Project.SaveAs(string NewFileName) => throw new NotImplementedException();
		void Project.Delete() => throw new NotImplementedException();
	}

	static class Extensions
	{
		internal static IEnumerable<XmlElement> Elements(this XmlNodeList nodes)
		{
			foreach (XmlNode n in nodes)
				if (n is XmlElement)
					yield return (XmlElement)n;
		}

		/// <summary>A property's value, null when it is not set.</summary>
		internal static string Get(this Dictionary<string, string> v, string name)
		{
			string s;
			return v.TryGetValue(name, out s) ? s : null;
		}
	}
}
