// A minimal stand-in for the IDE's EnvDTE object model, for the wizard tests only (the Visual Studio
// stand-in in stubs/ plays the whole IDE).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using EnvDTE;

namespace ObroVik.Tests
{
	/// <summary>
	/// Any EnvDTE interface, answering the members it is given by name ("get_Name", "Item"...)
	/// and throwing NotImplementedException for the others.
	/// </summary>
	class Fake : RealProxy
	{
		readonly Dictionary<string, Func<object[], object>> members;

		Fake(Type type, Dictionary<string, Func<object[], object>> members) : base(type)
		{
			this.members = members;
		}

		public static T Of<T>(Dictionary<string, Func<object[], object>> members)
		{
			return (T)new Fake(typeof(T), members).GetTransparentProxy();
		}

		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			Func<object[], object> member;
			if (!members.TryGetValue(call.MethodName, out member))
				return new ReturnMessage(new NotImplementedException(call.MethodName), call);
			try
			{
				object value = member(call.Args);
				if (((System.Reflection.MethodInfo)call.MethodBase).ReturnType == typeof(void))
					value = null;
				return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
			}
			catch (Exception e)
			{
				return new ReturnMessage(e, call);
			}
		}
	}

	/// <summary>
	/// The IDE's object model over files, with only what the wizard calls: a solution saved as a
	/// .sln, projects read from and saved to their project files, items added and opened.
	/// </summary>
	class FakeIde
	{
		public readonly DTE Dte;
		public readonly List<FakeProject> Projects = new List<FakeProject>();
		public readonly List<string> Opened = new List<string>();
		public string SolutionFile = string.Empty;

		public FakeIde(string vsVersion)
		{
			Window window = Fake.Of<Window>(new Dictionary<string, Func<object[], object>> {
				{ "get_HWnd", a => IntPtr.Zero }, { "set_Visible", a => null }, { "Activate", a => null } });
			EnvDTE.Projects projects = Fake.Of<EnvDTE.Projects>(new Dictionary<string, Func<object[], object>> {
				{ "get_Count", a => Projects.Count }, { "Item", a => Projects[Convert.ToInt32(a[0]) - 1].Project } });
			Solution solution = Fake.Of<Solution>(new Dictionary<string, Func<object[], object>> {
				{ "get_FullName", a => SolutionFile }, { "get_FileName", a => SolutionFile },
				{ "Create", a => { SolutionFile = Path.Combine((string)a[0], (string)a[1] + ".sln"); return null; } },
				{ "SaveAs", a => { SaveSolution((string)a[0]); return null; } },
				{ "AddFromFile", a => { var p = new FakeProject(this, (string)a[0]); Projects.Add(p); return p.Project; } },
				{ "get_Projects", a => projects } });
			bool suppressUI = false;
			Dte = Fake.Of<_DTE>(new Dictionary<string, Func<object[], object>> {
				{ "get_RegistryRoot", a => "Software\\Microsoft\\VisualStudio\\" + vsVersion },
				{ "get_SuppressUI", a => suppressUI }, { "set_SuppressUI", a => suppressUI = (bool)a[0] },
				{ "get_Solution", a => solution }, { "get_MainWindow", a => window },
				{ "get_Windows", a => Fake.Of<EnvDTE.Windows>(new Dictionary<string, Func<object[], object>> { { "Item", b => window } }) } });
		}

		void SaveSolution(string path)
		{
			var text = new StringBuilder("Microsoft Visual Studio Solution File, Format Version 11.00\r\n");
			foreach (FakeProject p in Projects)
				text.AppendFormat("Project(\"{0}\") = \"{1}\", \"{2}\", \"{3}\"\r\nEndProject\r\n",
					p.Kind, p.Name, p.FileName.Substring(Path.GetDirectoryName(path).Length + 1), "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}");
			File.WriteAllText(path, text.ToString());
			SolutionFile = path;
		}

		/// <summary>Runs the wizard's Execute as a .vsz file does.</summary>
		public wizardResult Execute(object[] context, object[] custom)
		{
			wizardResult result = wizardResult.wizardResultFailure;
			new ObroVik.IE.Wizard.ADXIEWizard().Execute(Dte, IntPtr.Zero, ref context, ref custom, ref result);
			return result;
		}
	}

	/// <summary>A project: its items are the files its project file names; Save writes the added ones back.</summary>
	class FakeProject
	{
		public readonly Project Project;
		public readonly ProjectItems Items;
		public readonly string FileName, Name, Kind;
		public readonly List<string> ItemNames = new List<string>();
		public References References { get { return references; } }
		readonly References references = new References();

		public FakeProject(FakeIde ide, string fileName)
		{
			FileName = fileName;
			Name = Path.GetFileNameWithoutExtension(fileName);
			switch (Path.GetExtension(fileName))
			{
				case ".csproj": Kind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"; break;
				case ".vbproj": Kind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}"; break;
				default: Kind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}"; break;
			}
			foreach (string tag in new[] { "<Compile Include=\"", "<EmbeddedResource Include=\"", "<None Include=\"" })
				foreach (string part in File.ReadAllText(fileName).Split(new[] { tag }, StringSplitOptions.None).Skip(1))
					ItemNames.Add(part.Substring(0, part.IndexOf('"')));
			var properties = Fake.Of<Properties>(new Dictionary<string, Func<object[], object>> {
				{ "get_Count", a => 1 },
				{ "Item", a => Fake.Of<Property>(new Dictionary<string, Func<object[], object>> {
					{ "get_Name", b => "DefaultNamespace" }, { "get_Value", b => Name } }) } });
			Project project = null;
			Items = Fake.Of<ProjectItems>(new Dictionary<string, Func<object[], object>> {
				{ "get_Count", a => ItemNames.Count },
				{ "Item", a => Item(ide, ItemNames[Convert.ToInt32(a[0]) - 1]) },
				{ "get_Parent", a => project }, { "get_ContainingProject", a => project },
				{ "AddFromFile", a => { string f = ((string)a[0]).Substring(Path.GetDirectoryName(FileName).Length + 1); ItemNames.Add(f); return Item(ide, f); } } });
			Project = project = Fake.Of<Project>(new Dictionary<string, Func<object[], object>> {
				{ "get_Name", a => Name }, { "get_Kind", a => Kind }, { "get_FullName", a => FileName }, { "get_FileName", a => FileName },
				{ "get_ProjectItems", a => Items }, { "get_Properties", a => properties }, { "get_Object", a => this },
				{ "Save", a => { Save(); return null; } } });
		}

		ProjectItem Item(FakeIde ide, string name)
		{
			return Fake.Of<ProjectItem>(new Dictionary<string, Func<object[], object>> {
				{ "get_Name", a => Path.GetFileName(name) }, { "get_ProjectItems", a => null },
				{ "Open", a => { ide.Opened.Add(name + "|" + a[0]); return ide.Dte.MainWindow; } } });
		}

		/// <summary>Writes the items and references added since the file was read.</summary>
		void Save()
		{
			string text = File.ReadAllText(FileName), added = string.Empty;
			foreach (string item in ItemNames)
				if (text.IndexOf("Include=\"" + item + "\"", StringComparison.Ordinal) < 0)
					added += "    <Compile Include=\"" + item + "\" />\r\n";
			foreach (Reference reference in References)
				added += "    <Reference Include=\"" + reference.Name + "\">\r\n      <HintPath>" + reference.Path + "</HintPath>\r\n    </Reference>\r\n";
			File.WriteAllText(FileName, text.Replace("</Project>", "  <ItemGroup>\r\n" + added + "  </ItemGroup>\r\n</Project>"));
		}
	}

	/// <summary>The References of a managed project, reached by late binding.</summary>
	public class References : IEnumerable
	{
		readonly List<Reference> list = new List<Reference>();

		public Reference Add(string path)
		{
			var reference = new Reference { Name = Path.GetFileNameWithoutExtension(path), Path = path };
			list.Add(reference);
			return reference;
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	public class Reference
	{
		public string Name { get; set; }
		public string Path { get; set; }
		public bool CopyLocal { get; set; }
		public bool SpecificVersion { get; set; }
	}
}
