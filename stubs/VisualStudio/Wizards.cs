// Stand-in for Visual Studio: its New Project and Add New Item dialogs, as far as they start the
// add-in's wizard. For a template of the add-in, Visual Studio reads the template's .vsz file
// (Wizard=ADXNET.ADXIEWizard and its Param lines) and calls the wizard's IDTWizard.Execute with
// the context of the dialog (what the user typed there) and the .vsz's parameters.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using ObroVik.IE.Wizard;

namespace Stubs.VisualStudio
{
	static class Wizards
	{
		const string NewProjectContext = "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}", AddItemContext = "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}";

		/// <summary>The add-in's project templates: the WIZARD_NAME of each .vsz.</summary>
		static readonly Dictionary<string, string> projectKinds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
			{ "module", "ADXIEMODULEWIZ" }, { "bar", "ADXIEBARWIZ" }, { "toolbar", "ADXIETOOLBARWIZ" }, { "broker", "ADXIEBROKERAPPWIZ" } };

		/// <summary>The add-in's item templates.</summary>
		static readonly Dictionary<string, string> itemKinds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
			{ "module", "IEMODULEWIZ" }, { "toolbar", "IETOOLBARWIZ" }, { "bar", "IEBARWIZ" }, { "advanced-bar", "IEADVANCEDBARWIZ" },
			{ "shared-data", "IESHAREDMEMORYWIZ" }, { "clicktwice", "IECLICKTWICEMODULEWIZ" } };

		/// <summary>The file extension that the Add New Item dialog gives a name, by the project's language.</summary>
		static readonly Dictionary<string, string> itemExtensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
			{ ".csproj", ".cs" }, { ".vbproj", ".vb" }, { ".vcxproj", ".h" }, { ".vcproj", ".h" }, { ".vjsproj", ".jsl" }, { ".oxygene", ".pas" } };

		/// <summary>
		/// New Project: the project goes in folder\name. Without an open solution the wizard makes
		/// one (exclusive); otherwise the project joins the open solution.
		/// </summary>
		internal static void NewProject(string[] args)
		{
			string location = Path.GetFullPath(Path.Combine(args[1], args[2]));
			if (Directory.Exists(location) && Directory.GetFileSystemEntries(location).Length > 0)
				throw new IOException("The folder " + location + " already exists and is not empty.");
			// The last entry is the target framework chosen in the dialog (.NET Framework 4).
			Run(new object[] { NewProjectContext, args[2], location, AppDomain.CurrentDomain.BaseDirectory, !Program.Dte.solution.Opened, String.Empty, false, "4.0" },
				// The .vsz's Param lines; the second one is not read by the wizard.
				new object[] { "WIZARD_NAME = " + Kind(projectKinds, args[0]), String.Empty, "WIZARD_UI = TRUE" });
		}

		/// <summary>Add New Item on a project of the open solution: the item goes in the project's folder.</summary>
		internal static void AddItem(string[] args)
		{
			ProjectFile project = Program.Dte.solution.Find(args[1]);
			string name = args[2], extension;
			if (!Path.HasExtension(name) && itemExtensions.TryGetValue(Path.GetExtension(project.FullName), out extension))
				name += extension;
			Run(new object[] { AddItemContext, project.Name, project.ProjectItems, project.Folder, name, AppDomain.CurrentDomain.BaseDirectory, false },
				new object[] { "WIZARD_NAME = " + Kind(itemKinds, args[0]), "WIZARD_UI = TRUE" });
		}

		static string Kind(Dictionary<string, string> kinds, string kind)
		{
			string wizard;
			if (!kinds.TryGetValue(kind, out wizard))
				throw new ArgumentException("Unknown template " + kind + "; one of: " + String.Join(", ", kinds.Keys));
			return wizard;
		}

		/// <summary>
		/// Runs the wizard; then the IDE's message loop runs on, as the wizard may open the new
		/// module from a timer once Execute has returned: here until a document opens, 5 seconds at most.
		/// </summary>
		static void Run(object[] context, object[] custom)
		{
			wizardResult result = wizardResult.wizardResultFailure;
			int opened = Program.Dte.documentsOpened;
			new ADXIEWizard().Execute(Program.Dte, Program.Dte.MainWindow.HWnd, ref context, ref custom, ref result);
			Console.WriteLine("The wizard returned " + result + ".");
			if (result == wizardResult.wizardResultFailure)
				throw new InvalidOperationException("The wizard failed.");
			Stopwatch waited = Stopwatch.StartNew();
			while (result == wizardResult.wizardResultSuccess && Program.Dte.documentsOpened == opened && waited.ElapsedMilliseconds < 5000)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}
	}
}
