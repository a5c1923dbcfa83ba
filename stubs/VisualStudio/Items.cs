// Stand-in for Visual Studio: project items, properties, configurations, and the objects behind
// Project.Object that the add-in reaches by late binding (References of a managed project, Save
// and Configurations of a C++ project). Only the members that the add-in calls work; every other
// member throws NotImplementedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using EnvDTE;

namespace Stubs.VisualStudio
{
	class ItemList : ProjectItems
	{
		readonly ProjectFile project;
		readonly object parent;
		internal readonly List<FileItem> items = new List<FileItem>();

		internal ItemList(ProjectFile project, object parent)
		{
			this.project = project;
			this.parent = parent;
		}

		public int Count => items.Count;
		public object Parent => parent;
		public Project ContainingProject => project;

		/// <summary>An item by its 1-based index or its name.</summary>
		public ProjectItem Item(object index)
		{
			FileItem item = index is int ? items[(int)index - 1] : items.Find(i => String.Equals(i.Name, (string)index, StringComparison.OrdinalIgnoreCase));
			if (item == null)
				throw new ArgumentException("No item \"" + index + "\".");
			return item;
		}

		/// <summary>Adds a file to the project file, under its path relative to the project's folder.</summary>
		public ProjectItem AddFromFile(string FileName)
		{
			string rel = SolutionFile.Relative(project.Folder, Path.GetFullPath(FileName));
			bool added;
			FileItem item = project.Items.Place(rel, out added);
			if (added)
				project.AddToFile(ItemKind(rel), rel);
			return item;
		}

		static string ItemKind(string file)
		{
			// The item type comes from the extension alone in this stub, whatever the project's
			// language; in Visual Studio the project system picks it.
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".cs": case ".vb": case ".jsl": case ".pas": return "Compile";
				case ".resx": return "EmbeddedResource";
				case ".h": return "ClInclude";
				case ".cpp": return "ClCompile";
				case ".rc": return "ResourceCompile";
				default: return "None";
			}
		}

		/// <summary>The item of a relative path, with the folders above it, made where missing.</summary>
		internal FileItem Place(string rel, out bool added)
		{
			ItemList list = this;
			FileItem item = null;
			added = false;
			string path = String.Empty;
			foreach (string name in rel.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				path = Path.Combine(path, name);
				item = list.items.Find(i => String.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
				if (item == null)
				{
					list.items.Add(item = new FileItem(project, path));
					added = true;
				}
				list = item.Items;
			}
			return item;
		}

		internal FileItem Place(string rel)
		{
			bool added;
			return Place(rel, out added);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => throw new NotImplementedException();
		DTE ProjectItems.DTE { get => throw new NotImplementedException(); }
		string ProjectItems.Kind { get => throw new NotImplementedException(); }
		System.Collections.IEnumerator ProjectItems.GetEnumerator() => throw new NotImplementedException();
		ProjectItem ProjectItems.AddFromTemplate(string FileName, string Name) => throw new NotImplementedException();
		ProjectItem ProjectItems.AddFromDirectory(string Directory) => throw new NotImplementedException();
		ProjectItem ProjectItems.AddFolder(string Name, string Kind) => throw new NotImplementedException();
		ProjectItem ProjectItems.AddFromFileCopy(string FilePath) => throw new NotImplementedException();
	}

	/// <summary>Gives late binding the indexed property FileNames, which C# can only declare as an indexer.</summary>
	abstract class FileNamesProperty
	{
		internal abstract string FullPath { get; }

		/// <summary>
		/// The index is ignored, so every index gives the one full path, where Visual Studio gives
		/// the file at that 1-based index.
		/// </summary>
		[IndexerName("FileNames")]
		public string this[short index] => FullPath;
	}

	/// <summary>A file or folder of a project.</summary>
	class FileItem : FileNamesProperty, ProjectItem
	{
		readonly ProjectFile project;
		readonly string rel;
		internal readonly ItemList Items;
		IdeWindow window;

		internal FileItem(ProjectFile project, string rel)
		{
			this.project = project;
			this.rel = rel;
			Items = new ItemList(project, this);
		}

		internal override string FullPath => Path.Combine(project.Folder, rel);

		public string Name { get => Path.GetFileName(rel); set => throw new NotImplementedException(); }
		public string get_FileNames(short index) => FullPath;
		public ProjectItems ProjectItems => Items;
		public Project SubProject => null;
		public Project ContainingProject => project;
		public DTE DTE => project.DTE;

		/// <summary>The language's item object; the item itself here.</summary>
		public object Object => this;

		/// <summary>Opens the item in a view (designer, code...): a document window of its own.</summary>
		public Window Open(string ViewKind = "{00000000-0000-0000-0000-000000000000}")
		{
			((Ide)project.DTE).DocumentOpened(FullPath, ViewKind);
			// Every view kind gets the same window in this stub, while Visual Studio opens
			// separate windows for the designer and the code view.
			return window ?? (window = new IdeWindow((Ide)project.DTE, null));
		}

		bool ProjectItem.IsDirty { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		short ProjectItem.FileCount { get => throw new NotImplementedException(); }
		ProjectItems ProjectItem.Collection { get => throw new NotImplementedException(); }
		Properties ProjectItem.Properties { get => throw new NotImplementedException(); }
		string ProjectItem.Kind { get => throw new NotImplementedException(); }
		bool ProjectItem.get_IsOpen(string ViewKind) => throw new NotImplementedException();
		object ProjectItem.get_Extender(string ExtenderName) => throw new NotImplementedException();
		object ProjectItem.ExtenderNames { get => throw new NotImplementedException(); }
		string ProjectItem.ExtenderCATID { get => throw new NotImplementedException(); }
		bool ProjectItem.Saved { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		ConfigurationManager ProjectItem.ConfigurationManager { get => throw new NotImplementedException(); }
		FileCodeModel ProjectItem.FileCodeModel { get => throw new NotImplementedException(); }
		Document ProjectItem.Document { get => throw new NotImplementedException(); }
		bool ProjectItem.SaveAs(string NewFileName) => throw new NotImplementedException();
		void ProjectItem.Remove() => throw new NotImplementedException();
		void ProjectItem.ExpandView() => throw new NotImplementedException();
		void ProjectItem.Save(string FileName) => throw new NotImplementedException();
		void ProjectItem.Delete() => throw new NotImplementedException();
	}

	class PropertyList : Properties
	{
		readonly List<KeyValuePair<string, object>> properties = new List<KeyValuePair<string, object>>();

		internal PropertyList(Dictionary<string, object> values)
		{
			properties.AddRange(values);
		}

		public int Count => properties.Count;

		/// <summary>A property by its 1-based index or its name.</summary>
		public Property Item(object index)
		{
			int i = index is int ? (int)index - 1 : properties.FindIndex(p => String.Equals(p.Key, (string)index, StringComparison.OrdinalIgnoreCase));
			if (i < 0 || i >= properties.Count)
				throw new ArgumentException("No property \"" + index + "\".");
			return new PropertyValue(properties[i].Key, properties[i].Value);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => throw new NotImplementedException();
		object Properties.Application { get => throw new NotImplementedException(); }
		object Properties.Parent { get => throw new NotImplementedException(); }
		DTE Properties.DTE { get => throw new NotImplementedException(); }
		System.Collections.IEnumerator Properties.GetEnumerator() => throw new NotImplementedException();
	}

	class PropertyValue : Property
	{
		readonly object value;

		internal PropertyValue(string name, object value)
		{
			Name = name;
			this.value = value;
		}

		public string Name { get; }
		public object Value { get => value; set => throw new NotImplementedException(); }

		object Property.get_IndexedValue(object Index1, object Index2, object Index3, object Index4) => throw new NotImplementedException();
		void Property.set_IndexedValue(object Index1, object Index2, object Index3, object Index4, object value) => throw new NotImplementedException();
		short Property.NumIndices { get => throw new NotImplementedException(); }
		object Property.Application { get => throw new NotImplementedException(); }
		Properties Property.Parent { get => throw new NotImplementedException(); }
		Properties Property.Collection { get => throw new NotImplementedException(); }
		object Property.Object { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		DTE Property.DTE { get => throw new NotImplementedException(); }
		void Property.let_Value(object lppvReturn) => throw new NotImplementedException();
	}

	class ConfigurationList : ConfigurationManager
	{
		readonly ProjectFile project;

		internal ConfigurationList(ProjectFile project)
		{
			this.project = project;
		}

		public Configuration ActiveConfiguration => new ActiveConfig(project);

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => throw new NotImplementedException();
		DTE ConfigurationManager.DTE { get => throw new NotImplementedException(); }
		object ConfigurationManager.Parent { get => throw new NotImplementedException(); }
		int ConfigurationManager.Count { get => throw new NotImplementedException(); }
		object ConfigurationManager.ConfigurationRowNames { get => throw new NotImplementedException(); }
		object ConfigurationManager.PlatformNames { get => throw new NotImplementedException(); }
		object ConfigurationManager.SupportedPlatforms { get => throw new NotImplementedException(); }
		System.Collections.IEnumerator ConfigurationManager.GetEnumerator() => throw new NotImplementedException();
		Configuration ConfigurationManager.Item(object index, string Platform) => throw new NotImplementedException();
		Configurations ConfigurationManager.ConfigurationRow(string Name) => throw new NotImplementedException();
		Configurations ConfigurationManager.AddConfigurationRow(string NewName, string ExistingName, bool Propagate) => throw new NotImplementedException();
		void ConfigurationManager.DeleteConfigurationRow(string Name) => throw new NotImplementedException();
		Configurations ConfigurationManager.Platform(string Name) => throw new NotImplementedException();
		Configurations ConfigurationManager.AddPlatform(string NewName, string ExistingName, bool Propagate) => throw new NotImplementedException();
		void ConfigurationManager.DeletePlatform(string Name) => throw new NotImplementedException();
	}

	/// <summary>The active configuration: Debug, on the platform the solution builds the project for.</summary>
	class ActiveConfig : Configuration
	{
		readonly ProjectFile project;

		internal ActiveConfig(ProjectFile project)
		{
			this.project = project;
		}

		/// <summary>
		/// Fixed in this stub; Visual Studio gives the solution's active configuration.
		/// </summary>
		public string ConfigurationName => "Debug";
		public string PlatformName => project.SolutionPlatform;

		/// <summary>OutputPath as the project file sets it, or the SDK's bin\Debug\[framework\].</summary>
		public Properties Properties
		{
			get
			{
				// A managed project is always evaluated for AnyCPU here, whereas Visual Studio
				// uses the active platform.
				Dictionary<string, string> v = project.Evaluate(ConfigurationName, project.IsVC ? PlatformName : "AnyCPU");
				string output = v.Get("OutputPath");
				if (output == null && project.IsSdk)
					output = @"bin\Debug\" + (v.Get("TargetFramework") != null && v.Get("AppendTargetFrameworkToOutputPath") != "false" ? v.Get("TargetFramework") + @"\" : "");
				// OutputPath is the only property in this stub, so any other name throws
				// ArgumentException; Visual Studio's configuration has many more.
				return new PropertyList(new Dictionary<string, object> { { "OutputPath", output ?? String.Empty } });
			}
		}

		DTE Configuration.DTE { get => throw new NotImplementedException(); }
		ConfigurationManager Configuration.Collection { get => throw new NotImplementedException(); }
		vsConfigurationType Configuration.Type { get => throw new NotImplementedException(); }
		object Configuration.Owner { get => throw new NotImplementedException(); }
		bool Configuration.IsBuildable { get => throw new NotImplementedException(); }
		bool Configuration.IsRunable { get => throw new NotImplementedException(); }
		bool Configuration.IsDeployable { get => throw new NotImplementedException(); }
		object Configuration.Object { get => throw new NotImplementedException(); }
		object Configuration.get_Extender(string ExtenderName) => throw new NotImplementedException();
		object Configuration.ExtenderNames { get => throw new NotImplementedException(); }
		string Configuration.ExtenderCATID { get => throw new NotImplementedException(); }
		OutputGroups Configuration.OutputGroups { get => throw new NotImplementedException(); }
	}

	/// <summary>Project.Object of a managed project.</summary>
	class ProjectObject
	{
		readonly ProjectFile project;

		internal ProjectObject(ProjectFile project)
		{
			this.project = project;
		}

		public References References => new References(project);
	}

	/// <summary>The assembly and project references in the project file.</summary>
	class References
	{
		readonly ProjectFile project;

		internal References(ProjectFile project)
		{
			this.project = project;
		}

		public IEnumerator GetEnumerator()
		{
			foreach (XmlElement e in project.xml.GetElementsByTagName("*").Elements())
				if (e.LocalName == "Reference" || e.LocalName == "ProjectReference")
					yield return new Reference(e);
		}

		/// <summary>Adds a reference to an assembly file, or by name to a framework assembly.</summary>
		public Reference Add(string bstrPath)
		{
			string name = Path.GetFileNameWithoutExtension(bstrPath);
			if (!Path.IsPathRooted(bstrPath))
				return new Reference(project.AddToFile("Reference", name));
			try
			{
				name = AssemblyName.GetAssemblyName(bstrPath).FullName;
			}
			catch (BadImageFormatException)
			{
			}
			Reference reference = new Reference(project.AddToFile("Reference", name));
			reference.Set("HintPath", SolutionFile.Relative(project.Folder, bstrPath));
			return reference;
		}
	}

	class Reference
	{
		readonly XmlElement element;

		internal Reference(XmlElement element)
		{
			this.element = element;
		}

		public string Name => element.LocalName == "ProjectReference" ? Path.GetFileNameWithoutExtension(element.GetAttribute("Include")) : element.GetAttribute("Include").Split(',')[0].Trim();
		public bool CopyLocal { set => Set("Private", value ? "True" : "False"); }
		public bool SpecificVersion { set => Set("SpecificVersion", value ? "True" : "False"); }

		internal void Set(string name, string value)
		{
			XmlElement e = element[name, element.NamespaceURI] ?? (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement(name, element.NamespaceURI));
			e.InnerText = value;
		}
	}

	/// <summary>Project.Object of a C++ project.</summary>
	class VCProjectObject
	{
		readonly ProjectFile project;

		internal VCProjectObject(ProjectFile project)
		{
			this.project = project;
		}

		public void Save() => project.Save();
		public VCConfigurations Configurations => new VCConfigurations(project);
	}

	/// <summary>The configurations a .vcxproj lists (ProjectConfiguration items, "Debug|Win32"...).</summary>
	class VCConfigurations
	{
		readonly List<VCConfiguration> configurations = new List<VCConfiguration>();

		internal VCConfigurations(ProjectFile project)
		{
			foreach (XmlElement e in project.xml.GetElementsByTagName("*").Elements())
				if (e.LocalName == "ProjectConfiguration")
					configurations.Add(new VCConfiguration(project, e.GetAttribute("Include")));
		}

		public int Count => configurations.Count;

		/// <summary>A configuration by its 1-based index or its name.</summary>
		public VCConfiguration Item(object index)
		{
			VCConfiguration c = index is int ? configurations[(int)index - 1] : configurations.Find(i => String.Equals(i.Name, (string)index, StringComparison.OrdinalIgnoreCase));
			if (c == null)
				throw new ArgumentException("No configuration \"" + index + "\".");
			return c;
		}
	}

	class VCConfiguration
	{
		readonly Dictionary<string, string> v;
		readonly string folder;

		internal VCConfiguration(ProjectFile project, string name)
		{
			Name = name;
			string[] parts = name.Split('|');
			v = project.Evaluate(parts[0], parts.Length > 1 ? parts[1] : "Win32");
			if (v.Get("OutDir") == null)
				v["OutDir"] = Path.Combine(v["SolutionDir"], v["Platform"] == "Win32" ? "" : v["Platform"], v["Configuration"]) + Path.DirectorySeparatorChar;
			folder = project.Folder;
		}

		public string Name { get; }

		/// <summary>The configuration type as VC numbers it: Application 1, DynamicLibrary 2, StaticLibrary 4, Utility 10.</summary>
		public int ConfigurationType
		{
			get
			{
				switch (v.Get("ConfigurationType"))
				{
					case "DynamicLibrary": return 2;
					case "StaticLibrary": return 4;
					case "Utility": return 10;
					case "Makefile": return 0;
					default: return 1;
				}
			}
		}

		/// <summary>The built file: OutDir, TargetName and TargetExt.</summary>
		public string PrimaryOutput
		{
			get
			{
				string ext = v.Get("TargetExt") ?? (ConfigurationType == 2 ? ".dll" : ConfigurationType == 4 ? ".lib" : ".exe");
				return Path.Combine(folder, v["OutDir"] + (v.Get("TargetName") ?? v["ProjectName"]) + ext);
			}
		}
	}
}
