using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using ObroVik.Projects.Common;
using ObroVik.SetupWizard;
using OleConstants = Microsoft.VisualStudio.OLE.Interop.Constants;

namespace ObroVik.IE.Wizard
{
    /// <summary>
    /// The package Visual Studio loads for the add-in. It is sited with the IDE's service
    /// provider and answers the menu commands of the project command set; it serves the IDE's
    /// services on to the add-in's dialogs.
    /// </summary>
    [Guid("F030CE9B-52AB-4546-A980-356D27CE522F")]
    public class ADXIEPackage : IVsPackage, IOleCommandTarget, System.IServiceProvider
    {
        private Microsoft.VisualStudio.OLE.Interop.IServiceProvider site;

        /// <summary>
        /// The IDE's service provider itself, or the service of the given type queried from it;
        /// null when the IDE has no such service.
        /// </summary>
        public object GetServiceObject(Type serviceType)
        {
            if (serviceType == typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider) || site == null)
                return site;
            return new ServiceProvider(site).GetService(serviceType.GUID);
        }

        object System.IServiceProvider.GetService(Type serviceType)
        {
            return GetServiceObject(serviceType);
        }

        /// <summary>
        /// The Publish command: the publish dialog on the project's primary output, owned by the
        /// IDE's main window; an Internet Explorer add-on, on the project's runtime and framework.
        /// </summary>
        private void Publish(EnvDTE.Project project)
        {
            string message;
            string output = Registrator.GetPrimaryOutput(project, out message);
            using (WebPublicationForm form = new WebPublicationForm(project, SetupWizardForm.DTEWindow.GetHandle(project.DTE), output, this))
            {
                form.Package = this;
                form.ImageRuntimeVersion = File.Exists(output) ? Assembly.ReflectionOnlyLoadFrom(output).ImageRuntimeVersion : String.Empty;
                form.TargetFramework = Convert.ToUInt32(project.Properties.Item("TargetFramework").Value);
                form.SupportedApps = 0x40000000; // Internet Explorer
                form.ShowDialog(SetupWizardForm.DTEWindow.GetHandle(project.DTE));
            }
        }

        /// <summary>The project that a command of the set works on: the first one the IDE has selected.</summary>
        private EnvDTE.Project SelectedProject()
        {
            EnvDTE.DTE dte = (EnvDTE.DTE)GetServiceObject(typeof(SDTE));
            Array projects = (Array)dte.ActiveSolutionProjects;
            return projects.Length > 0 ? (EnvDTE.Project)projects.GetValue(0) : null;
        }

        /// <summary>
        /// Runs a command of the set, or with run false only tells whether the package handles it.
        /// </summary>
        private bool Dispatch(uint cmdid, bool run)
        {
            switch ((int)cmdid)
            {
                case OBDELIXConstants.cmdidPublishCTXCommand:
                case OBDELIXConstants.cmdidPublishProjectCommand:
                    if (run)
                        Publish(SelectedProject());
                    return true;
                case OBDELIXConstants.cmdidSignCTXCommand:
                case OBDELIXConstants.cmdidSignProjectCommand:
                    if (run)
                        using (SignForm form = new SignForm())
                        {
                            form.LoadData(SelectedProject());
                            form.ShowDialog();
                        }
                    return true;
                case OBDELIXConstants.cmdidCreateSetupCTXCommand:
                case OBDELIXConstants.cmdidCreateSetupProjectCommand:
                    if (run)
                    {
                        EnvDTE.Project project = SelectedProject();
                        ObroVik.SetupWizard.SetupWizardForm.CreateSetupProject(project, Convert.ToUInt32(project.Properties.Item("TargetFramework").Value), this);
                    }
                    return true;
            }
            return false;
        }

        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (pguidCmdGroup != OBDELIXConstants.guidProjectSubtypeCmdSet)
                return (int)OleConstants.OLECMDERR_E_UNKNOWNGROUP;
            for (int i = 0; i < cCmds; i++)
                prgCmds[i].cmdf = Dispatch(prgCmds[i].cmdID, false) ? (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED) : 0;
            return 0;
        }

        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (pguidCmdGroup != OBDELIXConstants.guidProjectSubtypeCmdSet)
                return (int)OleConstants.OLECMDERR_E_UNKNOWNGROUP;
            return Dispatch(nCmdID, true) ? 0 : (int)OleConstants.OLECMDERR_E_NOTSUPPORTED;
        }

        int IVsPackage.SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            site = psp;
            return 0;
        }

        int IVsPackage.QueryClose(out int pfCanClose)
        {
            pfCanClose = 1;
            return 0;
        }

        int IVsPackage.Close()
        {
            site = null;
            return 0;
        }

        int IVsPackage.GetAutomationObject(string pszPropName, out object ppDisp)
        {
            ppDisp = null;
            return unchecked((int)0x80004001); // E_NOTIMPL
        }

        int IVsPackage.CreateTool(ref Guid rguidPersistenceSlot)
        {
            return unchecked((int)0x80004001);
        }

        int IVsPackage.ResetDefaults(uint grfFlags)
        {
            return 0;
        }

        int IVsPackage.GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage)
        {
            return unchecked((int)0x80004001);
        }
    }
}
