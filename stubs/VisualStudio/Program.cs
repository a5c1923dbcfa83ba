// Stand-in for Visual Studio, the host of the add-in (ObroVik.dll and its designers). It is not
// the IDE: it plays the IDE's part and no more. It keeps a solution and its projects as files on
// disk, hands the add-in a DTE object model over them (Dte.cs, Solution.cs, Project.cs, Items.cs,
// the solution service in Shell.cs; Wizards.cs plays the New Project and Add New Item dialogs)
// and starts the add-in's own classes from its commands, run in the order given:
//   VisualStudio.exe [open <solution folder or .sln>] <command> <arguments> [<command> <arguments>]...
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using ObroVik.IE.Wizard;
using ObroVik.Projects.Common;

namespace Stubs.VisualStudio
{
	static class Program
	{
		internal static Ide Dte;
		internal static ADXIEPackage Package;

		/// <summary>The commands, by name: how many arguments each takes and what runs it.</summary>
		static readonly Dictionary<string, KeyValuePair<int, Action<string[]>>> commands = new Dictionary<string, KeyValuePair<int, Action<string[]>>> {
			{ "open", new KeyValuePair<int, Action<string[]>>(1, Open) },
			{ "publish", new KeyValuePair<int, Action<string[]>>(1, a => RunPackageCommand(OBDELIXConstants.cmdidPublishProjectCommand, a[0])) },
			{ "sign", new KeyValuePair<int, Action<string[]>>(1, a => RunPackageCommand(OBDELIXConstants.cmdidSignProjectCommand, a[0])) },
			{ "setup", new KeyValuePair<int, Action<string[]>>(1, a => RunPackageCommand(OBDELIXConstants.cmdidCreateSetupProjectCommand, a[0])) },
			{ "save", new KeyValuePair<int, Action<string[]>>(0, a => Dte.ExecuteCommand("File.SaveAll")) },
			{ "new-project", new KeyValuePair<int, Action<string[]>>(3, Wizards.NewProject) },
			{ "add-item", new KeyValuePair<int, Action<string[]>>(3, Wizards.AddItem) },
			{ "design", new KeyValuePair<int, Action<string[]>>(1, a => Designer.Open(a[0])) },
		};

		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length == 0)
				return Usage();
			// Each run starts as the IDE does: no solution, no package loaded.
			Dte = new Ide();
			Package = null;
			try
			{
				for (int i = 0; i < args.Length; )
				{
					KeyValuePair<int, Action<string[]>> command;
					if (!commands.TryGetValue(args[i], out command) || i + command.Key >= args.Length)
						return Usage();
					string[] arguments = new string[command.Key];
					Array.Copy(args, i + 1, arguments, 0, command.Key);
					command.Value(arguments);
					i += 1 + command.Key;
				}
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				return 1;
			}
		}

		static int Usage()
		{
			Console.Error.WriteLine("usage: VisualStudio.exe <command> <arguments> [<command> <arguments>]...\ncommands: " + String.Join(", ", commands.Keys));
			return 2;
		}

		/// <summary>Opens a solution (a .sln, or the one .sln in a folder) and loads the add-in's package.</summary>
		static void Open(string[] args)
		{
			string sln = args[0];
			if (Directory.Exists(sln))
			{
				string[] found = Directory.GetFiles(sln, "*.sln");
				if (found.Length != 1)
					throw new ArgumentException(found.Length + " solution files in " + sln);
				sln = found[0];
			}
			Dte.solution.Open(sln);
			foreach (ProjectFile p in Dte.solution.projects)
				Console.WriteLine(p.Name + ": " + p.FullName);
			LoadPackage();
		}

		/// <summary>Selects a project of the open solution, by name, and runs a command of the package's menu on it.</summary>
		static void RunPackageCommand(int cmdid, string projectName)
		{
			ProjectFile project = Dte.solution.Find(projectName);
			Dte.selection.Clear();
			Dte.selection.Add(project);
			Guid commandSet = OBDELIXConstants.guidProjectSubtypeCmdSet;
			int hr = ((IOleCommandTarget)Package).Exec(ref commandSet, (uint)cmdid, 0, IntPtr.Zero, IntPtr.Zero);
			if (hr != 0)
				throw new COMException("The package did not run command " + cmdid + ".", hr);
		}

		/// <summary>Creates the package and sites it, as the IDE does when it first loads it.</summary>
		static void LoadPackage()
		{
			if (Package != null)
				return;
			Package = new ADXIEPackage();
			((IVsPackage)Package).SetSite(new ServiceSite());
		}
	}

	/// <summary>The IDE's OLE service provider, as a package is sited with it: it answers the DTE and the solution service.</summary>
	class ServiceSite : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
	{
		public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
		{
			ppvObject = IntPtr.Zero;
			if (guidService == typeof(SVsSolution).GUID || guidService == typeof(IVsSolution).GUID)
				ppvObject = Marshal.GetIUnknownForObject(new SolutionService(Program.Dte));
			else if (guidService == typeof(SDTE).GUID || guidService == typeof(EnvDTE.DTE).GUID)
				ppvObject = Marshal.GetIUnknownForObject(Program.Dte);
			else
				return unchecked((int)0x80004002); // E_NOINTERFACE
			return 0;
		}
	}
}
