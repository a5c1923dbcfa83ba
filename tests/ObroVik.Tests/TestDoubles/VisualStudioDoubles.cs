using System;
using System.Collections.Generic;
using System.IO;
using DeployPluginsLib80;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace ObroVik.Tests.TestDoubles
{
	/// <summary>
	/// Test doubles of the Visual Studio objects the setup wizard path calls (DTE, solution,
	/// projects, the solution service), over a list of loaded project files. They stand in until
	/// the Visual Studio stand-in in stubs/ takes their place.
	/// </summary>
	sealed class VisualStudioDoubles : IServiceProvider
	{
		public const string CSharpKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
		public readonly List<Project> Projects = new List<Project>();
		public readonly DTE Dte;
		public readonly List<string> Commands = new List<string>();
		// The IDE's main window, the owner of the dialogs the add-in shows.
		private readonly System.Windows.Forms.Form mainWindow = new System.Windows.Forms.Form();

		public VisualStudioDoubles(string vsVersion)
		{
			Solution solution = null;
			Dte = TestDouble.Of<DTE>(new Dictionary<string, Func<object[], object>> {
				{ "get_RegistryRoot", a => "Software\\Microsoft\\VisualStudio\\" + vsVersion },
				{ "get_Solution", a => solution },
				{ "get_MainWindow", a => TestDouble.Of<Window>(new Dictionary<string, Func<object[], object>> { { "get_HWnd", b => mainWindow.Handle } }) },
				{ "get_Commands", a => TestDouble.Of<Commands>(new Dictionary<string, Func<object[], object>> {
					{ "Item", b => TestDouble.Of<Command>(new Dictionary<string, Func<object[], object>> { { "get_IsAvailable", c => true } }) } }) },
				{ "ExecuteCommand", a => { Commands.Add((string)a[0]); return null; } },
			});
			SolutionBuild build = TestDouble.Of<SolutionBuild>(new Dictionary<string, Func<object[], object>>());
			solution = TestDouble.Of<Solution>(new Dictionary<string, Func<object[], object>> {
				{ "get_SolutionBuild", a => build },
				{ "AddFromFile", a => { Project p = AddProject((string)a[0], null, null); return p; } },
				{ "Remove", a => { Projects.Remove((Project)a[0]); return null; } },
			});
		}

		/// <summary>A loaded project over its file; a C# project's output is OutputPath + OutputFileName, a .vdproj one's Object its deployment model.</summary>
		public Project AddProject(string file, string outputPath, string outputFileName)
		{
			string kind = file.EndsWith(".csproj") ? CSharpKind : "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
			object model = file.EndsWith(".vdproj") ? new VdprojDeployable(file) : null;
			var configuration = TestDouble.Of<Configuration>(new Dictionary<string, Func<object[], object>> {
				{ "get_ConfigurationName", a => "Debug" },
				{ "get_PlatformName", a => "Any CPU" },
				{ "get_Properties", a => NewProperties(new Dictionary<string, object> { { "OutputPath", outputPath } }) },
			});
			Project project = null;
			project = TestDouble.Of<Project>(new Dictionary<string, Func<object[], object>> {
				{ "get_Name", a => Path.GetFileNameWithoutExtension(file) },
				{ "get_Kind", a => kind },
				{ "get_FullName", a => file },
				{ "get_FileName", a => file },
				{ "get_UniqueName", a => Path.GetFileName(Path.GetDirectoryName(file)) + "\\" + Path.GetFileName(file) },
				{ "get_DTE", a => Dte },
				{ "get_Object", a => model },
				{ "get_Properties", a => NewProperties(new Dictionary<string, object> {
					{ "FullPath", Path.GetDirectoryName(file) + Path.DirectorySeparatorChar }, { "OutputFileName", outputFileName } }) },
				{ "get_ConfigurationManager", a => TestDouble.Of<ConfigurationManager>(new Dictionary<string, Func<object[], object>> {
					{ "get_ActiveConfiguration", b => configuration } }) },
			});
			Projects.Add(project);
			return project;
		}

		private static Properties NewProperties(Dictionary<string, object> values)
		{
			var list = new List<Property>();
			foreach (KeyValuePair<string, object> value in values)
			{
				KeyValuePair<string, object> v = value;
				list.Add(TestDouble.Of<Property>(new Dictionary<string, Func<object[], object>> {
					{ "get_Name", a => v.Key }, { "get_Value", a => v.Value } }));
			}
			return TestDouble.Of<Properties>(new Dictionary<string, Func<object[], object>> {
				{ "get_Count", a => list.Count },
				{ "Item", a => a[0] is string ? list.Find(p => p.Name == (string)a[0]) : list[Convert.ToInt32(a[0]) - 1] },
			});
		}

		/// <summary>The solution service: the loaded projects as hierarchies, each giving its project as ExtObject.</summary>
		public object GetService(Type serviceType)
		{
			if (serviceType != typeof(SVsSolution)) return null;
			return TestDouble.Of<IVsSolution>(new Dictionary<string, Func<object[], object>> {
				{ "GetProjectEnum", a => {
					var hierarchies = new Queue<IVsHierarchy>();
					foreach (Project p in Projects)
					{
						Project project = p;
						hierarchies.Enqueue(TestDouble.Of<IVsHierarchy>(new Dictionary<string, Func<object[], object>> {
							{ "GetProperty", b => { b[2] = project; return VSConstants.S_OK; } } }));
					}
					a[2] = TestDouble.Of<IEnumHierarchies>(new Dictionary<string, Func<object[], object>> {
						{ "Next", b => {
							if (hierarchies.Count == 0) { b[2] = 0u; return VSConstants.S_FALSE; }
							((IVsHierarchy[])b[1])[0] = hierarchies.Dequeue(); b[2] = 1u; return VSConstants.S_OK; } } });
					return VSConstants.S_OK; } },
				{ "GetUniqueNameOfProject", a => { a[1] = null; return VSConstants.E_FAIL; } },
			});
		}
	}
}
