// Stand-in for Visual Studio: the solution service (SVsSolution) that the IDE's service provider
// answers, with a hierarchy for each project of the open solution. Only the members that the add-in
// calls work; every other member throws NotImplementedException.
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.Interop;

namespace Stubs.VisualStudio
{
	/// <summary>The solution service over the open solution.</summary>
	class SolutionService : IVsSolution
	{
		readonly Ide dte;

		internal SolutionService(Ide dte)
		{
			this.dte = dte;
		}

		/// <summary>The projects loaded in the solution, each as its hierarchy.</summary>
		public int GetProjectEnum(uint grfEnumFlags, ref Guid rguidEnumOnlyThisType, out IEnumHierarchies ppenum)
		{
			// The enumeration flags and the type guid are ignored, so every project of the
			// solution comes back; Visual Studio returns only the projects that match them.
			ppenum = new HierarchyList(dte.solution.projects.ConvertAll(p => new Hierarchy(p)));
			return 0;
		}

		/// <summary>A project's unique name: its file's path relative to the solution's folder.</summary>
		public int GetUniqueNameOfProject(IVsHierarchy pHierarchy, out string pbstrUniqueName)
		{
			pbstrUniqueName = ((Hierarchy)pHierarchy).Project.UniqueName;
			return 0;
		}

		int IVsSolution.CreateProject(ref Guid rguidProjectType, string lpszMoniker, string lpszLocation, string lpszName, uint grfCreateFlags, ref Guid iidProject, out IntPtr ppProject) => throw new NotImplementedException();
		int IVsSolution.GenerateUniqueProjectName(string lpszRoot, out string pbstrProjectName) => throw new NotImplementedException();
		int IVsSolution.GetProjectOfGuid(ref Guid rguidProjectID, out IVsHierarchy ppHierarchy) => throw new NotImplementedException();
		int IVsSolution.GetGuidOfProject(IVsHierarchy pHierarchy, out Guid pguidProjectID) => throw new NotImplementedException();
		int IVsSolution.GetSolutionInfo(out string pbstrSolutionDirectory, out string pbstrSolutionFile, out string pbstrUserOptsFile) => throw new NotImplementedException();
		int IVsSolution.AdviseSolutionEvents(IVsSolutionEvents pSink, out uint pdwCookie) => throw new NotImplementedException();
		int IVsSolution.UnadviseSolutionEvents(uint dwCookie) => throw new NotImplementedException();
		int IVsSolution.SaveSolutionElement(uint grfSaveOpts, IVsHierarchy pHier, uint docCookie) => throw new NotImplementedException();
		int IVsSolution.CloseSolutionElement(uint grfCloseOpts, IVsHierarchy pHier, uint docCookie) => throw new NotImplementedException();
		int IVsSolution.GetProjectOfProjref(string pszProjref, out IVsHierarchy ppHierarchy, out string pbstrUpdatedProjref, VSUPDATEPROJREFREASON[] puprUpdateReason) => throw new NotImplementedException();
		int IVsSolution.GetProjrefOfProject(IVsHierarchy pHierarchy, out string pbstrProjref) => throw new NotImplementedException();
		int IVsSolution.GetProjectInfoOfProjref(string pszProjref, int propid, out object pvar) => throw new NotImplementedException();
		int IVsSolution.AddVirtualProject(IVsHierarchy pHierarchy, uint grfAddVPFlags) => throw new NotImplementedException();
		int IVsSolution.GetItemOfProjref(string pszProjref, out IVsHierarchy ppHierarchy, out uint pitemid, out string pbstrUpdatedProjref, VSUPDATEPROJREFREASON[] puprUpdateReason) => throw new NotImplementedException();
		int IVsSolution.GetProjrefOfItem(IVsHierarchy pHierarchy, uint itemid, out string pbstrProjref) => throw new NotImplementedException();
		int IVsSolution.GetItemInfoOfProjref(string pszProjref, int propid, out object pvar) => throw new NotImplementedException();
		int IVsSolution.GetProjectOfUniqueName(string pszUniqueName, out IVsHierarchy ppHierarchy) => throw new NotImplementedException();
		int IVsSolution.GetProperty(int propid, out object pvar) => throw new NotImplementedException();
		int IVsSolution.SetProperty(int propid, object var) => throw new NotImplementedException();
		int IVsSolution.OpenSolutionFile(uint grfOpenOpts, string pszFilename) => throw new NotImplementedException();
		int IVsSolution.QueryEditSolutionFile(out uint pdwEditResult) => throw new NotImplementedException();
		int IVsSolution.CreateSolution(string lpszLocation, string lpszName, uint grfCreateFlags) => throw new NotImplementedException();
		int IVsSolution.GetProjectFactory(uint dwReserved, Guid[] pguidProjectType, string pszMkProject, out IVsProjectFactory ppProjectFactory) => throw new NotImplementedException();
		int IVsSolution.GetProjectTypeGuid(uint dwReserved, string pszMkProject, out Guid pguidProjectType) => throw new NotImplementedException();
		int IVsSolution.OpenSolutionViaDlg(string pszStartDirectory, int fDefaultToAllProjectsFilter) => throw new NotImplementedException();
		int IVsSolution.AddVirtualProjectEx(IVsHierarchy pHierarchy, uint grfAddVPFlags, ref Guid rguidProjectID) => throw new NotImplementedException();
		int IVsSolution.QueryRenameProject(IVsProject pProject, string pszMkOldName, string pszMkNewName, uint dwReserved, out int pfRenameCanContinue) => throw new NotImplementedException();
		int IVsSolution.OnAfterRenameProject(IVsProject pProject, string pszMkOldName, string pszMkNewName, uint dwReserved) => throw new NotImplementedException();
		int IVsSolution.RemoveVirtualProject(IVsHierarchy pHierarchy, uint grfRemoveVPFlags) => throw new NotImplementedException();
		int IVsSolution.CreateNewProjectViaDlg(string pszExpand, string pszSelect, uint dwReserved) => throw new NotImplementedException();
		int IVsSolution.GetVirtualProjectFlags(IVsHierarchy pHierarchy, out uint pgrfAddVPFlags) => throw new NotImplementedException();
		int IVsSolution.GenerateNextDefaultProjectName(string pszBaseName, string pszLocation, out string pbstrProjectName) => throw new NotImplementedException();
		int IVsSolution.GetProjectFilesInSolution(uint grfGetOpts, uint cProjects, string[] rgbstrProjectNames, out uint pcProjectsFetched) => throw new NotImplementedException();
		int IVsSolution.CanCreateNewProjectAtLocation(int fCreateNewSolution, string pszFullProjectFilePath, out int pfCanCreate) => throw new NotImplementedException();
	}

	/// <summary>The hierarchy of a project: its root item gives the project's automation object.</summary>
	class Hierarchy : IVsHierarchy
	{
		const uint VSITEMID_ROOT = 0xFFFFFFFE;
		const int DISP_E_MEMBERNOTFOUND = unchecked((int)0x80020003);
		internal readonly ProjectFile Project;

		internal Hierarchy(ProjectFile project)
		{
			Project = project;
		}

		public int GetProperty(uint itemid, int propid, out object pvar)
		{
			// Only the root item's VSHPROPID_ExtObject is answered. Visual Studio answers many
			// more properties, which all give DISP_E_MEMBERNOTFOUND here.
			pvar = itemid == VSITEMID_ROOT && propid == (int)__VSHPROPID.VSHPROPID_ExtObject ? Project : null;
			return pvar == null ? DISP_E_MEMBERNOTFOUND : 0;
		}

		int IVsHierarchy.SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp) => throw new NotImplementedException();
		int IVsHierarchy.GetSite(out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP) => throw new NotImplementedException();
		int IVsHierarchy.QueryClose(out int pfCanClose) => throw new NotImplementedException();
		int IVsHierarchy.Close() => throw new NotImplementedException();
		int IVsHierarchy.GetGuidProperty(uint itemid, int propid, out Guid pguid) => throw new NotImplementedException();
		int IVsHierarchy.SetGuidProperty(uint itemid, int propid, ref Guid rguid) => throw new NotImplementedException();
		int IVsHierarchy.SetProperty(uint itemid, int propid, object var) => throw new NotImplementedException();
		int IVsHierarchy.GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested) => throw new NotImplementedException();
		int IVsHierarchy.GetCanonicalName(uint itemid, out string pbstrName) => throw new NotImplementedException();
		int IVsHierarchy.ParseCanonicalName(string pszName, out uint pitemid) => throw new NotImplementedException();
		int IVsHierarchy.Unused0() => throw new NotImplementedException();
		int IVsHierarchy.AdviseHierarchyEvents(IVsHierarchyEvents pEventSink, out uint pdwCookie) => throw new NotImplementedException();
		int IVsHierarchy.UnadviseHierarchyEvents(uint dwCookie) => throw new NotImplementedException();
		int IVsHierarchy.Unused1() => throw new NotImplementedException();
		int IVsHierarchy.Unused2() => throw new NotImplementedException();
		int IVsHierarchy.Unused3() => throw new NotImplementedException();
		int IVsHierarchy.Unused4() => throw new NotImplementedException();
	}

	class HierarchyList : IEnumHierarchies
	{
		readonly List<Hierarchy> hierarchies;
		int next;

		internal HierarchyList(List<Hierarchy> hierarchies)
		{
			this.hierarchies = hierarchies;
		}

		/// <summary>The next celt hierarchies; S_FALSE (1) when fewer are left.</summary>
		public int Next(uint celt, IVsHierarchy[] rgelt, out uint pceltFetched)
		{
			pceltFetched = 0;
			while (pceltFetched < celt && next < hierarchies.Count)
				rgelt[pceltFetched++] = hierarchies[next++];
			return pceltFetched == celt ? 0 : 1;
		}

		int IEnumHierarchies.Skip(uint celt) => throw new NotImplementedException();
		int IEnumHierarchies.Reset() => throw new NotImplementedException();
		int IEnumHierarchies.Clone(out IEnumHierarchies ppenum) => throw new NotImplementedException();
	}
}
