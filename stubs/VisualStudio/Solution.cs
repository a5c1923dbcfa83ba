// Stand-in for Visual Studio: the solution, kept as a .sln file on disk, and its projects. Only
// the members that the add-in calls work; every other member throws NotImplementedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using EnvDTE;

namespace Stubs.VisualStudio
{
	class SolutionFile : Solution
	{
		const string SolutionFolderType = "{2150E333-8FDC-42A3-9474-1A3956D46DE8}";
		static readonly Regex projectLine = new Regex("^Project\\(\"(?<type>[^\"]*)\"\\)\\s*=\\s*\"(?<name>[^\"]*)\",\\s*\"(?<path>[^\"]*)\",\\s*\"(?<guid>[^\"]*)\"");

		readonly Ide dte;
		internal readonly List<ProjectFile> projects = new List<ProjectFile>();
		string path;

		internal SolutionFile(Ide dte)
		{
			this.dte = dte;
		}

		/// <summary>A project of the solution by its name, in any case, as a user names it on the command line.</summary>
		internal ProjectFile Find(string name)
		{
			ProjectFile project = projects.Find(p => String.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
			if (project == null)
				throw new ArgumentException("No project " + name + " in the solution.");
			return project;
		}

		/// <summary>True from Create, Open or AddFromFile until Close.</summary>
		internal bool Opened { get; private set; }

		internal string Directory => path == null ? null : System.IO.Path.GetDirectoryName(path);

		public string FullName => path ?? String.Empty;
		public string FileName => FullName;
		public Projects Projects => new ProjectList(this);
		public SolutionBuild SolutionBuild => new BuildManager();

		public void Create(string Destination, string Name)
		{
			Close();
			path = System.IO.Path.GetFullPath(System.IO.Path.Combine(Destination, Name + ".sln"));
			Opened = true;
		}

		/// <summary>Reads a .sln: every project whose file exists is loaded; solution folders are left out.</summary>
		public void Open(string FileName)
		{
			Close();
			path = System.IO.Path.GetFullPath(FileName);
			foreach (string line in File.ReadAllLines(path))
			{
				Match m = projectLine.Match(line);
				if (!m.Success || m.Groups["type"].Value.Equals(SolutionFolderType, StringComparison.OrdinalIgnoreCase))
					continue;
				string file = System.IO.Path.Combine(Directory, m.Groups["path"].Value.Replace('\\', System.IO.Path.DirectorySeparatorChar));
				if (File.Exists(file))
					projects.Add(new ProjectFile(dte, file, m.Groups["guid"].Value));
			}
			Opened = true;
		}

		public void Close(bool SaveFirst = false)
		{
			if (SaveFirst && path != null)
				SaveAs(path);
			projects.Clear();
			dte.selection.Clear();
			path = null;
			Opened = false;
		}

		/// <summary>Loads a project file into the solution; Exclusive first closes the open solution.</summary>
		public Project AddFromFile(string FileName, bool Exclusive = false)
		{
			if (Exclusive)
				Close();
			string file = System.IO.Path.GetFullPath(FileName);
			ProjectFile project = projects.Find(p => p.FullName == file);
			if (project == null)
				projects.Add(project = new ProjectFile(dte, file, null));
			Opened = true;
			return project;
		}

		public void Remove(Project proj)
		{
			projects.Remove((ProjectFile)proj);
		}

		/// <summary>Writes the .sln with its projects and their Debug and Release configurations.</summary>
		public void SaveAs(string FileName)
		{
			path = System.IO.Path.GetFullPath(FileName);
			StringBuilder sln = new StringBuilder();
			sln.Append("\r\nMicrosoft Visual Studio Solution File, Format Version 12.00\r\n# Visual Studio 14\r\n");
			foreach (ProjectFile p in projects)
				sln.AppendFormat("Project(\"{0}\") = \"{1}\", \"{2}\", \"{3}\"\r\nEndProject\r\n", p.Kind, p.Name, Relative(Directory, p.FullName), p.Guid);
			sln.Append("Global\r\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\r\n");
			foreach (string c in new[] { "Debug", "Release" })
				sln.AppendFormat("\t\t{0}|Any CPU = {0}|Any CPU\r\n", c);
			sln.Append("\tEndGlobalSection\r\n\tGlobalSection(ProjectConfigurationPlatforms) = postSolution\r\n");
			foreach (ProjectFile p in projects)
				foreach (string c in new[] { "Debug", "Release" })
					foreach (string s in new[] { "ActiveCfg", "Build.0" })
						sln.AppendFormat("\t\t{0}.{1}|Any CPU.{2} = {1}|{3}\r\n", p.Guid, c, s, p.SolutionPlatform);
			sln.Append("\tEndGlobalSection\r\nEndGlobal\r\n");
			File.WriteAllText(path, sln.ToString(), new UTF8Encoding(true));
			Opened = true;
		}

		/// <summary>What File.SaveAll does: saves the projects and, when it has a file, the solution.</summary>
		internal void SaveAll()
		{
			foreach (ProjectFile p in projects)
				p.Save();
			if (path != null)
				SaveAs(path);
		}

		/// <summary>A path relative to a folder, with backslashes as a solution or project file has them.</summary>
		internal static string Relative(string folder, string file)
		{
			if (folder == null)
				return file;
			Uri baseUri = new Uri(folder.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar);
			return Uri.UnescapeDataString(baseUri.MakeRelativeUri(new Uri(file)).ToString()).Replace('/', '\\');
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => throw new NotImplementedException();
		DTE _Solution.DTE { get => throw new NotImplementedException(); }
		DTE _Solution.Parent { get => throw new NotImplementedException(); }
		int _Solution.Count { get => throw new NotImplementedException(); }
		Properties _Solution.Properties { get => throw new NotImplementedException(); }
		bool _Solution.IsDirty { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		string _Solution.get_TemplatePath(string ProjectType) => throw new NotImplementedException();
		bool _Solution.Saved { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		Globals _Solution.Globals { get => throw new NotImplementedException(); }
		AddIns _Solution.AddIns { get => throw new NotImplementedException(); }
		object _Solution.get_Extender(string ExtenderName) => throw new NotImplementedException();
		object _Solution.ExtenderNames { get => throw new NotImplementedException(); }
		string _Solution.ExtenderCATID { get => throw new NotImplementedException(); }
		bool _Solution.IsOpen { get => throw new NotImplementedException(); }
		Project _Solution.Item(object index) => throw new NotImplementedException();
		System.Collections.IEnumerator _Solution.GetEnumerator() => throw new NotImplementedException();
		Project _Solution.AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive) => throw new NotImplementedException();
		ProjectItem _Solution.FindProjectItem(string FileName) => throw new NotImplementedException();
		string _Solution.ProjectItemsTemplatePath(string ProjectKind) => throw new NotImplementedException();
	}

	class ProjectList : Projects
	{
		readonly SolutionFile solution;

		internal ProjectList(SolutionFile solution)
		{
			this.solution = solution;
		}

		public int Count => solution.projects.Count;

		/// <summary>A project by its 1-based index, or by its name or unique name.</summary>
		public Project Item(object index)
		{
			if (index is int)
				return solution.projects[(int)index - 1];
			ProjectFile project = solution.projects.Find(p => p.Name == (string)index || p.UniqueName == (string)index);
			if (project == null)
				throw new ArgumentException("No project \"" + index + "\" in the solution.");
			return project;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => throw new NotImplementedException();
		DTE Projects.Parent { get => throw new NotImplementedException(); }
		DTE Projects.DTE { get => throw new NotImplementedException(); }
		Properties Projects.Properties { get => throw new NotImplementedException(); }
		string Projects.Kind { get => throw new NotImplementedException(); }
		System.Collections.IEnumerator Projects.GetEnumerator() => throw new NotImplementedException();
	}

	/// <summary>The solution's build: its active configuration is Debug.</summary>
	class BuildManager : SolutionBuild
	{
		public SolutionConfiguration ActiveConfiguration => new BuildConfiguration();

		DTE SolutionBuild.DTE { get => throw new NotImplementedException(); }
		Solution SolutionBuild.Parent { get => throw new NotImplementedException(); }
		BuildDependencies SolutionBuild.BuildDependencies { get => throw new NotImplementedException(); }
		vsBuildState SolutionBuild.BuildState { get => throw new NotImplementedException(); }
		int SolutionBuild.LastBuildInfo { get => throw new NotImplementedException(); }
		object SolutionBuild.StartupProjects { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		SolutionConfigurations SolutionBuild.SolutionConfigurations { get => throw new NotImplementedException(); }
		void SolutionBuild.Build(bool WaitForBuildToFinish) => throw new NotImplementedException();
		void SolutionBuild.Debug() => throw new NotImplementedException();
		void SolutionBuild.Deploy(bool WaitForDeployToFinish) => throw new NotImplementedException();
		void SolutionBuild.Clean(bool WaitForCleanToFinish) => throw new NotImplementedException();
		void SolutionBuild.Run() => throw new NotImplementedException();
		void SolutionBuild.BuildProject(string SolutionConfiguration, string ProjectUniqueName, bool WaitForBuildToFinish) => throw new NotImplementedException();
	}

	class BuildConfiguration : SolutionConfiguration
	{
		/// <summary>
		/// Always Debug here. Visual Studio gives the name of whichever configuration is active.
		/// </summary>
		public string Name => "Debug";

		DTE SolutionConfiguration.DTE { get => throw new NotImplementedException(); }
		SolutionConfigurations SolutionConfiguration.Collection { get => throw new NotImplementedException(); }
		SolutionContexts SolutionConfiguration.SolutionContexts { get => throw new NotImplementedException(); }
		void SolutionConfiguration.Delete() => throw new NotImplementedException();
		void SolutionConfiguration.Activate() => throw new NotImplementedException();
	}
}
