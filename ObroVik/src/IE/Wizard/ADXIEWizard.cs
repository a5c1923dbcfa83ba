/*
 * Implements a Visual Studio wizard, registered under a fixed COM class ID and ProgID, that
 * generates Internet Explorer extension projects or adds extension items to existing ones. Execute
 * stores the IDE object and context array and reads SDK paths from the registry. It then runs
 * either NewProject (dialog, folder, solution, key, interops, templates filled by ProcessTemplate)
 * or an AddItemTo* handler chosen by project kind. The handlers check the Loader manifest and
 * references, fill an item template and add it through AddProjectItem, AddVCProjectItem or
 * AddChromeProjectItem. Code that reads the application or Context fields needs Execute to have
 * set them first. On newer IDE versions a one-second timer opens the main designer after Execute
 * returns.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Xml;
using ObroVik.Projects.Common;

using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;

namespace ObroVik.IE.Wizard
{
    /// <summary>
    /// The Guid and ProgId attributes give the wizard a fixed COM identity, so the IDE can create
    /// it by class ID or ProgID. Because the class implements IWin32Window, an instance can itself
    /// be passed as the owner of dialogs. ShowDialog(this) and
    /// OBDELIXExceptionManager.ShowError(this, ...) rely on this further down, which parents every
    /// message to the IDE main window.
    /// </summary>
    [Guid("4A5D2F60-24D7-436d-A5E0-8197F76D54DF"),
    ProgId("ADXNET.ADXIEWizard")]
    public class ADXIEWizard : IDTWizard, IWin32Window
    {
        /// <summary>
        /// IDE automation root, assigned at the start of every Execute call. Members such as
        /// Handle, GetVSVersion, SaveSolution and AddReference cast it to _DTE. It is null until
        /// Execute has run, so calling those members earlier ends in a NullReferenceException.
        /// </summary>
        private DTE application;
        /// <summary>
        /// Target collection for the add-item path. Execute first takes it from contextParams[2].
        /// When a project with the given name is found, it is replaced by that project's root
        /// ProjectItems, so handlers that read Parent get the Project itself rather than a folder
        /// item.
        /// </summary>
        private ProjectItems projectItems;
        /// <summary>
        /// Holds the same array reference as Context. Both are assigned from contextParams on each
        /// Execute call, so they always describe the current run.
        /// </summary>
        private object[] activeContext;
        /// <summary>
        /// Owner window handle passed to Execute, stored as an Int32 through IntPtr.ToInt32.
        /// </summary>
        private int owner;
        /// <summary>
        /// Target framework text such as "4.5.2", empty by default. Execute sets it from
        /// contextParams[7] only on IDE versions 9.0 to 14.0 when the array has at least eight
        /// entries, and the C++ branch of NewProject may default or force it. As a field it keeps a
        /// value from an earlier Execute on the same instance unless a later call overwrites it.
        /// ProcessTemplate and ProcessConfigTemplate emit a framework element only when it is
        /// non-empty.
        /// </summary>
        private string runtimeVersion = string.Empty;
        /// <summary>
        /// Becomes true when the UI flag entry of customParams reads exactly WIZARD_UI = TRUE after
        /// trimming. Nothing in the class sets it back to false, so once set it stays true for
        /// later calls on the same instance.
        /// </summary>
        private bool wizard_UI = false;
        /// <summary>
        /// Culture kept by the wizard; it starts as the invariant culture.
        /// </summary>
        private CultureInfo wizardLocalization = CultureInfo.InvariantCulture;
        /// <summary>
        /// Context array from Execute. ProcessTemplate reads Context[1], which on the new-project
        /// path is the project name, to fill $RootNamespace$ and $AssemblyName$. Templates can
        /// therefore only be processed after Execute has stored the array.
        /// </summary>
        private object[] Context = null;

        /// <summary>
        /// Windows Forms timer that defers opening the main module designer. Its Tick is delivered
        /// through the UI thread's message loop, so the deferred open normally happens after
        /// Execute has handed control back to the IDE.
        /// </summary>
        private System.Windows.Forms.Timer itemDesignerTimer;
        /// <summary>
        /// Item whose designer the timer should open. NewProject sets it just before enabling the
        /// timer, and the Tick handler clears it after its single attempt.
        /// </summary>
        private ProjectItem autoOpenItem = null;

        /// <summary>
        /// Creates the deferral timer once per wizard instance and wires its handler. A new Windows
        /// Forms timer starts disabled, so nothing fires until NewProject sets Enabled.
        /// </summary>
        public ADXIEWizard()
        {
            itemDesignerTimer = new System.Windows.Forms.Timer();
            // Interval in milliseconds, so the designer open is tried about one second after the
            // timer is enabled.
            itemDesignerTimer.Interval = 1000;
            itemDesignerTimer.Tick += new EventHandler(itemDesignerTimer_Tick);
        }

        /// <summary>
        /// The owner window for dialogs is the IDE main window.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                // Reads the main window handle on every call rather than caching it.
                return ((_DTE)application).MainWindow.HWnd;
            }
        }

        /// <summary>
        /// Entry point for both wizard kinds, told apart by the context GUID. New-project
        /// parameters are read from contextParams[1..6]; add-item ones from [1..5], with an
        /// optional [6]. customParams[0] names the template, and the WIZARD_UI flag is at [2] for
        /// projects and [1] for items.
        /// </summary>
        public void Execute(object Application, IntPtr hwndOwner, ref object[] contextParams, ref object[] customParams, ref wizardResult retval)
        {
            // Only the new-project branch reads runSilent from the context; the add-item branch
            // assigns its own value below.
            bool runSilent = false;
            bool exclusiveProject;
            // sdkRoot starts empty and stays empty when no registry branch matches or a lookup
            // throws. Later code combines it with "Bin\\sn.exe" and "Bin\\tlbimp.exe";
            // Path.Combine with an empty first part returns the second part unchanged, so those
            // become relative paths.
            string newProjectName,
                newProjectLocation,
                productInstallDirectory,
                newSolutionName,
                sdkRoot = string.Empty;

            // Stored first, because every later step, including the registry lookups below, goes
            // through this field.
            application = (DTE)Application;
            activeContext = contextParams;
            owner = hwndOwner.ToInt32();

            // Element 0 is the wizard-kind GUID string. It decides below whether this run creates
            // a project or adds an item.
            string wizType = (string)(contextParams[0]);
            // Receives the default value of the PublicAssemblies key read below. NewProject gets
            // it as its assembliesFolder argument.
            string vsInstallDiretory = string.Empty;
            string vsVersion = string.Empty;

            // Assigned before any dispatch, because ProcessTemplate later reads the project name
            // from Context[1].
            Context = contextParams;

            #region Get AssemblyFolder and Windows SDK path
            try
            {
                // The default value of PublicAssemblies under the VS registry root gives the
                // folder for shared assemblies. Failures leave it empty.
                using (OBDELIXRegistry obdelixKey = OBDELIXRegistry.LocalMachine.OpenKey(((_DTE)application).RegistryRoot + "\\AssemblyFolders\\PublicAssemblies", false))
                {
                    // CurrentKey is null when the key does not exist, which leaves the folder
                    // empty instead of failing.
                    if (obdelixKey.CurrentKey != null)
                    {
                        // An empty value name reads the key's default value; string.Empty is
                        // supplied as the fallback when that value is absent.
                        vsInstallDiretory = (string)(obdelixKey.CurrentKey.GetValue("", string.Empty));
                    }
                }
            }
            catch
            {
            }

            try
            {
                vsVersion = ((_DTE)application).RegistryRoot;
                // RegistryRoot ends in the IDE version, so taking the last path segment yields
                // text such as "12.0" from a root ending in VisualStudio\12.0. Every version
                // comparison in the class depends on this exact form.
                vsVersion = Path.GetFileName(vsVersion);
                // For 9.0 and later, the Windows SDK folder comes from the SDK key.
                // contextParams[7], when present, sets the target runtime. 7.1 and 8.0 read the
                // .NET SDK roots instead.
                if ((Utilities.CompareOBDELIXStrings(vsVersion, "9.0")) ||
                    (Utilities.CompareOBDELIXStrings(vsVersion, "10.0")) ||
                    (Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                    (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                    (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                {
                    // Index 7 exists only when the array has eight or more entries. Shorter arrays
                    // leave runtimeVersion as it was, which may be a value from an earlier run.
                    if (contextParams.Length >= 8)
                        runtimeVersion = (string)contextParams[7];

                    // The folder found here is later searched for sn.exe and tlbimp.exe under its
                    // Bin subfolder.
                    using (OBDELIXRegistry obdelixKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Microsoft SDKs\\Windows", false))
                    {
                        if (obdelixKey.CurrentKey != null)
                        {
                            // CurrentInstallFolder is read as a string; an absent value gives the
                            // empty default.
                            sdkRoot = (string)(obdelixKey.CurrentKey.GetValue("CurrentInstallFolder", string.Empty));
                        }
                    }
                }
                else
                {
                    using (OBDELIXRegistry obdelixKey = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\.NETFramework", false))
                    {
                        if (obdelixKey.CurrentKey != null)
                        {
                            if (Utilities.CompareOBDELIXStrings(vsVersion, "7.1"))
                            {
                                sdkRoot = (string)(obdelixKey.CurrentKey.GetValue("sdkInstallRootv1.1", string.Empty));
                                // Falls back to the unversioned sdkInstallRoot value when the
                                // versioned one is absent or empty.
                                if (sdkRoot == string.Empty)
                                    sdkRoot = (string)(obdelixKey.CurrentKey.GetValue("sdkInstallRoot", string.Empty));
                            }
                            else if (Utilities.CompareOBDELIXStrings(vsVersion, "8.0"))
                            {
                                // 8.0 has no fallback value. Versions that match neither 7.1 nor
                                // 8.0 in this branch read nothing and leave sdkRoot empty.
                                sdkRoot = (string)(obdelixKey.CurrentKey.GetValue("sdkInstallRootv2.0", string.Empty));
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            #endregion

            // The third argument makes the GUID comparison ignore case, so upper- or lowercase hex
            // digits in the context both match.
            if (String.Compare(wizType, "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
            {
                // Single project wizard
                newProjectName = (string)(contextParams[1]);
                newProjectLocation = (string)(contextParams[2]);
                productInstallDirectory = (string)(contextParams[3]);
                // The unboxing casts on elements 4 and 6 need real bool values; any other type
                // throws InvalidCastException out of Execute before SuppressUI is touched.
                exclusiveProject = (bool)contextParams[4];
                newSolutionName = (string)(contextParams[5]);
                runSilent = (bool)contextParams[6];
                // customParams[2] carries the UI flag, so fewer than three entries are rejected
                // before anything is created.
                if (customParams.Length < 3)
                {
                    throw new Exception("Wrong length of custom parameters.");
                };
                // The flag has to read exactly WIZARD_UI = TRUE after trimming. Any other text
                // leaves wizard_UI as it was, and NewProject then returns Cancel.
                if (Utilities.CompareOBDELIXStrings(((string)customParams[2]).Trim(), "WIZARD_UI = TRUE"))
                    wizard_UI = true;

                // SuppressUI is forced on for the whole run and restored afterwards. If NewProject
                // throws, the restore is skipped.
                bool bb = ((_DTE)application).SuppressUI;
                ((_DTE)application).SuppressUI = true;
                // The trimmed template name picks the project type. A name matching none of the
                // four leaves retval as the caller passed it, and no project is made.
                string wizName = ((string)customParams[0]).Trim();
                if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = ADXIEBARWIZ"))
                {
                    // The branches differ only in the OBDELIXNewProjectType passed. NewProject
                    // picks dialog text, templates and loader privileges from it.
                    retval = NewProject(OBDELIXNewProjectType.IEBar, newProjectName, newProjectLocation, productInstallDirectory,
                        exclusiveProject, newSolutionName,
                        runSilent, customParams, vsInstallDiretory, sdkRoot);
                }
                else if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = ADXIETOOLBARWIZ"))
                {
                    retval = NewProject(OBDELIXNewProjectType.IEToolBand, newProjectName, newProjectLocation, productInstallDirectory,
                        exclusiveProject, newSolutionName,
                        runSilent, customParams, vsInstallDiretory, sdkRoot);
                }
                else if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = ADXIEMODULEWIZ"))
                {
                    retval = NewProject(OBDELIXNewProjectType.IEModule, newProjectName, newProjectLocation, productInstallDirectory,
                        exclusiveProject, newSolutionName,
                        runSilent, customParams, vsInstallDiretory, sdkRoot);
                }
                else if (Utilities.CompareOBDELIXStrings(wizName, "WIZARD_NAME = ADXIEBROKERAPPWIZ"))
                {
                    retval = NewProject(OBDELIXNewProjectType.IEBrokerApp, newProjectName, newProjectLocation, productInstallDirectory,
                        exclusiveProject, newSolutionName,
                        runSilent, customParams, vsInstallDiretory, sdkRoot);
                };
                ((_DTE)application).SuppressUI = bb;
            }
            else if (String.Compare(wizType, "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
            {
                // Add item wizard
                string itemName = (string)(contextParams[4]);
                // CheckName decides whether the item may be created. Its rejection path shows a
                // message and backs out without touching the project.
                if (CheckName(itemName))
                {
                    string projectName = (string)(contextParams[1]);
                    // The context supplies the collection the user invoked the wizard on, which
                    // may belong to a folder rather than the project.
                    projectItems = (ProjectItems)(contextParams[2]);
                    string newItemLocation = (string)(contextParams[3]);
                    // newItemName keeps the extension the dialog supplied. Handlers strip it for
                    // class names but use it whole as the file name written to disk.
                    string newItemName = itemName;
                    // For item runs, element 5 holds the product install directory, whereas
                    // new-project runs read it from element 3.
                    productInstallDirectory = (string)(contextParams[5]);
                    runSilent = false;
                    // Element 6 is optional here; when it is absent the item run is not silent.
                    if (contextParams.Length > 6)
                        runSilent = (bool)(contextParams[6]);

                    // customParams[1] carries the UI flag for items, so at least two entries are
                    // required.
                    if (customParams.Length < 2)
                        throw new Exception("Wrong length of custom parameters.");

                    if (Utilities.CompareOBDELIXStrings(((string)customParams[1]).Trim(), "WIZARD_UI = TRUE"))
                        wizard_UI = true;

                    // Stays empty when no project in the solution has the given name. The empty
                    // kind then reaches the default case of the switch below and throws.
                    string projectKind = "";
                    // Finds the target project by name. If the given ProjectItems belongs to a
                    // subfolder, it is replaced by the project root's collection.
                    for (int i = 1; i <= ((_Solution)((_DTE)application).Solution).Projects.Count; i++)
                    {
                        // Names are compared with ==, so the match is exact and case-sensitive.
                        // The break means the first project with that name wins.
                        if (((_Solution)((_DTE)application).Solution).Projects.Item(i).Name == projectName)
                        {
                            projectKind = ((_Solution)((_DTE)application).Solution).Projects.Item(i).Kind;
                            // Compares COM object references. When the collection's parent is not
                            // this project, for example a folder item, the root collection is
                            // used, so the new item is added at project level.
                            if (projectItems.Parent != ((_Solution)((_DTE)application).Solution).Projects.Item(i))
                                projectItems = ((_Solution)((_DTE)application).Solution).Projects.Item(i).ProjectItems;
                            break;
                        }
                    }
                    // SuppressUI is saved and forced on around the handler call. If the default
                    // case throws, the restore line after the switch is never reached.
                    bool bb = ((_DTE)application).SuppressUI;
                    ((_DTE)application).SuppressUI = true;

                    // Project kind GUIDs select the language handler. A kind not listed here
                    // aborts with an exception.
                    switch (Utilities.ToUpperOBDELIXString(projectKind))
                    {
                        case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}": // VS_AddinCSharp
                            retval = AddItemToCSharpProject(projectName, projectItems, newItemLocation, newItemName, productInstallDirectory, runSilent, customParams, sdkRoot);
                            break;
                        case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}": // VS_AddinVB
                            retval = AddItemToVBProject(projectName, projectItems, newItemLocation, newItemName, productInstallDirectory, runSilent, customParams, sdkRoot);
                            break;
                        case "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}": // VS_AddinCPP
                            // The C++ handler takes no runSilent argument; the other four handlers
                            // accept it.
                            retval = AddItemToCppProject(projectName, projectItems, newItemLocation, newItemName, productInstallDirectory, customParams, sdkRoot);
                            break;
                        case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}": // VS_AddinJSharp
                            retval = AddItemToJSharpProject(projectName, projectItems, newItemLocation, newItemName, productInstallDirectory, runSilent, customParams, sdkRoot);
                            break;
                        case "{656346D9-4656-40DA-A068-22D5425D4639}": // VS_AddinOxygene
                            // Oxygene items are added through AddChromeProjectItem, which adds and
                            // opens the file without the explicit project save the other managed
                            // handlers perform.
                            retval = AddItemToChromeProject(projectName, projectItems, newItemLocation, newItemName, productInstallDirectory, runSilent, customParams, sdkRoot);
                            break;
                        default:
                            // Reached for any kind outside the five listed, including the empty
                            // kind left when no project name matched.
                            throw new Exception("Unsupported project type.");
                    };
                    ((_DTE)application).SuppressUI = bb;
                }
                else
                {
                    MessageBox.Show("The item name '" + itemName + "' is not valid. You can use letters and digits only.",
                        "ObroVik .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Rejection reports the name and returns wizardResultBackOut without touching
                    // SuppressUI or the project.
                    retval = wizardResult.wizardResultBackOut;
                };
            }
            else
            {
                // Any context GUID other than the two above is rejected with an exception before
                // anything on disk or in the solution changes.
                throw new Exception("Unsupported wizard type.");
            }
        }

        /// <summary>
        /// The body returns true for any input, so Execute always proceeds to the add-item
        /// handlers.
        /// </summary>
        private bool CheckName(string itemName)
        {
            return true;
        }
        /// <summary>
        /// Checks the base classes of a code class. Names in C++ form are converted from :: to
        /// dots, and unqualified names are assumed to live in ObroVik.IE. A base that resolves to
        /// a ObroVik.IE type ends the search at that level. Any other base, or one that cannot be
        /// resolved, is followed into its own bases.
        /// </summary>
        private void ProcessClass(CodeClass _class, Type baseType, ref bool found)
        {
            // Working variables for one level of the base-class walk; each recursive call gets its
            // own set, while found is shared.
            Type curtype;
            string curname;
            CodeElement curElement = null;
            CodeElements curElements = null;

            // Reading Bases can throw for some code models. The catch leaves curElements null,
            // which ends this level. It also absorbs the NullReferenceException when a recursive
            // call receives null from a failed CodeClass cast.
            try
            {
                curElements = _class.Bases;
            }
            catch
            { };

            if (curElements != null)
            {
                int bcounter = 0;
                // Stops as soon as any branch of the recursion sets found, because the flag is
                // passed by reference through every level.
                while ((bcounter < curElements.Count) && (!found))
                {
                    // CodeElements is 1-based, so the counter is incremented before Item is read
                    // and indices run from 1 to Count.
                    bcounter++;
                    curElement = curElements.Item(bcounter);
                    // Only class bases and C++ base entries are inspected; other element kinds,
                    // such as interfaces, are skipped.
                    if ((curElement.Kind == vsCMElement.vsCMElementClass) || (curElement.Kind == vsCMElement.vsCMElementVCBase))
                    {
                        curname = curElement.FullName;
                        // C++ code models report names such as ObroVik::IE::ADXIEModule.
                        // Converting :: to dots gives ObroVik.IE.ADXIEModule, a form reflection
                        // can resolve.
                        curname = curname.Replace("::", ".");
                        if (curname.IndexOf(".") == -1)
                            //using/import instruction for namespaces is not included
                            curname = "ObroVik.IE." + curname;
                        // Type.GetType with a name that is not assembly-qualified searches only
                        // the calling assembly and mscorlib. false suppresses the exception on
                        // failure and true ignores case.
                        curtype = Type.GetType(curname, false, true);
                        // Falls back to the assembly that defines baseType, which is where the
                        // ObroVik.IE types come from.
                        if (curtype == null)
                            curtype = baseType.Assembly.GetType(curname, false, true);
                        // The first else below belongs to the inner name test and the second to
                        // this null test. A type outside ObroVik.IE and a type that could not be
                        // resolved are therefore both followed into their own bases.
                        if (curtype != null)
                            if (Utilities.IndexOfOBDELIXString(curtype.FullName, "ObroVik.IE") >= 0)
                            {
                                // ObroVik class
                                if ((curtype.IsSubclassOf(baseType)) || (curtype.Equals(baseType)))
                                    found = true;
                            }
                            else
                                ProcessClass(curElement as CodeClass, baseType, ref found)
                                ;
                        else
                            ProcessClass(curElement as CodeClass, baseType, ref found);
                    };
                };
            };
        }

        /// <summary>
        /// Walks a namespace's members depth-first. Nested namespaces recurse here and classes go
        /// to ProcessClass; other element kinds are ignored. Exceptions from Members are not caught
        /// here and reach the caller.
        /// </summary>
        private void ProcessNamespace(CodeNamespace _namespace, Type baseType, ref bool found)
        {
            CodeElements elements = null;
            CodeElement codeElement = null;
            int i = 0;
            elements = _namespace.Members;
            // Same 1-based pre-increment pattern as ProcessClass, ending early once found is true.
            while ((i < elements.Count) && (!found))
            {
                i++;
                codeElement = elements.Item(i);
                switch (codeElement.Kind)
                {
                    case vsCMElement.vsCMElementNamespace:
                        ProcessNamespace(codeElement as CodeNamespace, baseType, ref found);
                        break;
                    case vsCMElement.vsCMElementClass:
                        {
                            ProcessClass(codeElement as CodeClass, baseType, ref found);
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Walks project items depth-first looking for a class derived from baseType. Items without
        /// a code model, such as C++ files, are searched through their child items. It stops as
        /// soon as found becomes true.
        /// </summary>
        private void ProcessItems(object rootItemObj, Type baseType, ref bool found)
        {
            // pcounter indexes the 1-based ProjectItems collection; ecounter indexes the code
            // elements of the current file.
            int pcounter = 0;
            int ecounter;
            FileCodeModel curModel = null;
            ProjectItem curItem = null;
            ProjectItems curItems = null;
            CodeElement codeElement = null;
            CodeElements elements = null;


            // The root may be a Project or a ProjectItem. ProjectItems is read by reflection so
            // both work.
            curItems = rootItemObj.GetType().InvokeMember("ProjectItems", System.Reflection.BindingFlags.GetProperty, null, rootItemObj, null) as ProjectItems;
            // If the reflective ProjectItems read yields null, reading Count throws.
            // IsModuleExists catches that and reports it.
            while ((pcounter < curItems.Count) && (!found))
            {
                pcounter++;
                curItem = curItems.Item(pcounter);
                // FileCodeModel for VC++ = NULL
                // FileCodeModel for Jsharp =System.__ComObject  -> assert 
                // FileCodeModel for Cs, VB => FileCodeModel
                try
                {
                    // Some project types throw on FileCodeModel. The empty catch treats that like
                    // a missing code model.
                    curModel = curItem.FileCodeModel;
                }
                catch
                { };

                // Only namespace and class elements at file level are examined. Types nested
                // inside a class are not visited, because ProcessClass follows bases, not members.
                if (curModel != null)
                {
                    ecounter = 0;
                    elements = curModel.CodeElements;
                    while ((ecounter < elements.Count) && (!found))
                    {
                        ecounter++;
                        codeElement = elements.Item(ecounter);
                        switch (codeElement.Kind)
                        {
                            case vsCMElement.vsCMElementNamespace:
                                {
                                    ProcessNamespace(codeElement as CodeNamespace, baseType, ref found);
                                    break;
                                }
                            case vsCMElement.vsCMElementClass:
                                {
                                    ProcessClass(codeElement as CodeClass, baseType, ref found);
                                    break;
                                }
                        }
                    }
                }
                else
                {
                    // Recursion passes the item itself. The reflective ProjectItems read at the
                    // top works on it just as on a Project.
                    ProcessItems(curItem, baseType, ref found);
                }
            }
        }

        /// <summary>
        /// Loads the IE library from the given path to get ADXIEModule as the base type. Any
        /// failure, including an empty path, is shown to the user and returns false.
        /// </summary>
        private bool IsModuleExists(string ieAssembly, Project project)
        {
            // Stays false unless the project walk finds a class that is or derives from
            // ADXIEModule.
            bool Result = false;

            try
            {
                // Turning an empty path into an exception lets the single catch below report it
                // the same way as a load failure.
                if (ieAssembly == string.Empty)
                    throw new ApplicationException("The ObroVik.IE.dll assembly doesn't exist in the project referencies.");

                // Assembly.LoadFrom loads the library into the IDE process, where it remains
                // loaded for the rest of the session.
                Assembly iePackage = Assembly.LoadFrom(ieAssembly);
                // With throwOnError true a missing type raises an exception instead of returning
                // null; the last argument ignores case.
                Type baseType = iePackage.GetType("ObroVik.IE.ADXIEModule", true, true);

                // Result is passed by reference into the walk, so the first matching class
                // anywhere in the project sets it to true.
                ProcessItems(project, baseType, ref Result);
            }
            catch (Exception ex)
            {
                OBDELIXExceptionManager.ShowError(this, ex);
            }

            return Result;
        }

        /// <summary>
        /// A project counts as one of ours only if Loader\adxloader.dll.manifest exists beside the
        /// project file. That is the file CreateLoaderManifest writes for new projects.
        /// </summary>
        private bool CheckProjectType(Project project)
        {
            // Check if the project is ObroVik based
            bool isOBDELIXProject = false;
            // The folder that contains the project file is treated as the project root for both
            // checks.
            string prjPath = Path.GetDirectoryName(project.FullName);
            if (Directory.Exists(Path.Combine(prjPath, "Loader")))
            {
                if (File.Exists(Path.Combine(prjPath, "Loader\\adxloader.dll.manifest")))
                    isOBDELIXProject = true;
            }

            // The warning is shown here, so callers only return Failure without adding a message
            // of their own.
            if (!isOBDELIXProject)
            {
                MessageBox.Show("It is not allowable to add this item to a non ObroVik based project.",
                    "ObroVik for Internet Explorer",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            return isOBDELIXProject;
        }

        /// <summary>
        /// Makes sure the SHDocVw and MSHTML interop assemblies exist in the project's interop
        /// folder and are referenced. A missing one is generated with tlbimp from the SDK. A folder
        /// named OfficePIAs is used if present, otherwise Interops, and that folder is created when
        /// needed.
        /// </summary>
        private void CheckForPIAs(OBDELIXProjectLang lang, string sdkRoot, ref Project project)
        {
            // Identifiers handed to CreateInterops for the two libraries. Each is paired with its
            // output namespace and file name in the calls below.
            const string MSHTML_UID = "{3050F1C5-98B5-11CF-BB82-00AA00BDCE0B}";
            const string SHDOCVW_UID = "{EAB22AC0-30C1-11CF-A7EB-0000C05BAE0B}";

            string piaFolder = string.Empty;
            string piaDir = string.Empty;
            string projectFolder = Path.GetDirectoryName(project.FullName);

            piaDir = "Interops"; //Default
            if (Directory.Exists(Path.Combine(projectFolder, "OfficePIAs")))
                piaDir = "OfficePIAs";

            piaFolder = Path.Combine(projectFolder, piaDir);
            // Created up front so the generator and the temporary key both have a folder to write
            // into.
            if (!Directory.Exists(piaFolder))
                Directory.CreateDirectory(piaFolder);

            bool snkNeedToDelete = false;
            string snkFile = string.Empty;
            // Product bin directory, passed to CreateInterops together with the tlbimp path.
            string fluentBinDir = Utilities.GetOBDELIXProductBinDirectory();

            // True only when sn.exe exists under the SDK Bin folder. It gates key creation and is
            // also passed on to CreateInterops.
            bool win7Installed = File.Exists(Path.Combine(sdkRoot, "Bin\\sn.exe"));

            try
            {
                ArrayList piaList = null;
                // Only the first *.snk file in the project folder is used to sign generated
                // interops.
                string[] snkFiles = System.IO.Directory.GetFiles(projectFolder, "*.snk");
                // With no key in the project folder, snkFile stays empty, which later decides
                // whether a temporary key is generated.
                if (snkFiles.Length > 0)
                    snkFile = snkFiles[0];
                string piaName;

                // SHDocVw is looked for under a single fixed file name.
                piaName = Path.Combine(piaFolder, "Interop.SHDocVw.dll");
                if (!File.Exists(piaName))
                {
                    // A temporary key pair is created only when sn.exe exists in the SDK and the
                    // project has no key. snkNeedToDelete makes the finally block remove it, so it
                    // never stays in the project.
                    if (win7Installed && string.IsNullOrEmpty(snkFile))
                    {
                        // Set before the key is created, so the finally block removes it even when
                        // CreateSNKFile or CreateInterops throws.
                        snkNeedToDelete = true;
                        snkFile = Path.Combine(piaFolder, "pia.snk");
                        Utilities.CreateSNKFile(Path.Combine(sdkRoot, "Bin\\sn.exe"), snkFile);
                    }
                    // The parallel arrays hold one entry each: identifier, namespace and output
                    // file name. The tlbimp path, the signing key and the sn.exe flag are passed
                    // alongside.
                    piaList = Utilities.CreateInterops(
                                    projectFolder, fluentBinDir,
                                    Path.Combine(sdkRoot, "Bin\\tlbimp.exe"),
                                    false,
                                    new string[] {SHDOCVW_UID},
                                    new string[] {"Interop.SHDocVw"},
                                    new string[] {"Interop.SHDocVw.dll"},
                                    snkFile, win7Installed);
                    // CreateInterops may return an empty list. In that case no reference is added
                    // and no error is raised.
                    if (piaList.Count > 0) project = AddReference(project, (string)piaList[0], false, false);
                }
                else
                {
                    // AddReference may remove and re-add the project. Assigning its result to the
                    // ref parameter hands the new instance back to the caller.
                    project = AddReference(project, (string)(piaName), false, false);
                }

                // VersionNeutral interops
                piaName = Path.Combine(piaFolder, "Microsoft.mshtml.dll");
                // Microsoft.mshtml.dll is checked first and Interop.MSHTML.dll second. An existing
                // file of either name is referenced instead of generating a new one.
                if (!File.Exists(piaName))
                    piaName = Path.Combine(piaFolder, "Interop.MSHTML.dll");
                if (!File.Exists(piaName))
                {
                    // If the SHDocVw step already generated pia.snk, snkFile is non-empty here, so
                    // the same temporary key is reused instead of being created twice.
                    if (win7Installed && string.IsNullOrEmpty(snkFile))
                    {
                        snkNeedToDelete = true;
                        snkFile = Path.Combine(piaFolder, "pia.snk");
                        Utilities.CreateSNKFile(Path.Combine(sdkRoot, "Bin\\sn.exe"), snkFile);
                    }
                    piaList = Utilities.CreateInterops(
                                    projectFolder, fluentBinDir,
                                    Path.Combine(sdkRoot, "Bin\\tlbimp.exe"),
                                    false,
                                    new string[] {MSHTML_UID},
                                    new string[] {"Interop.MSHTML"},
                                    new string[] {"Interop.MSHTML.dll"},
                                    snkFile, win7Installed);
                    // As for SHDocVw, only the first path CreateInterops returns is referenced.
                    if (piaList.Count > 0) project = AddReference(project, (string)piaList[0], false, false);
                }
                else
                {
                    // Whichever of the two MSHTML file names exists is the one referenced.
                    project = AddReference(project, (string)(piaName), false, false);
                }
            }
            finally
            {
                // Runs on every path, including a throw during generation. A key that belonged to
                // the project is never deleted, because snkNeedToDelete stays false for it.
                if (snkNeedToDelete)
                {
                    if (File.Exists(snkFile))
                    {
                        try
                        {
                            // Delete failures are swallowed, so cleanup cannot replace an earlier
                            // exception.
                            File.Delete(snkFile);
                        }
                        catch { };
                    }
                }
            }
        }

        /// <summary>
        /// Uses the DefaultNamespace property when the project has one, otherwise the project name,
        /// and normalises it either way.
        /// </summary>
        private string GetProjectNamespace(string projectName, Project project)
        {
            string projectNamespace = projectName;
            // Project properties form a 1-based COM collection; the loop stops at the first
            // property named DefaultNamespace.
            for (int i = 1; i <= project.Properties.Count; i++)
            {
                if (project.Properties.Item(i).Name == "DefaultNamespace")
                {
                    projectNamespace = (string)project.Properties.Item(i).Value;
                    break;
                }
            }
            // Normalisation turns characters such as dots into underscores, so a namespace like
            // My.Addin becomes My_Addin in the generated code.
            return NormalizeItemName(projectNamespace);
        }
        /// <summary>
        /// Adds a reference by editing the project file text directly. It first saves everything so
        /// the file on disk is current. The check for an existing reference is by file name without
        /// extension and ignores the path. For example, "C:\a\Interop.MSHTML.dll" counts as present
        /// if any reference is named Interop.MSHTML.
        /// </summary>
        private Project AddReference(Project project, string fileName, bool copyLocal, bool specificVersion)
        {
            bool exists = false;
            // Saving first makes the project file on disk match the IDE's in-memory state before
            // it is read and rewritten.
            SaveSolution();

            ArrayList references = Utilities.GetReferenceList(project);
            string newReference = Path.GetFileNameWithoutExtension(fileName);
            foreach (object sRef in references)
            {
                // A single match on the base name is enough to skip the whole rewrite and return
                // the project unchanged.
                if (Utilities.CompareOBDELIXStrings(Path.GetFileNameWithoutExtension((string)sRef),
                    newReference))
                {
                    exists = true;
                    break;
                }
            }
            if (!exists)
            {
                // output keeps the full path for HintPath or RelativePath, and fileName is cut
                // down to the bare file name for Include. For a path ending in
                // Interops\Interop.SHDocVw.dll, Include gets Interop.SHDocVw.dll and HintPath the
                // full path.
                string output = fileName;
                string reference = string.Empty;
                fileName = Path.GetFileName(fileName);

                // The IDE version decides below which C++ reference format is written.
                string vsVersion = ((_DTE)application).RegistryRoot;
                vsVersion = Path.GetFileName(vsVersion);

                // idx stays 0 for project kinds the switch does not handle. The write needs idx >
                // 0, so such projects are left untouched.
                int idx = 0;

                FileStream projFile = null;
                StreamReader projData = null;
                string templateData = string.Empty;

                try
                {
                    // Read-only open of the project file. The reader and stream are closed in
                    // finally before the file is opened again for writing.
                    projFile = new FileStream(project.FileName, FileMode.Open, FileAccess.Read);
                    // The file is read and later written back with Encoding.Default, so the system
                    // code page is kept on both sides.
                    projData = new StreamReader(projFile, Encoding.Default);
                    templateData = projData.ReadToEnd();
                }
                finally
                {
                    if (projData != null)
                        projData.Close();
                    if (projFile != null)
                        projFile.Close();
                }

                // An empty project file leaves everything unchanged and returns the same Project
                // instance.
                if (templateData.Length > 0)
                {

                    // A string switch compares ordinally and case-sensitively, so project.Kind has
                    // to match these literals exactly, uppercase hex included.
                    switch (project.Kind)
                    {
                        case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}":
                        case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}":
                        case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}":
                            // C#, VB and J# project files share one MSBuild reference layout.
                            // HintPath holds the full source path, and Private maps to copyLocal.
                            reference = "<Reference Include=\"" + fileName + "\" >\r\n";
                            reference += "      <HintPath>" + output + "</HintPath>\r\n";
                            // copyLocal maps to the MSBuild Private element: True copies the
                            // assembly to the build output, False leaves it referenced in place.
                            if (copyLocal)
                                reference += "      <Private>True</Private>\r\n";
                        else
                                reference += "      <Private>False</Private>\r\n";
                            // The trailing spaces after the closing tag keep the indentation of
                            // the existing reference that follows the insertion point.
                            reference += "    </Reference>\r\n    ";
                            // The new reference is inserted just before the first existing
                            // <Reference Include=. If the project has no reference at all, idx
                            // stays -1 and the file is left alone. A match at position 0 is also
                            // skipped.
                            idx = templateData.IndexOf("<Reference Include=");
                            break;
                        case "{656346D9-4656-40DA-A068-22D5425D4639}":
                            // Oxygene references also carry Name and AssemblyName elements, and
                            // the file name is written without its extension in Include.
                            reference = "<Reference Include=\"" + Path.GetFileNameWithoutExtension(fileName) + "\" >\r\n";
                            // Name holds the base name and AssemblyName the full file name, for
                            // example Interop.MSHTML and Interop.MSHTML.dll.
                            reference += "      <Name>" + Path.GetFileNameWithoutExtension(fileName) + "</Name>\r\n";
                            reference += "      <AssemblyName>" + fileName + "</AssemblyName>\r\n";
                            if (copyLocal)
                            {
                                reference += "      <Private>True</Private>\r\n";
                            }
                            else
                            {
                                reference += "      <Private>False</Private>\r\n";
                            };
                            // In this layout HintPath comes last, after Private.
                            reference += "      <HintPath>" + output + "</HintPath>\r\n";
                            reference += "    </Reference>\r\n    ";
                            idx = templateData.IndexOf("<Reference Include=");
                            break;
                        case "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}":
                            // From 10.0 on, C++ projects are MSBuild based and take a <Reference>
                            // element. Older ones take an <AssemblyReference> element with
                            // RelativePath instead.
                            if ((Utilities.CompareOBDELIXStrings(vsVersion, "10.0")) ||
                                    (Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                                    (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                                    (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                            {
                                // For MSBuild C++ projects, copyLocal controls
                                // CopyLocalSatelliteAssemblies rather than Private.
                                reference = "<Reference Include=\"" + Path.GetFileNameWithoutExtension(fileName) + "\">\r\n";
                                reference += "<HintPath>" + output + "</HintPath>\r\n";

                                if (copyLocal)
                                    reference += "<CopyLocalSatelliteAssemblies>true</CopyLocalSatelliteAssemblies>\r\n";
                                else
                                    reference += "<CopyLocalSatelliteAssemblies>false</CopyLocalSatelliteAssemblies>\r\n";

                                // ReferenceOutputAssembly is written as true whatever copyLocal
                                // says.
                                reference += "<ReferenceOutputAssembly>true</ReferenceOutputAssembly>\r\n";
                                reference += "</Reference>\r\n";
                                idx = templateData.IndexOf("<Reference Include=");
                            }
                            else
                            {
                                // RelativePath receives the full path held in output, not a path
                                // relative to the project.
                                reference = "<AssemblyReference\r\n";
                                reference += "\t\t\tRelativePath=\"" + output + "\"\r\n";
                                reference += "\t\t\tAssemblyName=\"" + Path.GetFileNameWithoutExtension(fileName) + "\"\r\n";
                                reference += "\t\t/>\r\n\t";
                                // Old-format insertion goes before the first AssemblyReference.
                                // Without one, idx is -1 and nothing is written.
                                idx = templateData.IndexOf("<AssemblyReference");
                            }
                            break;
                    };

                    // -1 (no match) and 0 (match at the very start) both skip the rewrite and
                    // return the original project.
                    if (idx > 0)
                    {
                        StreamWriter projOut = null;
                        // The path is kept in a local, because the file is reopened and re-added
                        // by name after the Project object has left the solution.
                        string prjFileName = project.FileName;
                        // The project is removed from the solution before its file is truncated
                        // and rewritten. It is re-added in the finally block even if the write
                        // fails, and the returned Project is that new instance, so callers must
                        // use the return value.
                        try
                        {
                            ((_Solution)((_DTE)application).Solution).Remove(project);

                            // Truncate empties the existing file, so the full text with the
                            // reference inserted replaces its old content.
                            projFile = new FileStream(prjFileName, FileMode.Truncate, FileAccess.ReadWrite);
                            projOut = new StreamWriter(projFile, Encoding.Default);
                            // Insert places the reference text directly in front of the matched
                            // element, keeping all other text as it was read.
                            projOut.Write(templateData.Insert(idx, reference));
                            projOut.Flush();
                        }
                        finally
                        {
                            if (projOut != null)
                                projOut.Close();
                            if (projFile != null)
                                projFile.Close();
                            // AddFromFile with false adds the project to the open solution instead
                            // of replacing the solution; this new Project becomes the return
                            // value.
                            project = ((_Solution)((_DTE)application).Solution).AddFromFile(prjFileName, false);
                        }
                    }
                }
            }
            return project;
        }
        /// <summary>
        /// Makes sure the project references the library it needs. With checkDeployment it only
        /// adds ObroVik.Deployment. Otherwise it adds ObroVik.IE and, if checkInterops is set,
        /// the two interop assemblies; System.Windows.Forms is added in both cases. Returns true
        /// once the references were handled through the automation model. If that throws, the
        /// project file is reread to decide; a missing reference outside deployment mode shows a
        /// warning but still returns true. It returns false only when the References property is
        /// null.
        /// </summary>
        private bool CheckReferences(Project project, bool checkInterops, bool checkDeployment)
        {
            bool errorFounded = false;
            object project_object = null;
            ArrayList assemblies = null;
            // One flag per dependency the wizard checks for; the same flags are filled by the
            // late-bound scan or by the file-based fallback.
            bool ref_IE = false,
                ref_mshtml = false,
                ref_shdocvw = false,
                ref_deploy = false,
                ref_winforms = false;
            try
            {
                // project.Object is the language-specific project object, and its References
                // collection is reached by name.
                object prj_object = project.Object;
                // The References collection is reached by late binding, because project.Object
                // differs between language services.
                project_object = prj_object.GetType().InvokeMember("References", System.Reflection.BindingFlags.GetProperty, null, prj_object, null);
                // A null References property skips the rest of the block and ends at the final
                // return false.
                if (project_object != null)
                {
                    object referenceObject = null;
                    string refName;
                    // GetEnumerator is invoked by reflection, so any References object that
                    // exposes it works without a typed interface.
                    IEnumerator enumerator = project_object.GetType().InvokeMember("GetEnumerator", System.Reflection.BindingFlags.InvokeMethod, null, project_object, null) as System.Collections.IEnumerator;
                    while (enumerator.MoveNext())
                    {
                        referenceObject = enumerator.Current;
                        if (referenceObject != null)
                        {
                            // Name is read late-bound as well. A reference without it throws into
                            // the catch, which switches to the file-based check.
                            refName = (string)referenceObject.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, referenceObject, null);
                            // The checks run in an if/else chain, so each reference sets at most
                            // one flag. Order matters: "ObroVik.IE" is tested before the other
                            // names, so a reference whose name contains it is never counted as
                            // anything else.
                            if (Utilities.IndexOfOBDELIXString(refName, "ObroVik.IE") != -1)
                                ref_IE = true;
                            else if (Utilities.IndexOfOBDELIXString(refName, "ObroVik.Deployment") != -1)
                                ref_deploy = true;
                            else if (Utilities.IndexOfOBDELIXString(refName, "MSHTML") != -1)
                                ref_mshtml = true;
                            else if (Utilities.IndexOfOBDELIXString(refName, "SHDocVw") != -1)
                                ref_shdocvw = true;
                            else if (Utilities.IndexOfOBDELIXString(refName, "System.Windows.Forms") != -1)
                                ref_winforms = true;
                        }
                    }

                    string newRef;
                    // Deployment mode looks only at ObroVik.Deployment; System.Windows.Forms is
                    // still handled after this block.
                    if (checkDeployment)
                    {
                        if (!ref_deploy)
                        {
                            newRef = Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "ObroVik.Deployment.dll");
                            // A missing library file is skipped without an error, and the method
                            // still returns true below.
                            if (File.Exists(newRef))
                            {
                                // Add returns the new reference object. CopyLocal is set to false
                                // on it, so the library is not copied into the build output.
                                object refObject = project_object.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, project_object, new object[] { newRef });
                                refObject.GetType().InvokeMember("CopyLocal", System.Reflection.BindingFlags.SetProperty, null, refObject, new object[] { false });
                                // The SpecificVersion property is only set outside C++ projects.
                                // The kind GUID compared here is the one the switch in Execute
                                // routes to C++.
                                if (!Utilities.CompareOBDELIXStrings(project.Kind, "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}"))
                                    refObject.GetType().InvokeMember("SpecificVersion", System.Reflection.BindingFlags.SetProperty, null, refObject, new object[] { false });
                            };
                        }
                    }
                    else
                    {
                        if (!ref_IE)
                        {
                            // ObroVik.IE.dll is taken from the product bin directory, the same
                            // folder ProcessTemplate writes into HintPath for new projects.
                            newRef = Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "ObroVik.IE.dll");
                            if (File.Exists(newRef))
                            {
                                object refObject = project_object.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, project_object, new object[] { newRef });
                                refObject.GetType().InvokeMember("CopyLocal", System.Reflection.BindingFlags.SetProperty, null, refObject, new object[] { false });
                                if (!Utilities.CompareOBDELIXStrings(project.Kind, "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}"))
                                    refObject.GetType().InvokeMember("SpecificVersion", System.Reflection.BindingFlags.SetProperty, null, refObject, new object[] { false });
                            };
                        }
                        // Interops come from an Interop Assemblies folder beside the product bin
                        // directory. Unlike the ObroVik libraries, no CopyLocal or SpecificVersion
                        // is set on them.
                        if ((!ref_mshtml) && (checkInterops))
                        {
                            newRef = Path.GetFullPath(Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "..\\Interop Assemblies"));
                            newRef = Path.Combine(newRef, "Microsoft.MSHTML.dll");
                            if (File.Exists(newRef))
                                project_object.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, project_object, new object[] { newRef });
                        }
                        if ((!ref_shdocvw) && (checkInterops))
                        {
                            newRef = Path.GetFullPath(Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "..\\Interop Assemblies"));
                            newRef = Path.Combine(newRef, "Interop.SHDocVw.dll");
                            if (File.Exists(newRef))
                                project_object.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, project_object, new object[] { newRef });
                        }
                    };

                    // Added by assembly name alone, with no path, in both modes.
                    if (!ref_winforms)
                        project_object.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, project_object, new object[] { "System.Windows.Forms.dll" });

                    // true means the automation calls completed. It does not confirm that every
                    // optional file existed and was added.
                    return true;
                }
            }
            catch
            {
                // Any late-binding failure, even one partway through adding, switches to the
                // file-based check below.
                errorFounded = true;
            }
            // Fallback after a late-binding failure. It saves first so the project file reflects
            // what got added, then reads the reference list from the file.
            if (errorFounded)
            {
                SaveSolution();
                // References are re-read from the saved project file, so additions that succeeded
                // before the failure are counted.
                assemblies = Utilities.GetReferenceList(project);
                foreach (object sRef in assemblies)
                {
                    // Same precedence as the late-bound scan, applied to the base file names of
                    // the listed references.
                    if (Utilities.IndexOfOBDELIXString(Path.GetFileNameWithoutExtension((string)sRef), "ObroVik.IE") != -1)
                        ref_IE = true;
                    else if (Utilities.IndexOfOBDELIXString(Path.GetFileNameWithoutExtension((string)sRef), "ObroVik.Deployment") != -1)
                        ref_deploy = true;
                    else if (Utilities.IndexOfOBDELIXString(Path.GetFileNameWithoutExtension((string)sRef), "MSHTML") != -1)
                        ref_mshtml = true;
                    else if (Utilities.IndexOfOBDELIXString(Path.GetFileNameWithoutExtension((string)sRef), "SHDocVw") != -1)
                        ref_shdocvw = true;
                    else if (Utilities.IndexOfOBDELIXString(Path.GetFileNameWithoutExtension((string)sRef), "System.Windows.Forms") != -1)
                        ref_winforms = true;
                }
                // In deployment mode the answer is just whether the deployment library is
                // referenced, and no message is shown.
                if (checkDeployment)
                {
                    return ref_deploy;
                }
                else if ((ref_IE) && (ref_winforms) && ((ref_mshtml && ref_shdocvw) || (!checkInterops)))
                {
                    // With checkInterops false, ObroVik.IE plus System.Windows.Forms is enough;
                    // with it true, both interops must also be present.
                    return true;
                }
                else
                {
                    // The text names the interop libraries only when they were requested.
                    if (checkInterops)
                    {
                        string fmtMessage = "Some references were not be added to the project due to an unexpected error. " +
                            "Please add 'ObroVik.IE.dll', 'Microsoft.MSHTML.dll', 'Interop.SHDocVw.dll' " +
                            "and 'System.Windows.Forms.dll' assemblies via 'Add Reference' dialog.";
                        MessageBox.Show(fmtMessage, "ObroVik for Internet Explorer",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                    else
                    {
                        string fmtMessage = "Some references were not be added to the project due to an unexpected error. " +
                            "Please add 'ObroVik.IE.dll' and 'System.Windows.Forms.dll' assemblies via 'Add Reference' dialog.";
                        MessageBox.Show(fmtMessage, "ObroVik for Internet Explorer",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                    // Callers only test for false, so the item is still generated and the user
                    // completes the references by hand.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds one IE item to a C# project. The click-twice module skips the Loader check and only
        /// needs the deployment reference. Other items need the IE and interop references. Only the
        /// designer-capable items open in the designer after being added.
        /// </summary>
        private wizardResult AddItemToCSharpProject(string projectName, ProjectItems projectItems, string newItemLocation, string newItemName, string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot)
        {
            // customParams[0] specified template type
            Project project = null;
            string vsVersion = ((_DTE)application).RegistryRoot;
            vsVersion = Path.GetFileName(vsVersion);
            // customParams[0] names the item template. It is trimmed so spaces around the name in
            // the wizard file do not break the comparisons.
            string itemType = ((string)customParams[0]).Trim();
            // Click-twice modules skip the Loader check and need only the deployment reference.
            bool isClickTwice = Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IECLICKTWICEMODULEWIZ");

            project = projectItems.Parent as Project;
            if (!isClickTwice)
                if (!CheckProjectType(project))
                    return wizardResult.wizardResultFailure;

            // Interop references are always requested here. The third argument switches
            // CheckReferences to deployment-only mode for click-twice modules.
            if (!CheckReferences(project, true, isClickTwice))
                return wizardResult.wizardResultFailure;

            try
            {
                // Example: the new item "My Module.cs" gives the class name MyModule, while the
                // file on disk keeps the name My Module.cs.
                string itemFileName = NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));
                string item;

                // Each branch fills $RootNamespace$, $ClassGuid$ where the template has one, and
                // $ClassName$, writes the file and then adds it.
                if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEMODULEWIZ"))
                {
                    item = NewItemTemplates.MyIEModule_cs;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    // Each item gets a new GUID in uppercase hyphenated form, so every generated
                    // item carries its own class ID.
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    // The file is written before it is added. If AddProjectItem then fails, the
                    // file remains on disk.
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    // The file goes into the project's root collection even when newItemLocation
                    // names a subfolder.
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IETOOLBARWIZ"))
                {
                    item = NewItemTemplates.MyIEToolbar_cs;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEBARWIZ"))
                {
                    item = NewItemTemplates.MyIEBar_cs;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IESHAREDMEMORYWIZ"))
                {
                    // Shared-data items get no class GUID and open in the text view, because
                    // AddProjectItem is told they have no designer.
                    item = NewItemTemplates.SharedData_cs;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEADVANCEDBARWIZ"))
                {
                    item = NewItemTemplates.MyIEAdvancedBar_cs;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IECLICKTWICEMODULEWIZ"))
                {
                    // The click-twice template gets no class GUID.
                    item = NewItemTemplates.MyIEClickTwiceModule_cs;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                };
            }
            catch (Exception ex)
            {
                // Template or file errors are reported here and fall through to Failure.
                OBDELIXExceptionManager.ShowError(this, ex);
            }
            // Also reached when itemType matches none of the six names; in that case no file is
            // written and no message is shown.
            return wizardResult.wizardResultFailure;
        }
        /// <summary>
        /// VB counterpart of the C# handler. VB templates get no $RootNamespace$ replacement, the
        /// shared-data item does get a class GUID, and the Loader check runs on the collection's
        /// ContainingProject.
        /// </summary>
        private wizardResult AddItemToVBProject(string projectName, ProjectItems projectItems, string newItemLocation, string newItemName, string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot)
        {
            // customParams[0] specified template type
            Project project = null;
            string vsVersion = ((_DTE)application).RegistryRoot;
            vsVersion = Path.GetFileName(vsVersion);
            string itemType = ((string)customParams[0]).Trim();
            // Same test as in the C# handler; it switches off the Loader check and selects
            // deployment-only references.
            bool isClickTwice = Utilities.CompareOBDELIXStrings(itemType,"WIZARD_NAME = IECLICKTWICEMODULEWIZ");

            // The project comes from projectItems.Parent, so this relies on Execute having reset
            // projectItems to the project root.
            project = projectItems.Parent as Project;
            if (!isClickTwice)
                if (!CheckProjectType(projectItems.ContainingProject))
                    return wizardResult.wizardResultFailure;

            // As in C#, interops are requested unless this is a click-twice module.
            if (!CheckReferences(project, true, isClickTwice))
                return wizardResult.wizardResultFailure;

            try
            {
                // Same normalisation as in C#: file name without extension, symbols replaced,
                // spaced words joined.
                string itemFileName = NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));
                string item;

                if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEMODULEWIZ"))
                {
                    // No namespace placeholder is filled for VB items; the template supplies
                    // whatever namespace it needs.
                    item = NewItemTemplates.MyIEModule_vb;
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IETOOLBARWIZ"))
                {
                    item = NewItemTemplates.MyIEToolbar_vb;
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEBARWIZ"))
                {
                    item = NewItemTemplates.MyIEBar_vb;
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IESHAREDMEMORYWIZ"))
                {
                    item = NewItemTemplates.SharedData_vb;
                    // Unlike the C# shared-data template, the VB one receives a fresh class GUID.
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEADVANCEDBARWIZ"))
                {
                    item = NewItemTemplates.MyIEAdvancedBar_vb;
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IECLICKTWICEMODULEWIZ"))
                {
                    // The VB click-twice template takes only the class name.
                    item = NewItemTemplates.MyIEClickTwiceModule_vb;
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                };
            }
            catch (Exception ex)
            {
                OBDELIXExceptionManager.ShowError(this, ex);
            }
            // Reached on an error or when itemType matches no template name.
            return wizardResult.wizardResultFailure;
        }
        /// <summary>
        /// C++ counterpart. Every item produces a .cpp and a .h written side by side and added
        /// through AddVCProjectItem. The component and designSupport flags passed there decide the
        /// header's file type and whether it opens in the designer. The handler takes no runSilent
        /// argument.
        /// </summary>
        private wizardResult AddItemToCppProject(string projectName, ProjectItems projectItems, string newItemLocation, string newItemName, string productInstallDirectory, object[] customParams, string sdkRoot)
        {
            // customParams[0] specified template type
            Project project = null;
            string vsVersion = ((_DTE)application).RegistryRoot;
            vsVersion = Path.GetFileName(vsVersion);
            string itemType = ((string)customParams[0]).Trim();
            bool isClickTwice = Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IECLICKTWICEMODULEWIZ");

            // The project comes from the Parent cast, as in the C# handler; the Loader check below
            // also uses this project.
            project = projectItems.Parent as Project;
            if (!isClickTwice)
                if (!CheckProjectType(project))
                    return wizardResult.wizardResultFailure;

            // C++ projects go through the same reference check; for them CheckReferences skips
            // setting SpecificVersion.
            if (!CheckReferences(project, true, isClickTwice))
                return wizardResult.wizardResultFailure;

            try
            {
                // itemFileName is the normalised class name. justFileName keeps the raw name for
                // the .h and .cpp files, so "my bar" gives class MyBar in my bar.h.
                string itemFileName =NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));
                // Raw file name for the .h and .cpp, which may contain spaces the class name
                // lacks.
                string justFileName = Path.GetFileNameWithoutExtension(newItemName);
                string item;

                // Module items pass component true and designSupport true.
                if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEMODULEWIZ"))
                {
                    // Create *.cpp
                    item = NewItemTemplates.MyIEModule_cpp;
                    // The namespace is computed separately for the .cpp and the .h; both calls
                    // give the same result for the same project.
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, justFileName + ".cpp"), item);
                    // Create *.h
                    item = NewItemTemplates.MyIEModule_h;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    // Only the header template receives the class GUID.
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    // Both files have to be on disk before AddVCProjectItem runs, because it adds
                    // them by path.
                    Utilities.SaveItem(Path.Combine(newItemLocation, justFileName + ".h"), item);
                    // Add
                    return AddVCProjectItem(Path.Combine(newItemLocation, justFileName + ".h"),
                        Path.Combine(newItemLocation, justFileName + ".cpp"),
                        project.ProjectItems, vsVersion, true, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IETOOLBARWIZ"))
                {
                    // Create *.cpp
                    item = NewItemTemplates.MyIEToolbar_cpp;
                    // Toolbar items pass component false with designer support, so on versions
                    // before 10 the header is given the non-component file type.
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, justFileName + ".cpp"), item);
                    // Create *.h
                    item = NewItemTemplates.MyIEToolbar_h;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, justFileName + ".h"), item);
                    // Add
                    return AddVCProjectItem(Path.Combine(newItemLocation, justFileName + ".h"),
                        Path.Combine(newItemLocation, justFileName + ".cpp"),
                        project.ProjectItems, vsVersion, false, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEBARWIZ"))
                {
                    // Create *.cpp
                    item = NewItemTemplates.MyIEBar_cpp;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, justFileName + ".cpp"), item);
                    // Create *.h
                    item = NewItemTemplates.MyIEBar_h;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, justFileName + ".h"), item);
                    // Add
                    return AddVCProjectItem(Path.Combine(newItemLocation, justFileName + ".h"),
                        Path.Combine(newItemLocation, justFileName + ".cpp"),
                        project.ProjectItems, vsVersion, false, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IESHAREDMEMORYWIZ"))
                {
                    // Create *.cpp
                    item = NewItemTemplates.SharedData_cpp;
                    // Shared-data items pass false for both flags, so they are added and opened in
                    // the text view with no file-type change.
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, justFileName + ".cpp"), item);
                    // Create *.h
                    item = NewItemTemplates.SharedData_h;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, justFileName + ".h"), item);
                    // Add
                    return AddVCProjectItem(Path.Combine(newItemLocation, justFileName + ".h"),
                        Path.Combine(newItemLocation, justFileName + ".cpp"),
                        project.ProjectItems, vsVersion, false, false);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEADVANCEDBARWIZ"))
                {
                    // Create *.cpp
                    item = NewItemTemplates.MyIEAdvancedBar_cpp;
                    // Advanced bars follow the toolbar pattern: component false, designer support
                    // on.
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, justFileName + ".cpp"), item);
                    // Create *.h
                    item = NewItemTemplates.MyIEAdvancedBar_h;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, justFileName + ".h"), item);
                    // Add
                    return AddVCProjectItem(Path.Combine(newItemLocation, justFileName + ".h"),
                        Path.Combine(newItemLocation, justFileName + ".cpp"),
                        project.ProjectItems, vsVersion, false, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IECLICKTWICEMODULEWIZ"))
                {
                    // Create *.cpp
                    item = NewItemTemplates.MyIEClickTwiceModule_cpp;
                    // Click-twice items pass true for both flags like modules, but neither of
                    // their files gets a class GUID.
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, justFileName + ".cpp"), item);
                    // Create *.h
                    item = NewItemTemplates.MyIEClickTwiceModule_h;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, justFileName + ".h"), item);
                    // Add
                    return AddVCProjectItem(Path.Combine(newItemLocation, justFileName + ".h"),
                        Path.Combine(newItemLocation, justFileName + ".cpp"),
                        project.ProjectItems, vsVersion, true, true);
                };
            }
            catch (Exception ex)
            {
                OBDELIXExceptionManager.ShowError(this, ex);
            }
            // Reached on an error or when itemType matches no template name.
            return wizardResult.wizardResultFailure;
        }
        /// <summary>
        /// J# counterpart of the C# handler using the _js templates. It fills $RootNamespace$ as C#
        /// does and runs the Loader check on the collection's ContainingProject.
        /// </summary>
        private wizardResult AddItemToJSharpProject(string projectName, ProjectItems projectItems, string newItemLocation, string newItemName, string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot)
        {
            // customParams[0] specified template type
            Project project = null;
            string vsVersion = ((_DTE)application).RegistryRoot;
            vsVersion = Path.GetFileName(vsVersion);
            string itemType = ((string)customParams[0]).Trim();
            bool isClickTwice = Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IECLICKTWICEMODULEWIZ");

            project = projectItems.Parent as Project;
            if (!isClickTwice)
                if (!CheckProjectType(projectItems.ContainingProject))
                    return wizardResult.wizardResultFailure;

            if (!CheckReferences(project, true, isClickTwice))
                return wizardResult.wizardResultFailure;

            try
            {
                string itemFileName = NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));
                string item;

                if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEMODULEWIZ"))
                {
                    // J# items use the same placeholder set as C#; only the template text differs.
                    item = NewItemTemplates.MyIEModule_js;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IETOOLBARWIZ"))
                {
                    item = NewItemTemplates.MyIEToolbar_js;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEBARWIZ"))
                {
                    item = NewItemTemplates.MyIEBar_js;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IESHAREDMEMORYWIZ"))
                {
                    item = NewItemTemplates.SharedData_js;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, false);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEADVANCEDBARWIZ"))
                {
                    item = NewItemTemplates.MyIEAdvancedBar_js;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IECLICKTWICEMODULEWIZ"))
                {
                    item = NewItemTemplates.MyIEClickTwiceModule_js;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddProjectItem(Path.Combine(newItemLocation, newItemName), project.ProjectItems, true);
                };
            }
            catch (Exception ex)
            {
                OBDELIXExceptionManager.ShowError(this, ex);
            }
            return wizardResult.wizardResultFailure;
        }
        /// <summary>
        /// Oxygene counterpart. It differs from C# by adding through AddChromeProjectItem into the
        /// projectItems argument instead of project.ProjectItems, and by not saving the project
        /// file itself.
        /// </summary>
        private wizardResult AddItemToChromeProject(string projectName, ProjectItems projectItems, string newItemLocation, string newItemName, string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot)
        {
            // customParams[0] specified template type
            Project project = null;
            string vsVersion = ((_DTE)application).RegistryRoot;
            vsVersion = Path.GetFileName(vsVersion);
            string itemType = ((string)customParams[0]).Trim();
            bool isClickTwice = Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IECLICKTWICEMODULEWIZ");

            project = projectItems.Parent as Project;
            if (!isClickTwice)
                if (!CheckProjectType(projectItems.ContainingProject))
                    return wizardResult.wizardResultFailure;

            if (!CheckReferences(project, true, isClickTwice))
                return wizardResult.wizardResultFailure;

            try
            {
                string itemFileName = NormalizeItemName(Path.GetFileNameWithoutExtension(newItemName));
                string item;

                if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEMODULEWIZ"))
                {
                    item = NewItemTemplates.MyIEModule_pas;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    // Uses the handler's projectItems argument, which Execute already pointed at
                    // the project root when the project name matched.
                    return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), projectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IETOOLBARWIZ"))
                {
                    item = NewItemTemplates.MyIEToolbar_pas;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), projectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEBARWIZ"))
                {
                    item = NewItemTemplates.MyIEBar_pas;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), projectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IESHAREDMEMORYWIZ"))
                {
                    item = NewItemTemplates.SharedData_pas;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    // Shared-data Oxygene items open in the text view.
                    return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), projectItems, false);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IEADVANCEDBARWIZ"))
                {
                    item = NewItemTemplates.MyIEAdvancedBar_pas;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), projectItems, true);
                }
                else if (Utilities.CompareOBDELIXStrings(itemType, "WIZARD_NAME = IECLICKTWICEMODULEWIZ"))
                {
                    item = NewItemTemplates.MyIEClickTwiceModule_pas;
                    item = item.Replace("$RootNamespace$", GetProjectNamespace(projectName, project));
                    item = item.Replace("$ClassName$", itemFileName);
                    Utilities.SaveItem(Path.Combine(newItemLocation, newItemName), item);
                    return AddChromeProjectItem(Path.Combine(newItemLocation, newItemName), projectItems, true);
                };
            }
            catch (Exception ex)
            {
                OBDELIXExceptionManager.ShowError(this, ex);
            }
            return wizardResult.wizardResultFailure;
        }
        /// <summary>
        /// Adds the file, opens it in the designer or the text view, and saves the project file. A
        /// failure is reported and returns Failure.
        /// </summary>
        private wizardResult AddProjectItem(string fileName, ProjectItems projectItems,bool supportDesigner)
        {
            try
            {
                // AddFromFile adds the already written file by its path; the handlers save it to
                // disk before calling.
                ProjectItem neItem = projectItems.AddFromFile(fileName);

                if (supportDesigner)
                    neItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                else
                    neItem.Open(EnvDTE.Constants.vsViewKindTextView).Activate();

                // The project is saved to its own FullName, so the new item entry reaches the
                // project file at once.
                projectItems.ContainingProject.Save(projectItems.ContainingProject.FullName);

                return wizardResult.wizardResultSuccess;
            }
            catch (Exception ex)
            {
                // Errors from adding, opening or saving are reported, and Failure is returned even
                // when the file was already added.
                OBDELIXExceptionManager.ShowError(this, ex);
            }
            return wizardResult.wizardResultFailure;
        }
        /// <summary>
        /// Same as AddProjectItem but without the explicit project save.
        /// </summary>
        private wizardResult AddChromeProjectItem(string fileName, ProjectItems projectItems, bool supportDesigner)
        {
            try
            {
                // Same add-and-open sequence as AddProjectItem; saving the project is left to the
                // IDE.
                ProjectItem neItem = projectItems.AddFromFile(fileName);

                if (supportDesigner)
                    neItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                else
                    neItem.Open(EnvDTE.Constants.vsViewKindTextView).Activate();

                return wizardResult.wizardResultSuccess;
            }
            catch (Exception ex)
            {
                OBDELIXExceptionManager.ShowError(this, ex);
            }
            return wizardResult.wizardResultFailure;
        }

        private string GetVSVersion()
        {
            // RegistryRoot ends in the version segment, and its file-name part is returned as is,
            // for example "14.0".
            string vsVersion = ((_DTE)application).RegistryRoot;
            return Path.GetFileName(vsVersion);
        }

        /// <summary>
        /// Takes the major part of RegistryRoot's last segment, so "12.0" gives 12. Any parse
        /// failure yields 8.
        /// </summary>
        private int GetMajorVSVersion()
        {
            try
            {
                string vsVersion = GetVSVersion();
                // Split always yields at least one element, so "12.0" gives "12" and "0", and the
                // first part is the major number.
                string[] versinfos = vsVersion.Split(new char[] { '.' });
                if (versinfos.Length > 0)
                {
                    // "7.1" gives 7 the same way; non-numeric text makes Convert.ToInt32 throw,
                    // which lands in the catch.
                    return Convert.ToInt32(versinfos[0]);
                }
            }
            catch (Exception)
            {
            }

            return 8;
        }

        /// <summary>
        /// Adds a C++ header and source to the project. With designer support on version 7 or
        /// later, the header's file type is set so the designer can open it, through the API that
        /// each version offers. The .cpp is optional and is skipped when empty or null. The project
        /// is saved through late binding at the end.
        /// </summary>
        private wizardResult AddVCProjectItem(string fileNameH, string fileNameCpp, ProjectItems projectItems, string vsVersion, bool component, bool designSupport)
        {
            try
            {
                ProjectItem projectItem;
                object projectItemObj;
                Type projectItemType;

                object projObject;
                Type projType;

                // Each GetMajorVSVersion call re-reads RegistryRoot and parses it again. Below
                // major 7, or without designSupport, the else branch adds both files and opens the
                // header as text.
                if ((GetMajorVSVersion() >= 7) && designSupport)
                {
                    // The .cpp is added first and the header last, so projectItem refers to the
                    // header when its file type is set and the designer is opened.
                    if ((fileNameCpp != string.Empty) && (fileNameCpp != null))
                        projectItem = projectItems.AddFromFile(fileNameCpp);

                    projectItem = projectItems.AddFromFile(fileNameH);

                    // Before 10.0 the FileType property takes 1 for components and 4 for a plain
                    // header. From 10.0 on it is always 1. On 12.0 and later, only the
                    // SetFileTypeAsync method exists, and it is found via reflection.
                    if (GetMajorVSVersion() < 10)
                    {
                        // Late-bound set of the FileType property on the VC file object, using the
                        // values named in the inline comments.
                        if (component)
                            projectItem.Object.GetType().InvokeMember("FileType",
                                System.Reflection.BindingFlags.SetProperty,
                                null,
                                projectItem.Object,
                                new object[] { 1 /*VCCLCompilerTool*/ });
                        else
                            projectItem.Object.GetType().InvokeMember("FileType",
                                System.Reflection.BindingFlags.SetProperty,
                                null,
                                projectItem.Object,
                                new object[] { 4 /*VCMidlTool - it is a header file*/ });
                    }
                    else if ((GetMajorVSVersion() == 10) || ((GetMajorVSVersion() == 11)))
                    {
                        projectItemObj = projectItem.Object;
                        projectItemType = projectItemObj.GetType();
                        // GetProperty returns null when the object has no FileType property, and
                        // the set is then skipped without error.
                        PropertyInfo projectItemProperty = projectItemType.GetProperty("FileType");

                        if (projectItemProperty != null)
                        {
                            projectItemProperty.SetValue(projectItemObj, 1, null);
                        }
                    }
                    else if (GetMajorVSVersion() >= 12)
                    {
                        projectItemObj = projectItem.Object;
                        projectItemType = projectItemObj.GetType();
                        // Searches public and non-public instance methods for SetFileTypeAsync; if
                        // none exists the header keeps its default type.
                        MethodInfo fileTypeMethod = projectItemType.GetMethod("SetFileTypeAsync", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                        if (fileTypeMethod != null)
                        {
                            // Invoked with the single argument 1; its return value is neither
                            // awaited nor inspected.
                            fileTypeMethod.Invoke(projectItemObj, new object[] { 1 });
                        }
                    }
                    
                    // The header, not the .cpp, is the file opened in the designer.
                    projectItem.Open(EnvDTE.Constants.vsViewKindDesigner).Activate();
                }
                else
                {
                    if ((fileNameCpp != string.Empty) && (fileNameCpp != null))
                        projectItem = projectItems.AddFromFile(fileNameCpp);

                    projectItem = projectItems.AddFromFile(fileNameH);
                    projectItem.Open(EnvDTE.Constants.vsViewKindTextView).Activate();
                }
                projObject = projectItems.ContainingProject.Object;

                projType = projObject.GetType();
                projType.InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, projObject, null);
                return wizardResult.wizardResultSuccess;
            }
            catch (Exception ex)
            {
                // Failures in adding, typing, opening or saving are reported and return Failure;
                // files already added stay in the project.
                OBDELIXExceptionManager.ShowError(this, ex);
            }
            return wizardResult.wizardResultFailure;
        }
        /// <summary>
        /// A language counts as installed if its project or item template folder exists, or if its
        /// registry key has subkeys. That last rule is not applied to J#, which needs one of the
        /// folders.
        /// </summary>
        private bool IsLanguageInstalled(string vsVersion, string language)
        {
            // Reads the key Software\Microsoft\VisualStudio\<version>\Projects\<language GUID>
            // under the LocalMachine root. A missing key falls through to false.
            using (OBDELIXRegistry obdelixKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\" + language, false))
            {
                if (obdelixKey.CurrentKey != null)
                {
                    string projTemplatesDir = (string)(obdelixKey.CurrentKey.GetValue("ProjectTemplatesDir", string.Empty));
                    // Directory.Exists is false for an empty string, so an absent
                    // ProjectTemplatesDir value just moves on to the next test.
                    if (Directory.Exists(projTemplatesDir))
                        return true;

                    projTemplatesDir = (string)(obdelixKey.CurrentKey.GetValue("ItemTemplatesDir", string.Empty));
                    if (Directory.Exists(projTemplatesDir))
                        return true;

                    if ((obdelixKey.CurrentKey.SubKeyCount > 0) && (language != "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}"))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// C++ counts as installed only when its ProjectTemplatesDir value is non-empty and names
        /// an existing folder; registry errors give false.
        /// </summary>
        private bool IsVCInstalled(string vsVersion)
        {
            try
            {
                using (OBDELIXRegistry obdelixKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", false))
                {
                    if (obdelixKey.CurrentKey != null)
                    {
                        string projTemplatesDir = (string)(obdelixKey.CurrentKey.GetValue("ProjectTemplatesDir", string.Empty));
                        if ((projTemplatesDir != string.Empty) && Directory.Exists(projTemplatesDir))
                            return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Oxygene counts as installed only when the Package value of its project key equals one
        /// fixed package GUID. NewProject uses the result to enable the Oxygene choice.
        /// </summary>
        private bool IsChromeInstalled(string vsVersion)
        {
            try
            {
                using (OBDELIXRegistry obdelixKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\{656346D9-4656-40DA-A068-22D5425D4639}", false))
                {
                    if (obdelixKey.CurrentKey != null)
                    {
                        string oxygenePackage = (string)(obdelixKey.CurrentKey.GetValue("Package", string.Empty));
                        if (Utilities.CompareOBDELIXStrings(oxygenePackage, "{5133A728-E83E-4C0D-BCB9-AB02B9C172C0}"))
                            return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Reads a different project key and accepts any non-empty Package value; registry errors
        /// give false.
        /// </summary>
        private bool IsDeploymentAvailable(string vsVersion)
        {
            try
            {
                using (OBDELIXRegistry obdelixKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\{54435603-DBB4-11D2-8724-00A0C9A8B90C}", false))
                {
                    if (obdelixKey.CurrentKey != null)
                    {
                        string package = (string)(obdelixKey.CurrentKey.GetValue("Package", string.Empty));
                        if (!string.IsNullOrEmpty(package))
                            return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Reads the number after the last dot of the Excel, then Word, CurVer ProgID. Returns 9
        /// when neither key exists or on error.
        /// </summary>
        private int GetOfficeVersion()
        {
            try
            {
                string versionInfo;
                int dot;

                // Excel's CurVer is consulted first. Word is read only when Excel's key is missing
                // or its value has no dot.
                using (OBDELIXRegistry obdelixKey = OBDELIXRegistry.ClassesRoot.OpenKey("Excel.Application\\CurVer", false))
                {
                    if (obdelixKey.CurrentKey != null)
                    {
                        // A missing default value falls back to Excel.Application.9, which parses
                        // to 9.
                        versionInfo = obdelixKey.CurrentKey.GetValue("", "Excel.Application.9").ToString();
                        dot = versionInfo.LastIndexOf(".");
                        if (dot >= 0)
                        {
                            // Remove(0, dot + 1) keeps only the text after the last dot, so
                            // Excel.Application.9 becomes 9.
                            versionInfo = versionInfo.Remove(0, dot + 1);
                            // Non-numeric text makes Convert.ToInt32 throw; the catch reports it
                            // and the method returns 9.
                            return Convert.ToInt32(versionInfo);
                        }
                    }
                }

                using (OBDELIXRegistry obdelixKey = OBDELIXRegistry.ClassesRoot.OpenKey("Word.Application\\CurVer", false))
                {
                    if (obdelixKey.CurrentKey != null)
                    {
                        versionInfo = obdelixKey.CurrentKey.GetValue("", "Word.Application.9").ToString();
                        dot = versionInfo.LastIndexOf(".");
                        if (dot >= 0)
                        {
                            versionInfo = versionInfo.Remove(0, dot + 1);
                            return Convert.ToInt32(versionInfo);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are reported to the user through the exception manager before the default
                // is returned.
                OBDELIXExceptionManager.ShowError(this, ex);
            }
            return 9;
        }
        /// <summary>
        /// Empty body, so calls to it write nothing.
        /// </summary>
        private void WriteToLog(string text)
        {
        }
        /// <summary>
        /// Returns the number after the last dot of the ProgID's CurVer value. Returns -1 when
        /// there is no value or no usable suffix, and 0 when the suffix is not numeric.
        /// </summary>
        private int GetAppVersion(string progID)
        {
            string clsid = string.Empty;
            using (OBDELIXRegistry progKey = OBDELIXRegistry.ClassesRoot.OpenKey(progID, false))
            {
                if (progKey.CurrentKey != null)
                {
                    using (OBDELIXRegistry verKey = OBDELIXRegistry.OpenSubKey(progKey, "CurVer", false))
                    {
                        if (verKey.CurrentKey != null)
                        {
                            // The default value of CurVer holds the current versioned ProgID; an
                            // absent value gives the empty string.
                            clsid = (string)(verKey.CurrentKey.GetValue(string.Empty, string.Empty));
                        }
                    }
                }
            }

            if (clsid != string.Empty)
            {
                int dot = clsid.LastIndexOf('.');
                // Example: a CurVer value of Word.Application.9 has its last dot right before the
                // 9 and yields 9.
                if (dot > 0)
                {
                    if (clsid.Length > (dot + 1))
                    {
                        // Substring takes everything after the last dot.
                        clsid = clsid.Substring(dot + 1, clsid.Length - (dot + 1));
                        int curVer = 0;
                        try
                        {
                            curVer = Convert.ToInt32(clsid);
                        }
                        catch
                        {
                        }
                        return curVer;
                    };
                };
            };

            return -1;
        }

        /// <summary>
        /// Writes Loader\adxloader.dll.manifest, replacing any existing file. The assemblyIdentity
        /// name gets a PublicKeyToken suffix when one can be read from &lt;assemblyName&gt;.snk in
        /// the project folder, for example "MyBar, PublicKeyToken=&lt;token&gt;". Errors are
        /// reported, not rethrown.
        /// </summary>
        private void CreateLoaderManifest(string loaderDir, string assemblyName, OBDELIXNewProjectType prjType)
        {
            XmlTextWriter xmlWriter = null;

            try
            {
                // The unsuffixed name is kept here because configFileName must stay
                // "<name>.dll.config" after assemblyName gets the token suffix.
                string progID = assemblyName;
                // Combining with ..\ points at the project folder above Loader, where the key file
                // is looked for.
                string projectFolder = Path.Combine(loaderDir, "..\\");
                string manifest = Path.Combine(loaderDir, "adxloader.dll.manifest");

                // The old manifest is deleted first, so the writer always starts a fresh file.
                if (File.Exists(manifest))
                    File.Delete(manifest);

                // UTF-8 with indentation. The document consists of a configuration element holding
                // assemblyIdentity and loaderSettings.
                xmlWriter = new XmlTextWriter(manifest, Encoding.UTF8);
                xmlWriter.Formatting = Formatting.Indented;

                xmlWriter.WriteStartDocument();

                xmlWriter.WriteStartElement("configuration");

                xmlWriter.WriteStartElement("assemblyIdentity");

                string token = Utilities.ExtractPublicKeyToken(Path.Combine(projectFolder, assemblyName + ".snk"));
                if (token != string.Empty)
                    assemblyName = assemblyName + ", PublicKeyToken=" + token;

                // Written after the optional token is appended, so the name attribute carries the
                // suffixed form.
                xmlWriter.WriteAttributeString("name", assemblyName);

                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("loaderSettings");
                // Fixed settings: a log file is generated and shadow copying is off for every
                // project type.
                xmlWriter.WriteAttributeString("generateLogFile", "true");
                xmlWriter.WriteAttributeString("shadowCopyEnabled", "false");
                // Only explorer bar projects get user privileges; every other type is written with
                // administrator.
                if (prjType == OBDELIXNewProjectType.IEBar)
                    xmlWriter.WriteAttributeString("privileges", "user");
                else
                    xmlWriter.WriteAttributeString("privileges", "administrator");
                xmlWriter.WriteAttributeString("configFileName", progID + ".dll.config");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                // Flush pushes buffered output before the writer is closed in finally.
                xmlWriter.Flush();
            }
            catch (Exception ex)
            {
                OBDELIXExceptionManager.ShowError(this, ex);
            }
            finally
            {
                // Close runs even after an error, so the manifest file is not left open.
                if (xmlWriter != null)
                    xmlWriter.Close();
            }
        }

        private void SaveLastLanguage(OBDELIXProjectLang language)
        {
            // Stores the choice per user under the CurrentUser root, so the next wizard run can
            // preselect it.
            using (OBDELIXRegistry obdelixKey = OBDELIXRegistry.CurrentUser.CreateKey(
                "SOFTWARE\\ObroVik\\User Settings\\ObroVik for Internet Explorer and .NET\\"))
            {
                if (obdelixKey.CurrentKey != null)
                {
                    // The enum is stored as its integer value, which GetLastLanguage casts back.
                    obdelixKey.CurrentKey.SetValue("LastLanguage", (int)language);
                }
            }
        }

        /// <summary>
        /// An absent value maps to 0 in the enum. A stored value is used only if that language is
        /// still enabled on the form.
        /// </summary>
        private OBDELIXProjectLang GetLastLanguage()
        {
            using (OBDELIXRegistry obdelixKey = OBDELIXRegistry.CurrentUser.OpenKey(
                "SOFTWARE\\ObroVik\\User Settings\\ObroVik for Internet Explorer and .NET\\", false))
            {
                if (obdelixKey.CurrentKey != null)
                {
                    // The stored object is unboxed to int, which requires a numeric registry
                    // value; a missing value gives the default 0.
                    return (OBDELIXProjectLang)((int)(obdelixKey.CurrentKey.GetValue("LastLanguage", 0)));
                }
            }
            // With no settings key at all, C# is suggested.
            return OBDELIXProjectLang.CSharp;
        }

        /// <summary>
        /// Shows the wizard dialog, prepares the folder, solution, key file and interops, then
        /// writes the chosen language's templates and adds the project. Without wizard_UI it
        /// returns Cancel at once. Note the parameter order: Execute passes productInstallDirectory
        /// as vsInstallDiretory and the assembly folder as assembliesFolder.
        /// </summary>
        private wizardResult NewProject(OBDELIXNewProjectType prjType, string newProjectName, string newProjectLocation, string vsInstallDiretory, bool exclusiveProject, string newSolutionName, bool runSilent, object[] customParams, string assembliesFolder, string sdkRoot)
        {
            // Default language, reassigned in whichever language branch runs.
            OBDELIXProjectLang prjLang = OBDELIXProjectLang.CSharp;
            string snkFileName = string.Empty;

            bool win7Installed = false,
                chromeInstalled = false;
            // Starting interop level, replaced by the dialog's choice once the dialog has closed.
            MinimumInteropsVersion interopVersion = MinimumInteropsVersion.IE6;

            #region Checking VS Version
            string vsVersion = ((_DTE)application).RegistryRoot;
            vsVersion = Path.GetFileName(vsVersion);

            string fluentBinDir = Utilities.GetOBDELIXProductBinDirectory();

            // Same sn.exe presence test as in CheckForPIAs; it decides whether a key pair can be
            // generated.
            win7Installed = File.Exists(Path.Combine(sdkRoot, "Bin\\sn.exe"));
            chromeInstalled = IsChromeInstalled(vsVersion);
            #endregion

            #region Create New Dialog Form
            // The form is built with the IDE version string, and its controls are configured below
            // before it is shown.
            OBDELIXWizUI wizForm = new OBDELIXWizUI(vsVersion);
            wizForm.ProjectType = prjType;
            // Titles and notes depend on the project type. Broker apps also hide the
            // interop-version controls, since they receive no browser interops.
            switch (prjType)
            {
                // IECommand sets only a title and keeps the form's default note text.
                case OBDELIXNewProjectType.IECommand:
                    wizForm.Text = "New Internet Explorer Command";
                    break;
                case OBDELIXNewProjectType.IEBar:
                    wizForm.Text = "New Internet Explorer Bar";
                    wizForm.LbNote.Text = "This will create an explorer bar project for Microsoft Internet Explorer.";
                    break;
                case OBDELIXNewProjectType.IEToolBand:
                    wizForm.Text = "New Internet Explorer Toolbar";
                    wizForm.LbNote.Text = "This will create a toolbar project for Microsoft Internet Explorer.";
                    break;
                case OBDELIXNewProjectType.IEBrokerApp:
                    wizForm.Text = "New Broker Application for Internet Explorer plugin";
                    wizForm.LbNote.Text = "This will create a broker application for Internet Explorer plugin.";

                    wizForm.interopAsmLbl.Visible = false;
                    wizForm.minIEVersionLbl.Visible = false;
                    wizForm.installedIEVersions.Visible = false;

                    break;
            }
            // The second note label mirrors the first, so both places in the dialog show the same
            // text.
            wizForm.LbNote2.Text = wizForm.LbNote.Text;
            // The Oxygene option is enabled only when IsChromeInstalled found its package.
            wizForm.Chrome.Enabled = chromeInstalled;
            #endregion
            // Starts as Cancel, so the finally block saves no language unless the dialog really
            // returned OK.
            DialogResult dlgResult = DialogResult.Cancel;
            if (wizard_UI)
            {
                #region Enable/disable language groups
                // Each language option is enabled from the registry. The fixed order below then
                // checks the first enabled option as a fallback default.
                wizForm.CSharp.Enabled = IsLanguageInstalled(vsVersion, "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}");
                wizForm.VB.Enabled = IsLanguageInstalled(vsVersion, "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}");
                wizForm.CPP.Enabled = IsLanguageInstalled(vsVersion, "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}");
                wizForm.JSharp.Enabled = IsLanguageInstalled(vsVersion, "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}");
                if (wizForm.CSharp.Enabled)
                    wizForm.CSharp.Checked = true;
                else if (wizForm.VB.Enabled)
                    wizForm.VB.Checked = true;
                else if (wizForm.CPP.Enabled)
                    wizForm.CPP.Checked = true;
                else if (wizForm.JSharp.Enabled)
                    wizForm.JSharp.Checked = true;
                else if (wizForm.Chrome.Enabled)
                    wizForm.Chrome.Checked = true;
                #endregion

                // Default key name, for example MyBar.snk for project MyBar; it is replaced if the
                // user picks an existing key.
                snkFileName = newProjectName + ".snk";
                try
                {
                    // The remembered language overrides the fallback only when its option is
                    // enabled.
                    OBDELIXProjectLang lastLanguage = GetLastLanguage();
                    switch (lastLanguage)
                    {
                        case OBDELIXProjectLang.CSharp:
                            if (wizForm.CSharp.Enabled) wizForm.CSharp.Checked = true;
                            break;
                        case OBDELIXProjectLang.VB:
                            if (wizForm.VB.Enabled) wizForm.VB.Checked = true;
                            break;
                        case OBDELIXProjectLang.CPP:
                            if (wizForm.CPP.Enabled) wizForm.CPP.Checked = true;
                            break;
                        case OBDELIXProjectLang.JSharp:
                            if (wizForm.JSharp.Enabled) wizForm.JSharp.Checked = true;
                            break;
                        case OBDELIXProjectLang.Chrome:
                            if (wizForm.Chrome.Enabled) wizForm.Chrome.Checked = true;
                            break;
                    }
                    // Retry from the dialog means "back to the first page" and maps to BackOut.
                    // Only OK saves the last language, and that happens in the finally block
                    // before the form is disposed.
                    dlgResult = wizForm.ShowDialog(this);
                    // Cancel and Retry return here, and the finally block still runs first and
                    // disposes the form.
                    if (dlgResult == DialogResult.Cancel)
                        // User cancelled
                        return wizardResult.wizardResultCancel;
                    if (dlgResult == DialogResult.Retry)
                        // First page retry
                        return wizardResult.wizardResultBackOut;
                }
                finally
                {
                    if (wizForm != null)
                    {
                        // The language is stored only on OK, tested in the same order as the
                        // defaults above.
                        if (dlgResult == DialogResult.OK)
                        {
                            if (wizForm.CSharp.Checked) SaveLastLanguage(OBDELIXProjectLang.CSharp);
                            else if (wizForm.VB.Checked) SaveLastLanguage(OBDELIXProjectLang.VB);
                            else if (wizForm.CPP.Checked) SaveLastLanguage(OBDELIXProjectLang.CPP);
                            else if (wizForm.JSharp.Checked) SaveLastLanguage(OBDELIXProjectLang.JSharp);
                            else if (wizForm.Chrome.Checked) SaveLastLanguage(OBDELIXProjectLang.Chrome);
                        }
                        wizForm.Dispose();
                    }
                }

                // The form has been disposed at this point. Its controls are still read for the
                // chosen interop version, key file and language.
                interopVersion = wizForm.MinimumIEVersion;

                if (wizForm.RBChooseSNK.Checked)
                {
                    // The path typed or chosen in the dialog, trimmed of surrounding spaces.
                    snkFileName = wizForm.tbExistingSNKFile.Text.Trim();
                    // A user-chosen key file that does not exist aborts the wizard with an
                    // exception. This happens before any folder is touched.
                    if (!File.Exists(snkFileName))
                        throw new FileNotFoundException("The '" + snkFileName + "' file doesn't exist.");
                }

                // Appends .snk when missing, comparing in lowercase so an existing .SNK extension
                // is accepted. Example: keys\my becomes keys\my.snk.
                if (!string.IsNullOrEmpty(snkFileName))
                {
                    if (!snkFileName.ToLowerInvariant().EndsWith(".snk"))
                        snkFileName += ".snk";
                }
            }
            else
            {
                return wizardResult.wizardResultCancel;
            }
            // Collects the paths of the copied interops. It is passed to ProcessTemplate as its
            // interop list and stays null for broker apps.
            ArrayList snkList = null;
            // Solution file path captured once the solution exists. Later saves and the C++ reopen
            // use it.
            string reloadSolutionFileName = string.Empty;
            Project project = null;
            Solution sln = ((_DTE)application).Solution;
            // An empty solution name marks a single-project run, whose solution name comes from
            // the open solution or from the project.
            bool isSingle = string.IsNullOrEmpty(newSolutionName);

            try
            {
                if (isSingle)
                {
                    // An open solution keeps its own name; otherwise the project name is used.
                    if (sln.FullName != string.Empty)
                        newSolutionName = Path.GetFileNameWithoutExtension(sln.FullName);
                    else
                        newSolutionName = newProjectName;
                }

                #region Create folder
                // The target folder is deleted recursively if it already exists, so it starts
                // empty. A failed delete is ignored and files may be left behind.
                if (Directory.Exists(newProjectLocation))
                {
                    try
                    {
                        // Recursive delete of the whole target folder, including any files already
                        // in it.
                        Directory.Delete(newProjectLocation, true);
                    }
                    catch
                    {
                    }
                };
                // Recreated empty, or created for the first time.
                if (!Directory.Exists(newProjectLocation))
                    Directory.CreateDirectory(newProjectLocation);
                #endregion

                // Create Solution        
                if (!exclusiveProject && string.IsNullOrEmpty(sln.FullName))
                {
                    // Without an open solution the project cannot join one, so a new solution is
                    // forced.
                    exclusiveProject = true;
                }

                if (exclusiveProject)
                {
                    if (isSingle)
                    {
                        // Creates the solution in the project folder and saves it there under its
                        // own name.
                        sln.Create(newProjectLocation, newSolutionName);
                        sln.SaveAs(Path.Combine(newProjectLocation, newSolutionName + ".sln"));
                    }
                    else
                    {
                        // When a solution name is given, the solution goes in the parent of the
                        // project folder, so the project sits in its own subfolder.
                        string fl = Path.GetFullPath(Path.Combine(newProjectLocation, "..\\"));
                        // fl is the full path of the project folder's parent.
                        sln.Create(fl, newSolutionName);
                        sln.SaveAs(Path.Combine(fl, newSolutionName + ".sln"));
                    }
                }
                // For a non-exclusive run this is the already open solution's file, which later
                // saves overwrite in place.
                reloadSolutionFileName = sln.FileName;

                // Fallback for the case where no name was set above.
                if (string.IsNullOrEmpty(snkFileName))
                    snkFileName = newProjectName + ".snk";
                // A rooted key path is copied into the project folder. A relative one is resolved
                // against the project folder and copied only if it lies elsewhere. In both cases
                // snkFileName ends up pointing inside the project folder.
                if (Path.IsPathRooted(snkFileName))
                {
                    // Copies with overwrite, so a key of the same name already in the project
                    // folder is replaced.
                    if (File.Exists(snkFileName))
                    {
                        string fileName = Path.Combine(newProjectLocation, Path.GetFileName(snkFileName));
                        File.Copy(snkFileName, fileName, true);
                        snkFileName = fileName;
                    }
                }
                else
                {
                    // Relative names such as MyBar.snk resolve inside the project folder. Since
                    // that folder was just emptied, the file normally does not exist yet and is
                    // generated below.
                    snkFileName = Path.GetFullPath(Path.Combine(newProjectLocation, snkFileName));
                    if (File.Exists(snkFileName))
                    {
                        // A relative path that leads outside the project folder, such as
                        // ..\keys\my.snk, is copied in. One that already points into the folder is
                        // used where it is.
                        if (!Utilities.CompareOBDELIXStrings(newProjectLocation, Path.GetDirectoryName(snkFileName)))
                        {
                            string fileName = Path.Combine(newProjectLocation, Path.GetFileName(snkFileName));
                            File.Copy(snkFileName, fileName, true);
                            snkFileName = fileName;
                        }
                    }
                }
                // A key pair is generated only when sn.exe exists. Without it, the templates still
                // name a .snk file that may not exist.
                if (win7Installed && (!File.Exists(snkFileName)))
                    Utilities.CreateSNKFile(Path.Combine(sdkRoot, "Bin\\sn.exe"), snkFileName);

                #region Copy Interops
                // Broker apps take no browser interops, so snkList stays null for them.
                if (prjType != OBDELIXNewProjectType.IEBrokerApp)
                {
                    string[] interopFiles = null;
                    // Created only for project types that take browser interops.
                    snkList = new ArrayList();

                    //Path to the interop assemblies into Redistributables folder
                    string interopSource = Path.GetFullPath(Path.Combine(fluentBinDir, "..\\Redistributables\\Interop Assemblies"));

                    // IE6 uses the version-neutral set, whose MSHTML file is Microsoft.mshtml.dll.
                    // Every later version uses Interop.MSHTML.dll from its own folder.
                    // FindInteropFileName matches "mshtml" ignoring case, so either name is found.
                    switch (interopVersion)
                    {
                        // IE6 takes the VersionNeutral subfolder; each later level takes a folder
                        // named after its version.
                        case MinimumInteropsVersion.IE6:
                            interopSource = Path.Combine(interopSource, "VersionNeutral");
                            interopFiles = new string[] { "Interop.SHDocVw.dll", "Microsoft.mshtml.dll" };
                            break;
                        case MinimumInteropsVersion.IE7:
                            interopFiles = new string[] { "Interop.SHDocVw.dll", "Interop.MSHTML.dll" };
                            interopSource = Path.Combine(interopSource, "Internet Explorer 7");
                            break;
                        case MinimumInteropsVersion.IE8:
                            interopFiles = new string[] { "Interop.SHDocVw.dll", "Interop.MSHTML.dll" }; 
                            interopSource = Path.Combine(interopSource, "Internet Explorer 8");
                            break;
                        case MinimumInteropsVersion.IE9:
                            interopFiles = new string[] { "Interop.SHDocVw.dll", "Interop.MSHTML.dll" }; 
                            interopSource = Path.Combine(interopSource, "Internet Explorer 9");                            
                            break;
                        case MinimumInteropsVersion.IE10:
                            interopFiles = new string[] { "Interop.SHDocVw.dll", "Interop.MSHTML.dll" };                             
                            interopSource = Path.Combine(interopSource, "Internet Explorer 10");
                            break;
                        case MinimumInteropsVersion.IE11:
                            interopFiles = new string[] { "Interop.SHDocVw.dll", "Interop.MSHTML.dll" };                             
                            interopSource = Path.Combine(interopSource, "Internet Explorer 11");
                            break;
                    }

                    // Copies always go into the project's Interops folder, which GetInteropSection
                    // hard-codes in every reference path.
                    string interopDest = Path.Combine(newProjectLocation, "Interops");
                    if (!Directory.Exists(interopDest))
                        Directory.CreateDirectory(interopDest);

                    for (int i = 0; i < interopFiles.Length; i++)
                    {
                        // Source path for one file of the chosen set.
                        string source = Path.Combine(interopSource, interopFiles[i]);
                        // Missing source files are skipped silently. The related $SHDocVw$ or
                        // $mshtml$ placeholder then becomes empty.
                        if (System.IO.File.Exists(source))
                        {
                            // Overwrites any file of the same name in Interops.
                            System.IO.File.Copy(source, Path.Combine(interopDest, interopFiles[i]), true);
                            // Records each copied file, so FindInteropFileName can later pick out
                            // SHDocVw and mshtml from this list.
                            snkList.Add(Path.Combine(interopDest, interopFiles[i]));
                        };
                    };
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Setup errors, such as a failed solution create or key copy, are reported, but
                // execution continues to template generation with whatever state was reached.
                OBDELIXExceptionManager.ShowError(this, ex);
            }
            // Dispatches on the dialog result. OK builds the project, and any result other than
            // OK, Retry and Cancel falls to default and returns Failure.
            switch (dlgResult)
            {
                case DialogResult.OK:
                    #region C#
                    // The language options are tested in the order C#, VB, C++, J#, Oxygene, and
                    // the first checked one decides which project is written.
                    if (wizForm.CSharp.Checked)
                    {
                        prjLang = OBDELIXProjectLang.CSharp;
                        // Create "SampleAddin.csproj
                        string csProj = Path.Combine(newProjectLocation, newProjectName + ".csproj");
                        string item;

                        // Broker apps get a project file, Program, a broker module, AssemblyInfo
                        // and App.config, with no Loader folder or icons.
                        if (prjType == OBDELIXNewProjectType.IEBrokerApp)
                        {
                            item = NewProjectTemplates.MyIEBrokerApp_cs;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(csProj, item);

                            item = NewProjectTemplates.Program_cs;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "Program.cs"), item);

                            item = NewProjectTemplates.IEBrokerModule_cs;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "IEBrokerModule.cs"), item);

                            if (!Directory.Exists(Path.Combine(newProjectLocation, "Properties")))
                                Directory.CreateDirectory(Path.Combine(newProjectLocation, "Properties"));

                            item = NewProjectTemplates.AssemblyInfo_cs;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "Properties\\AssemblyInfo.cs"), item);

                            item = NewProjectTemplates.BrokerApp_config;
                            // The config template has its own placeholder set, filled by
                            // ProcessConfigTemplate instead of ProcessTemplate.
                            ProcessConfigTemplate(prjLang, prjType, runtimeVersion, vsVersion, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "App.config"), item);
                        }
                        else
                        {
                            // The project file and the main module come from type-specific
                            // templates; everything after the switch is shared by all three types.
                            switch (prjType)
                            {
                                case OBDELIXNewProjectType.IEModule:
                                    item = NewProjectTemplates.MyIEAddon_cs;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(csProj, item);
                                    item = NewProjectTemplates.IEModule_cs;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "IEModule.cs"), item);
                                    break;
                                case OBDELIXNewProjectType.IEBar:
                                    item = NewProjectTemplates.MyIEBar_cs;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(csProj, item);
                                    item = NewProjectTemplates.IEBarModule_cs;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "IEBarModule.cs"), item);
                                    break;
                                case OBDELIXNewProjectType.IEToolBand:
                                    item = NewProjectTemplates.MyIEToolbar_cs;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(csProj, item);
                                    item = NewProjectTemplates.IEToolBarModule_cs;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "IEToolbarModule.cs"), item);
                                    break;
                            }

                            // Icons.resx is written as-is because it carries no placeholders.
                            item = NewProjectTemplates.Icons;
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "Icons.resx"), item);

                            if (!Directory.Exists(Path.Combine(newProjectLocation, "Resources")))
                                Directory.CreateDirectory(Path.Combine(newProjectLocation, "Resources"));

                            // Binary resources go through SaveDataItem rather than the text-based
                            // SaveItem.
                            byte[] iconData = NewProjectTemplates.SampleIcon1;
                            Utilities.SaveDataItem(Path.Combine(newProjectLocation, "Resources\\SampleIcon1.ico"), iconData);
                            iconData = NewProjectTemplates.SampleIcon2;
                            Utilities.SaveDataItem(Path.Combine(newProjectLocation, "Resources\\SampleIcon2.ico"), iconData);

                            if (!Directory.Exists(Path.Combine(newProjectLocation, "Properties")))
                                Directory.CreateDirectory(Path.Combine(newProjectLocation, "Properties"));
                            
                            // For C#, AssemblyInfo goes under Properties.
                            item = NewProjectTemplates.AssemblyInfo_cs;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "Properties\\AssemblyInfo.cs"), item);

                            string loaderDir = Path.Combine(newProjectLocation, "Loader");
                            // The Loader folder and the manifest written below are what
                            // CheckProjectType later looks for before allowing items to be added.
                            if (!Directory.Exists(loaderDir))
                                Directory.CreateDirectory(loaderDir);
                            // File.Copy is called without overwrite, so this throws if a loader
                            // file already exists. The folder wipe above normally prevents that.
                            File.Copy(Path.Combine(fluentBinDir, "..\\Redistributables\\adxloader.dll"),                                
                                Path.Combine(newProjectLocation, "Loader\\adxloader.dll"));
                            // The second loader file is copied the same way from the
                            // Redistributables folder beside the product bin directory.
                            File.Copy(Path.Combine(fluentBinDir, "..\\Redistributables\\adxloader64.dll"), 
                                Path.Combine(newProjectLocation, "Loader\\adxloader64.dll"));

                            // The manifest names the assembly after the project, the same name
                            // ProcessTemplate writes into $AssemblyName$.
                            CreateLoaderManifest(loaderDir, newProjectName, prjType);
                        }

                        // Add file to the Solution
                        project = sln.AddFromFile(csProj, exclusiveProject);
                        // Saves under the captured solution path; a failed save is ignored.
                        SaveSolutionSafely(sln, reloadSolutionFileName);
                    }
                    #endregion
                    #region VB
                    else if (wizForm.VB.Checked)
                    {
                        // VB keeps AssemblyInfo under My Project and also writes
                        // Application.myapp, Resources.resx and Settings.settings there.
                        prjLang = OBDELIXProjectLang.VB;
                        // Create "SampleAddin.vbproj
                        string vbProj = Path.Combine(newProjectLocation, newProjectName + ".vbproj");
                        string item;

                        if (prjType == OBDELIXNewProjectType.IEBrokerApp)
                        {
                            // The broker branch mirrors the C# one with VB templates.
                            item = NewProjectTemplates.MyIEBrokerApp_vb;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(vbProj, item);

                            item = NewProjectTemplates.Program_vb;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "Program.vb"), item);

                            item = NewProjectTemplates.IEBrokerModule_vb;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "IEBrokerModule.vb"), item);

                            if (!Directory.Exists(Path.Combine(newProjectLocation, "My Project")))
                                Directory.CreateDirectory(Path.Combine(newProjectLocation, "My Project"));

                            item = NewProjectTemplates.AssemblyInfo_vb;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "My Project\\AssemblyInfo.vb"), item);

                            item = NewProjectTemplates.BrokerApp_config;
                            ProcessConfigTemplate(prjLang, prjType, runtimeVersion, vsVersion, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "App.config"), item);
                        }
                        else
                        {
                            switch (prjType)
                            {
                                case OBDELIXNewProjectType.IEModule:
                                    item = NewProjectTemplates.MyIEAddon_vb;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(vbProj, item);
                                    item = NewProjectTemplates.IEModule_vb;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "IEModule.vb"), item);
                                    break;
                                case OBDELIXNewProjectType.IEBar:
                                    item = NewProjectTemplates.MyIEBar_vb;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(vbProj, item);
                                    item = NewProjectTemplates.IEBarModule_vb;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "IEBarModule.vb"), item);
                                    break;
                                case OBDELIXNewProjectType.IEToolBand:
                                    item = NewProjectTemplates.MyIEToolbar_vb;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(vbProj, item);
                                    item = NewProjectTemplates.IEToolBarModule_vb;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "IEToolbarModule.vb"), item);
                                    break;
                            }

                            item = NewProjectTemplates.Icons;
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "Icons.resx"), item);

                            if (!Directory.Exists(Path.Combine(newProjectLocation, "Resources")))
                                Directory.CreateDirectory(Path.Combine(newProjectLocation, "Resources"));

                            byte[] iconData = NewProjectTemplates.SampleIcon1;
                            Utilities.SaveDataItem(Path.Combine(newProjectLocation, "Resources\\SampleIcon1.ico"), iconData);
                            iconData = NewProjectTemplates.SampleIcon2;
                            Utilities.SaveDataItem(Path.Combine(newProjectLocation, "Resources\\SampleIcon2.ico"), iconData);

                            if (!Directory.Exists(Path.Combine(newProjectLocation, "My Project")))
                                Directory.CreateDirectory(Path.Combine(newProjectLocation, "My Project"));

                            item = NewProjectTemplates.AssemblyInfo_vb;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "My Project\\AssemblyInfo.vb"), item);

                            // Application.myapp is held as bytes and written with SaveDataItem.
                            byte[] data = NewProjectTemplates.Application;
                            Utilities.SaveDataItem(Path.Combine(newProjectLocation, "My Project\\Application.myapp"), data);

                            item = NewProjectTemplates.Resources;
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "My Project\\Resources.resx"), item);
                            item = NewProjectTemplates.Settings;
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "My Project\\Settings.settings"), item);

                            string loaderDir = Path.Combine(newProjectLocation, "Loader");
                            if (!Directory.Exists(loaderDir))
                                Directory.CreateDirectory(loaderDir);
                            File.Copy(Path.Combine(fluentBinDir, "..\\Redistributables\\adxloader.dll"),
                                Path.Combine(newProjectLocation, "Loader\\adxloader.dll"));
                            File.Copy(Path.Combine(fluentBinDir, "..\\Redistributables\\adxloader64.dll"), 
                                Path.Combine(newProjectLocation, "Loader\\adxloader64.dll"));

                            CreateLoaderManifest(loaderDir, newProjectName, prjType);
                        }
                        // Add file to the Solution
                        project = sln.AddFromFile(vbProj, exclusiveProject);
                        // Saved under the captured solution path like the other languages.
                        SaveSolutionSafely(sln, reloadSolutionFileName);
                    }
                    #endregion
                    #region C++
                    else if (wizForm.CPP.Checked)
                    {
                        // C++ chooses the project file extension and, for 10.0 and later, a
                        // default framework before any template is filled, because ProcessTemplate
                        // reads runtimeVersion.
                        prjLang = OBDELIXProjectLang.CPP;
                        string vcProj;

                        // Default target frameworks for C++ when none was passed in: 14.0 uses
                        // 4.5.2, 12.0 uses 4.5.1, 11.0 uses 4.5. On 10.0 it is always forced to
                        // 4.0. Older versions use the .vcproj format.
                        if (Utilities.CompareOBDELIXStrings(vsVersion, "14.0"))
                        {
                            // A value passed in from the context wins; only an empty one is
                            // defaulted.
                            if (string.IsNullOrEmpty(runtimeVersion))
                                runtimeVersion = "4.5.2";
                            vcProj = Path.Combine(newProjectLocation, newProjectName + ".vcxproj");
                        }
                        else if (Utilities.CompareOBDELIXStrings(vsVersion, "12.0"))
                        {
                            if (string.IsNullOrEmpty(runtimeVersion))
                                runtimeVersion = "4.5.1";
                            vcProj = Path.Combine(newProjectLocation, newProjectName + ".vcxproj");
                        }
                        else if (Utilities.CompareOBDELIXStrings(vsVersion, "11.0"))
                        {
                            if (string.IsNullOrEmpty(runtimeVersion))
                                runtimeVersion = "4.5";
                            vcProj = Path.Combine(newProjectLocation, newProjectName + ".vcxproj");
                        }
                        else if (Utilities.CompareOBDELIXStrings(vsVersion, "10.0"))
                        {
                            // On 10.0 any incoming value is overwritten with 4.0.
                            runtimeVersion = "4.0";
                            vcProj = Path.Combine(newProjectLocation, newProjectName + ".vcxproj");
                        }
                        else
                        {
                            // Versions before 10.0 use the .vcproj format and keep runtimeVersion
                            // as it came in.
                            vcProj = Path.Combine(newProjectLocation, newProjectName + ".vcproj");
                        }


                        string item;

                        // MSBuild-based versions also get a .vcxproj.filters file, processed with
                        // the same placeholders before the project file itself.
                        if (prjType == OBDELIXNewProjectType.IEBrokerApp)
                        {
                            if ((Utilities.CompareOBDELIXStrings(vsVersion, "10.0")) ||
                                (Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                                (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                                (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                            {
                                item = NewProjectTemplates.MyIEBrokerApp_filters_vcx;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, newProjectName + ".vcxproj.filters"), item);

                                item = NewProjectTemplates.MyIEBrokerApp_vcx;
                            }
                            else
                            {
                                item = NewProjectTemplates.MyIEBrokerApp_vc;
                            };
                            // Processes whichever project template was chosen above.
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(vcProj, item);

                            item = NewProjectTemplates.Program_vc;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "Program.cpp"), item);

                            item = NewProjectTemplates.IEBrokerModule_vc;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "IEBrokerModule.cpp"), item);
                            item = NewProjectTemplates.IEBrokerModule_h_vc;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "IEBrokerModule.h"), item);

                            item = NewProjectTemplates.AssemblyInfo_vc;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "AssemblyInfo.cpp"), item);
                            item = NewProjectTemplates.Stdafx_vc;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "Stdafx.cpp"), item);
                            item = NewProjectTemplates.Stdafx_h_vc;
                            // Stdafx.h, resource.h and app.rc have no placeholders and are saved
                            // without processing.
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "Stdafx.h"), item);

                            item = NewProjectTemplates.resource_vc;
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "resource.h"), item);
                            item = NewProjectTemplates.app_rc;
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "app.rc"), item);

                            byte[] iconData = NewProjectTemplates.app;
                            // Binary icon for the broker application.
                            Utilities.SaveDataItem(Path.Combine(newProjectLocation, "app.ico"), iconData);

                            item = NewProjectTemplates.BrokerApp_config;
                            ProcessConfigTemplate(prjLang, prjType, runtimeVersion, vsVersion, ref item);
                            // The C++ broker writes app.config in lowercase, while the managed
                            // branches write App.config.
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "app.config"), item);
                        }
                        else
                        {
                            switch (prjType)
                            {
                                case OBDELIXNewProjectType.IEModule:
                                    // Same 10.0-and-later split as for the broker: a filters file
                                    // plus the .vcxproj template, else the older .vcproj template.
                                    if ((Utilities.CompareOBDELIXStrings(vsVersion, "10.0")) ||
                                        (Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                                        (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                                        (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                                    {
                                        item = NewProjectTemplates.MyIEAddon_filters_vcx;
                                        ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, newProjectName + ".vcxproj.filters"), item);

                                        item = NewProjectTemplates.MyIEAddon_vcx;
                                    }
                                    else
                                    {
                                        item = NewProjectTemplates.MyIEAddon_vc;
                                    };
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(vcProj, item);
                                    item = NewProjectTemplates.IEModule_vc;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "IEModule.cpp"), item);
                                    item = NewProjectTemplates.IEModule_h_vc;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "IEModule.h"), item);
                                    break;
                                case OBDELIXNewProjectType.IEBar:
                                    if ((Utilities.CompareOBDELIXStrings(vsVersion, "10.0")) ||
                                        (Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                                        (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                                        (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                                    {
                                        item = NewProjectTemplates.MyIEBar_filters_vcx;
                                        ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, newProjectName + ".vcxproj.filters"), item);

                                        item = NewProjectTemplates.MyIEBar_vcx;
                                    }
                                    else
                                    {
                                        item = NewProjectTemplates.MyIEBar_vc;
                                    };
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(vcProj, item);
                                    item = NewProjectTemplates.IEBarModule_vc;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "IEBarModule.cpp"), item);
                                    item = NewProjectTemplates.IEBarModule_h_vc;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "IEBarModule.h"), item);
                                    break;
                                case OBDELIXNewProjectType.IEToolBand:
                                    if ((Utilities.CompareOBDELIXStrings(vsVersion, "10.0")) ||
                                        (Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                                        (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                                        (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                                    {
                                        item = NewProjectTemplates.MyIEToolbar_filters_vcx;
                                        ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                        Utilities.SaveItem(Path.Combine(newProjectLocation, newProjectName + ".vcxproj.filters"), item);

                                        item = NewProjectTemplates.MyIEToolbar_vcx;
                                    }
                                    else
                                    {
                                        item = NewProjectTemplates.MyIEToolbar_vc;
                                    };
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(vcProj, item);
                                    item = NewProjectTemplates.IEToolbarModule_vc;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "IEToolbarModule.cpp"), item);
                                    item = NewProjectTemplates.IEToolbarModule_h_vc;
                                    ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                    Utilities.SaveItem(Path.Combine(newProjectLocation, "IEToolbarModule.h"), item);
                                    break;
                            }

                            // Resources shared by every non-broker C++ type.
                            item = NewProjectTemplates.Icons;
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "Icons.resx"), item);

                            if (!Directory.Exists(Path.Combine(newProjectLocation, "Resources")))
                                Directory.CreateDirectory(Path.Combine(newProjectLocation, "Resources"));

                            byte[] iconData = NewProjectTemplates.SampleIcon1;
                            Utilities.SaveDataItem(Path.Combine(newProjectLocation, "Resources\\SampleIcon1.ico"), iconData);
                            iconData = NewProjectTemplates.SampleIcon2;
                            Utilities.SaveDataItem(Path.Combine(newProjectLocation, "Resources\\SampleIcon2.ico"), iconData);

                            item = NewProjectTemplates.AssemblyInfo_vc;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "AssemblyInfo.cpp"), item);

                            item = NewProjectTemplates.Stdafx_vc;
                            ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "Stdafx.cpp"), item);
                            // Stdafx.h has no placeholders, so it is saved unprocessed.
                            item = NewProjectTemplates.Stdafx_h_vc;
                            Utilities.SaveItem(Path.Combine(newProjectLocation, "Stdafx.h"), item);

                            string loaderDir = Path.Combine(newProjectLocation, "Loader");
                            if (!Directory.Exists(loaderDir))
                                Directory.CreateDirectory(loaderDir);
                            File.Copy(Path.Combine(fluentBinDir, "..\\Redistributables\\adxloader.dll"),
                                Path.Combine(newProjectLocation, "Loader\\adxloader.dll"));
                            File.Copy(Path.Combine(fluentBinDir, "..\\Redistributables\\adxloader64.dll"),
                                Path.Combine(newProjectLocation, "Loader\\adxloader64.dll"));

                            // The manifest is written after both loader files are in place.
                            CreateLoaderManifest(loaderDir, newProjectName, prjType);
                        }
                        // Add file to the Solution
                        project = sln.AddFromFile(vcProj, exclusiveProject);

                        // What happens after the add depends on the C++ project format.
                        if ((Utilities.CompareOBDELIXStrings(vsVersion, "10.0")) ||
                            (Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                            (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                            (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                        {
                            // On 10.0 and later a C++ project in a new solution is saved, closed
                            // and reopened. Only the first project of the reopened solution is
                            // used as the result, so this relies on the new solution holding just
                            // this one project.
                            if (exclusiveProject)
                            {
                                SaveSolutionSafely(sln, reloadSolutionFileName);
                                sln.Close(false);
                                // Reopens the file just saved, so the project is loaded afresh
                                // from disk.
                                sln.Open(reloadSolutionFileName);
                                project = sln.Projects.Item(1);
                            }
                        }
                        else
                        {
                            // Older formats are just saved.
                            SaveSolutionSafely(sln, reloadSolutionFileName);
                        }
                    }
                    #endregion
                    #region J#
                    else if (wizForm.JSharp.Checked)
                    {
                        // J# has module, bar and toolbar templates, and its AssemblyInfo.jsl goes
                        // under Properties.
                        prjLang = OBDELIXProjectLang.JSharp;
                        // Create "SampleAddin.vjsproj
                        string jsProj = Path.Combine(newProjectLocation, newProjectName + ".vjsproj");
                        string item;

                        switch (prjType)
                        {
                            case OBDELIXNewProjectType.IEModule:
                                item = NewProjectTemplates.MyIEAddon_js;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(jsProj, item);
                                item = NewProjectTemplates.IEModule_js;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, "IEModule.jsl"), item);
                                break;
                            case OBDELIXNewProjectType.IEBar:
                                item = NewProjectTemplates.MyIEBar_js;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(jsProj, item);
                                item = NewProjectTemplates.IEBarModule_js;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, "IEBarModule.jsl"), item);
                                break;
                            case OBDELIXNewProjectType.IEToolBand:
                                item = NewProjectTemplates.MyIEToolbar_js;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(jsProj, item);
                                item = NewProjectTemplates.IEToolBarModule_js;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, "IEToolbarModule.jsl"), item);
                                break;
                        }

                        item = NewProjectTemplates.Icons;
                        Utilities.SaveItem(Path.Combine(newProjectLocation, "Icons.resx"), item);

                        if (!Directory.Exists(Path.Combine(newProjectLocation, "Resources")))
                            Directory.CreateDirectory(Path.Combine(newProjectLocation, "Resources"));

                        byte[] iconData = NewProjectTemplates.SampleIcon1;
                        Utilities.SaveDataItem(Path.Combine(newProjectLocation, "Resources\\SampleIcon1.ico"), iconData);
                        iconData = NewProjectTemplates.SampleIcon2;
                        Utilities.SaveDataItem(Path.Combine(newProjectLocation, "Resources\\SampleIcon2.ico"), iconData);

                        if (!Directory.Exists(Path.Combine(newProjectLocation, "Properties")))
                            Directory.CreateDirectory(Path.Combine(newProjectLocation, "Properties"));
                        // Same AssemblyInfo placement as C#, with the J# template.
                        item = NewProjectTemplates.AssemblyInfo_js;
                        ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                        Utilities.SaveItem(Path.Combine(newProjectLocation, "Properties\\AssemblyInfo.jsl"), item);

                        string loaderDir = Path.Combine(newProjectLocation, "Loader");
                        if (!Directory.Exists(loaderDir))
                            Directory.CreateDirectory(loaderDir);
                        File.Copy(Path.Combine(fluentBinDir, "..\\Redistributables\\adxloader.dll"),
                            Path.Combine(newProjectLocation, "Loader\\adxloader.dll"));
                        File.Copy(Path.Combine(fluentBinDir, "..\\Redistributables\\adxloader64.dll"),
                            Path.Combine(newProjectLocation, "Loader\\adxloader64.dll"));

                        CreateLoaderManifest(loaderDir, newProjectName, prjType);

                        // Add file to the Solution
                        project = sln.AddFromFile(jsProj, exclusiveProject);
                        SaveSolutionSafely(sln, reloadSolutionFileName);
                    }
                    #endregion
                    #region Oxygene
                    else if (wizForm.Chrome.Checked)
                    {
                        // Oxygene writes a .oxygene project file and keeps Resources.resx and
                        // Settings.settings under Properties.
                        prjLang = OBDELIXProjectLang.Chrome;
                        // Create "SampleAddin.oxygene
                        string oxyProj = Path.Combine(newProjectLocation, newProjectName + ".oxygene");
                        string item;

                        switch (prjType)
                        {
                            case OBDELIXNewProjectType.IEModule:
                                item = NewProjectTemplates.MyIEAddon_pas;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(oxyProj, item);
                                item = NewProjectTemplates.IEModule_pas;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, "IEModule.pas"), item);
                                break;
                            case OBDELIXNewProjectType.IEBar:
                                item = NewProjectTemplates.MyIEBar_pas;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(oxyProj, item);
                                item = NewProjectTemplates.IEBarModule_pas;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, "IEBarModule.pas"), item);
                                break;
                            case OBDELIXNewProjectType.IEToolBand:
                                item = NewProjectTemplates.MyIEToolbar_pas;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(oxyProj, item);
                                item = NewProjectTemplates.IEToolbarModule_pas;
                                ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                                Utilities.SaveItem(Path.Combine(newProjectLocation, "IEToolbarModule.pas"), item);
                                break;
                        }

                        item = NewProjectTemplates.Icons;
                        Utilities.SaveItem(Path.Combine(newProjectLocation, "Icons.resx"), item);


                        if (!Directory.Exists(Path.Combine(newProjectLocation, "Resources")))
                            Directory.CreateDirectory(Path.Combine(newProjectLocation, "Resources"));

                        byte[] iconData = NewProjectTemplates.SampleIcon1;
                        Utilities.SaveDataItem(Path.Combine(newProjectLocation, "Resources\\SampleIcon1.ico"), iconData);
                        iconData = NewProjectTemplates.SampleIcon2;
                        Utilities.SaveDataItem(Path.Combine(newProjectLocation, "Resources\\SampleIcon2.ico"), iconData);

                        if (!Directory.Exists(Path.Combine(newProjectLocation, "Properties")))
                            Directory.CreateDirectory(Path.Combine(newProjectLocation, "Properties"));
                        item = NewProjectTemplates.AssemblyInfo_pas;
                        ProcessTemplate(prjLang, prjType, runtimeVersion, vsVersion, snkFileName, snkList, ref item);
                        Utilities.SaveItem(Path.Combine(newProjectLocation, "Properties\\AssemblyInfo.pas"), item);

                        item = NewProjectTemplates.Resources;
                        Utilities.SaveItem(Path.Combine(newProjectLocation, "Properties\\Resources.resx"), item);
                        item = NewProjectTemplates.Settings;
                        Utilities.SaveItem(Path.Combine(newProjectLocation, "Properties\\Settings.settings"), item);

                        string loaderDir = Path.Combine(newProjectLocation, "Loader");
                        if (!Directory.Exists(loaderDir))
                            Directory.CreateDirectory(loaderDir);
                        File.Copy(Path.Combine(fluentBinDir, "..\\Redistributables\\adxloader.dll"),
                            Path.Combine(newProjectLocation, "Loader\\adxloader.dll"));
                        File.Copy(Path.Combine(fluentBinDir, "..\\Redistributables\\adxloader64.dll"),
                            Path.Combine(newProjectLocation, "Loader\\adxloader64.dll"));

                        CreateLoaderManifest(loaderDir, newProjectName, prjType);

                        // Add file to the Solution
                        project = sln.AddFromFile(oxyProj, exclusiveProject);
                        SaveSolutionSafely(sln, reloadSolutionFileName);
                    }
                    #endregion

                    // Shows and focuses Solution Explorer before the main module is opened.
                    Window wnd = ((_DTE)application).Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer);
                    wnd.Visible = true;
                    wnd.Activate();

                    #region Open designer for the main module
                    try
                    {
                        // Skipped when no project object is available.
                        if (project != null && project.ProjectItems != null)
                        {
                            string searchName = string.Empty;
                            ProjectItem itemObj = null;
                            ProjectItems itemCol = null;

                            // Each project type maps to the base name of its main module file;
                            // types not listed keep an empty name.
                            switch (prjType)
                            {
                                case OBDELIXNewProjectType.IEBar:
                                    searchName = "IEBarModule";
                                    break;
                                case OBDELIXNewProjectType.IEToolBand:
                                    searchName = "IEToolbarModule";
                                    break;
                                case OBDELIXNewProjectType.IEModule:
                                    searchName = "IEModule";
                                    break;
                                case OBDELIXNewProjectType.IEBrokerApp:
                                    searchName = "IEBrokerModule";
                                    break;
                            }

                            // Looks for the main module by base name. C++ items live in filter
                            // folders, so there it opens the .h file in the text editor. Other
                            // items are opened in the designer.
                            for (int i = 1; i <= project.ProjectItems.Count; i++)
                            {
                                itemObj = project.ProjectItems.Item(i);
                                // Items with child items, such as folders or C++ filters, are
                                // searched one level down for the header, and their own names are
                                // not compared.
                                itemCol = itemObj.ProjectItems;

                                if ((itemCol != null) && (itemCol.Count > 0))
                                {
                                    for (int j = 1; j <= itemCol.Count; j++)
                                    {
                                        if (Utilities.CompareOBDELIXStrings(itemCol.Item(j).Name, searchName + ".h"))
                                        {
                                            itemObj = itemCol.Item(j);
                                            wnd = itemObj.Open(EnvDTE.Constants.vsViewKindTextView);
                                            wnd.Activate();
                                            // Leaves only the inner loop; the outer scan goes on
                                            // over the remaining items.
                                            break;
                                        }
                                    }
                                }
                                else
                                {

                                    if (Utilities.CompareOBDELIXStrings(Path.GetFileNameWithoutExtension(project.ProjectItems.Item(i).Name), searchName))
                                    {
                                        if ((Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                                            (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                                            (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                                        {
                                            // On 11.0, 12.0 and 14.0 the designer is not opened
                                            // right away. The item is kept in autoOpenItem and the
                                            // one-second timer opens it after the wizard returns.
                                            autoOpenItem = project.ProjectItems.Item(i);
                                            itemDesignerTimer.Enabled = true;
                                        }
                                        else
                                        {
                                            // Older versions open the designer immediately.
                                            itemObj = project.ProjectItems.Item(i);
                                            wnd = itemObj.Open(EnvDTE.Constants.vsViewKindDesigner);
                                            wnd.Activate();
                                        }
                                        // Stops the outer scan at the first top-level match.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    #endregion

                    // Success is returned even when opening the module failed, since that step
                    // swallows its errors.
                    return wizardResult.wizardResultSuccess;
                case DialogResult.Retry:
                    #region Return to Applications form
                    wizForm.Dispose();
                    return wizardResult.wizardResultBackOut;
                #endregion
                case DialogResult.Cancel:
                    #region Cancel
                    wizForm.Dispose();
                    return wizardResult.wizardResultCancel;
                #endregion
                // Any other dialog result is reported as Failure.
                default:
                    #region Failure
                    wizForm.Dispose();
                    return wizardResult.wizardResultFailure;
                #endregion
            }
        }

        /// <summary>
        /// Fires once a second after a designer open was deferred. It disables itself first so the
        /// open is tried only once. It always clears autoOpenItem, and it swallows a failed open,
        /// so the wizard's earlier success result stands.
        /// </summary>
        void itemDesignerTimer_Tick(object sender, EventArgs e)
        {
            itemDesignerTimer.Enabled = false;
            if (autoOpenItem != null)
            {
                try
                {
                    try
                    {
                        // Opens the designer view of the stored item and brings it forward.
                        Window wnd = autoOpenItem.Open(EnvDTE.Constants.vsViewKindDesigner);
                        wnd.Activate();
                    }
                    catch (Exception) { };
                }
                finally
                {
                    autoOpenItem = null;
                }
            }
        }
        
        /// <summary>
        /// Runs File.SaveAll only when the command exists and is available; otherwise it does
        /// nothing.
        /// </summary>
        private void SaveSolution()
        {
            Command command = null;
            try
            {
                // Commands.Item throws when the command name is unknown; the catch leaves command
                // null, so no save happens.
                command = ((_DTE)application).Commands.Item("File.SaveAll", -1);
            }
            catch
            {
            };
            // IsAvailable keeps the command from running while the IDE has it disabled.
            if ((command != null) && command.IsAvailable)
            {
                ((_DTE)application).ExecuteCommand("File.SaveAll", "");
            };
        }
        /// <summary>
        /// Save failures are ignored, so later steps go on with whatever is on disk.
        /// </summary>
        private void SaveSolutionSafely(_Solution solution, string fileName)
        {
            try
            {
                // SaveAs with the captured path keeps the solution file name the same across every
                // save in NewProject.
                solution.SaveAs(fileName);
            }
            catch { }
        }

        /// <summary>
        /// Returns only the file name of the first entry whose name contains searchPath, ignoring
        /// case. It returns an empty string when nothing matches.
        /// </summary>
        private string FindInteropFileName(ArrayList interops, string searchPath)
        {
            string assemblyName;
            // Scans in list order; when both SHDocVw and mshtml were copied, each search string
            // finds its own file.
            for (int i = 0; i < interops.Count; i++)
            {
                // Only the file name is returned, because GetInteropSection adds the Interops\
                // prefix itself. Example: a path ending in Interops\Microsoft.mshtml.dll with the
                // search text mshtml gives Microsoft.mshtml.dll.
                assemblyName = Path.GetFileName((string)interops[i]);
                if (Utilities.IndexOfOBDELIXString(assemblyName, searchPath) != -1)
                {
                    return assemblyName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the reference element for one interop in the target project format. The path is
        /// always relative to Interops\, and an empty file name yields an empty string.
        /// </summary>
        private string GetInteropSection(OBDELIXProjectLang prjLang, string vsVersion, string interopFile)
        {
            string result = string.Empty;
            switch (prjLang)
            {
                case OBDELIXProjectLang.CSharp:
                case OBDELIXProjectLang.VB:
                case OBDELIXProjectLang.JSharp:
                    if (!String.IsNullOrEmpty(interopFile))
                    {
                        // Example for Interop.SHDocVw.dll: Include is Interop.SHDocVw.dll,
                        // HintPath is Interops\Interop.SHDocVw.dll, and Private is True, so the
                        // interop is copied to the output.
                        result = "<Reference Include=\"" + interopFile + "\" >\r\n";
                        result += "      <HintPath>Interops\\" + interopFile + "</HintPath>\r\n";
                        result += "      <Private>True</Private>\r\n";
                        result += "    </Reference>";
                    };
                    break;
                case OBDELIXProjectLang.Chrome:
                    if (!String.IsNullOrEmpty(interopFile))
                    {
                        // Oxygene uses the base name in Include and Name and the full file name in
                        // AssemblyName.
                        result = "<Reference Include=\"" + Path.GetFileNameWithoutExtension(interopFile) + "\" >\r\n";
                        result += "      <Name>" + Path.GetFileNameWithoutExtension(interopFile) + "</Name>\r\n";
                        result += "      <AssemblyName>" + interopFile + "</AssemblyName>\r\n";
                        result += "      <Private>True</Private>\r\n";
                        result += "      <HintPath>Interops\\" + interopFile + "</HintPath>\r\n";
                        result += "    </Reference>";
                    };
                    break;
                case OBDELIXProjectLang.CPP:
                    if (!String.IsNullOrEmpty(interopFile))
                    {
                        // MSBuild C++ projects get a Reference element; older ones get an
                        // AssemblyReference whose RelativePath starts with .\Interops.
                        if ((Utilities.CompareOBDELIXStrings(vsVersion, "10.0")) ||
                                (Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                                (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                                (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                        {
                            result = "<Reference Include=\"" + Path.GetFileNameWithoutExtension(interopFile) + "\">\r\n";
                            result += "<HintPath>Interops\\" + interopFile + "</HintPath>\r\n";
                            result += "<CopyLocalSatelliteAssemblies>true</CopyLocalSatelliteAssemblies>\r\n";
                            result += "<ReferenceOutputAssembly>true</ReferenceOutputAssembly>\r\n";
                            result += "</Reference>";
                        }
                        else
                        {
                            result = "<AssemblyReference\r\n";
                            result += "\t\t\tRelativePath=\".\\Interops\\" + interopFile + "\"\r\n";
                            result += "\t\t\tAssemblyName=\"" + Path.GetFileNameWithoutExtension(interopFile) + "\"\r\n";
                            result += "\t\t/>";
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Turns a name into an identifier-like form. Characters other than letters, digits, '_'
        /// and space become '_'. When there is a space, words are joined and each gets a capital
        /// first letter. For example, "my bar-1" becomes "my bar_1" and then "MyBar_1". An empty
        /// name stays empty.
        /// </summary>
        private string NormalizeItemName(string name)
        {
            string normalizedName = string.Empty;
            char current;
            for (int i = 0; i < name.Length; i++)
            {
                current = name[i];
                // Char.IsLetterOrDigit accepts non-ASCII letters as well. Underscores and spaces
                // are kept, and everything else becomes '_'.
                if ((current == '_') || (current == ' ') || Char.IsLetterOrDigit(current))
                    normalizedName += current;
                else
                    normalizedName += '_';
            };
            // name is replaced only when at least one character changed.
            if (!normalizedName.Equals(name))
                name = normalizedName;

            string[] parts = name.Split(new char[] { ' ' });
            // A single word is returned as it stands, without capitalising: "mybar" stays "mybar".
            if (parts.Length > 1)
            {
                name = string.Empty;
                string val;
                foreach (string part in parts)
                {
                    // Empty parts from consecutive spaces are skipped, so "my  bar" still gives
                    // MyBar.
                    val = part.Trim();
                    if (!string.IsNullOrEmpty(val))
                    {
                        // Only the first letter is raised; the rest of each word keeps its case,
                        // so "my BAR" becomes MyBAR.
                        name += Char.ToUpperInvariant(val[0]);
                        name += val.Substring(1);
                    }
                };
            };
            return name;
        }

        /// <summary>
        /// Fills the broker app.config. With no runtime version, both v4.0 and v2.0.50727 are
        /// listed and the legacy activation policy is turned on. A parsable value below 4 lists
        /// only v2.0 and sets the policy. For example, "3.5" gives v2.0.50727 with the policy, and
        /// "4.5" gives v4.0 without it.
        /// </summary>
        private void ProcessConfigTemplate(OBDELIXProjectLang prjLang, OBDELIXNewProjectType prjType, string runtimeVersion, string vsVersion, ref string templateData)
        {
            // Each config gets a fresh broker GUID in uppercase hyphenated form.
            templateData = templateData.Replace("$BrokerGuid$", Guid.NewGuid().ToString("D").ToUpperInvariant());

            if (!string.IsNullOrEmpty(runtimeVersion))
            {
                bool use2 = false;
                string srtVersion = string.Empty;
                double ver;
                // Double.TryParse uses the current culture. If the value does not parse,
                // $SupportedRuntime$ becomes empty.
                if (Double.TryParse(runtimeVersion, out ver))
                {
                    if (ver < 4)
                    {
                        use2 = true;
                        // Only the older runtime is listed, and use2 switches on the legacy
                        // activation attribute below.
                        srtVersion += "<supportedRuntime version=\"v2.0.50727\"/>";
                    }
                    else
                    {
                        srtVersion += "<supportedRuntime version=\"v4.0\"/>";
                    }
                }

                if (use2)
                    templateData = templateData.Replace("$UseLegacyV2RuntimeActivationPolicy$", "useLegacyV2RuntimeActivationPolicy=\"true\"");
                else
                    templateData = templateData.Replace("$UseLegacyV2RuntimeActivationPolicy$", string.Empty);

                // srtVersion stays empty when the version does not parse, which removes the
                // placeholder and lists no runtime.
                templateData = templateData.Replace("$SupportedRuntime$", srtVersion);
            }
            else
            {
                templateData = templateData.Replace("$UseLegacyV2RuntimeActivationPolicy$", "useLegacyV2RuntimeActivationPolicy=\"true\"");
                string srtVersion = string.Empty;
                // v4.0 is written first, and the v2.0.50727 line is indented with two tabs to line
                // up inside the template.
                srtVersion += "<supportedRuntime version=\"v4.0\"/>\r\n";
                srtVersion += "\t\t<supportedRuntime version=\"v2.0.50727\"/>";
                templateData = templateData.Replace("$SupportedRuntime$", srtVersion);
            }
        }

        /// <summary>
        /// Fills the placeholders in a project or source template. The namespace is the new project
        /// name from Context[1] with symbols normalised, while $AssemblyName$ keeps the raw name.
        /// Each call makes fresh project and class GUIDs. If one template carries both
        /// placeholders, every project file and source file generated gets its own value.
        /// </summary>
        private void ProcessTemplate(OBDELIXProjectLang prjLang, OBDELIXNewProjectType prjType, string runtimeVersion, string vsVersion, string snkFileName, ArrayList interops, ref string templateData)
        {
            string reference = string.Empty;
            // Computed once per call: symbols become underscores and spaced words are joined.
            string nsName = NormalizeItemName((string)Context[1]);
            switch (prjLang)
            {
                case OBDELIXProjectLang.CSharp:
                case OBDELIXProjectLang.VB:
                case OBDELIXProjectLang.JSharp:
                case OBDELIXProjectLang.Chrome:
                    // 9.0 projects get ToolsVersion 3.5; every other version gets 4.0.
                    if (Utilities.CompareOBDELIXStrings(vsVersion, "9.0"))
                        templateData = templateData.Replace("$ToolsVersion$", "ToolsVersion=\"3.5\"");
                    else
                        templateData = templateData.Replace("$ToolsVersion$", "ToolsVersion=\"4.0\"");
                    // Project GUIDs use the braced B format in uppercase, class GUIDs the plain D
                    // format.
                    templateData = templateData.Replace("$ProjectGuid$", Guid.NewGuid().ToString("B").ToUpper());
                    templateData = templateData.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpper());

                    templateData = templateData.Replace("$RootNamespace$", nsName);
                    // The raw project name is used, so an assembly named My App keeps its space
                    // while the namespace becomes MyApp.
                    templateData = templateData.Replace("$AssemblyName$", (string)Context[1]);
                    if (!string.IsNullOrEmpty(runtimeVersion))
                    {
                        // Example: runtimeVersion 4.5.2 yields
                        // <TargetFrameworkVersion>v4.5.2</TargetFrameworkVersion>; an empty value
                        // removes the placeholder.
                        templateData = templateData.Replace("$TargetFrameworkVersion$", "<TargetFrameworkVersion>v" + runtimeVersion + "</TargetFrameworkVersion>");
                    }
                    else
                    {
                        templateData = templateData.Replace("$TargetFrameworkVersion$", string.Empty);
                    };
                    
                    // Broker apps reference ObroVik.IE.Broker and get no browser interop sections.
                    // Other types reference ObroVik.IE plus the SHDocVw and mshtml sections.
                    if (prjType == OBDELIXNewProjectType.IEBrokerApp) 
                    {
                        // Oxygene references are written without a HintPath, so the library must
                        // be resolvable by assembly name. The other languages point at the product
                        // bin folder with Private=False.
                        if (prjLang == OBDELIXProjectLang.Chrome)
                        {
                            reference = "<Reference Include=\"ObroVik.IE.Broker\" >\r\n";
                            reference += "      <Name>ObroVik.IE.Broker</Name>\r\n";
                            reference += "      <AssemblyName>ObroVik.IE.Broker.dll</AssemblyName>\r\n";
                            reference += "    </Reference>";
                        }
                        else 
                        {
                            reference = "<Reference Include=\"ObroVik.IE.Broker\" >\r\n";
                            // HintPath is the absolute product bin path at the time the project is
                            // generated.
                            reference += "      <HintPath>" + Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "ObroVik.IE.Broker.dll") + "</HintPath>\r\n";
                            reference += "      <Private>False</Private>\r\n";
                            reference += "    </Reference>";
                        }

                        templateData = templateData.Replace("$OBDELIXLibrary$", reference); 
                    }
                    else
                    {
                        if (prjLang == OBDELIXProjectLang.Chrome)
                        {
                            reference = "<Reference Include=\"ObroVik.IE\" >\r\n";
                            reference += "      <Name>ObroVik.IE</Name>\r\n";
                            reference += "      <AssemblyName>ObroVik.IE.dll</AssemblyName>\r\n";
                            reference += "    </Reference>";
                        }
                        else
                        {
                            reference = "<Reference Include=\"ObroVik.IE\" >\r\n";
                            reference += "      <HintPath>" + Path.Combine(Utilities.GetOBDELIXProductBinDirectory(), "ObroVik.IE.dll") + "</HintPath>\r\n";
                            reference += "      <Private>False</Private>\r\n";
                            reference += "    </Reference>";
                        }
                        templateData = templateData.Replace("$OBDELIXLibrary$", reference);
                        // A missing interop yields an empty section, which removes that
                        // placeholder without adding a reference.
                        templateData = templateData.Replace("$SHDocVw$", GetInteropSection(prjLang, vsVersion, FindInteropFileName(interops, "SHDocVw")));
                        templateData = templateData.Replace("$mshtml$", GetInteropSection(prjLang, vsVersion, FindInteropFileName(interops, "mshtml")));
                    }
                    // Only the file name is written, since the key was placed in the project
                    // folder; a key path ending in MyBar\MyBar.snk gives MyBar.snk.
                    templateData = templateData.Replace("$SNKName$", Path.GetFileName(snkFileName));

                    if (prjType == OBDELIXNewProjectType.IEBrokerApp)
                    {
                        // VB needs capitalised boolean literals; C#, J# and Oxygene take
                        // lowercase.
                        if (prjLang == OBDELIXProjectLang.VB)
                            templateData = templateData.Replace("$ComVisible$", "False");
                        else
                            templateData = templateData.Replace("$ComVisible$", "false");
                    }
                    else
                    {
                        if (prjLang == OBDELIXProjectLang.VB)
                            templateData = templateData.Replace("$ComVisible$", "True");
                        else
                            templateData = templateData.Replace("$ComVisible$", "true");
                    };
                    break;
                case OBDELIXProjectLang.CPP:
                    // Pre-10.0 C++ templates get no ToolsVersion replacement. $Version$ is filled
                    // only for 8.0 and 9.0.
                    if ((Utilities.CompareOBDELIXStrings(vsVersion, "10.0")) ||
                        (Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                        (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                        (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                        templateData = templateData.Replace("$ToolsVersion$", "ToolsVersion=\"4.0\"");

                    if (Utilities.CompareOBDELIXStrings(vsVersion, "8.0"))
                        templateData = templateData.Replace("$Version$", "8.00");
                    else if (Utilities.CompareOBDELIXStrings(vsVersion, "9.0"))
                        templateData = templateData.Replace("$Version$", "9.00");

                    // 14.0, 12.0 and 11.0 each get their own PlatformToolset element; other
                    // versions have the placeholder removed.
                    if ((Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                        templateData = templateData.Replace("$PlatformToolset$", "<PlatformToolset>v140</PlatformToolset>");
                    else if ((Utilities.CompareOBDELIXStrings(vsVersion, "12.0")))
                        templateData = templateData.Replace("$PlatformToolset$", "<PlatformToolset>v120</PlatformToolset>");
                    else if ((Utilities.CompareOBDELIXStrings(vsVersion, "11.0")))
                        templateData = templateData.Replace("$PlatformToolset$", "<PlatformToolset>v110</PlatformToolset>");
                    else
                        templateData = templateData.Replace("$PlatformToolset$", string.Empty);

                    // Same GUID formats as for the managed languages.
                    templateData = templateData.Replace("$ProjectGuid$", Guid.NewGuid().ToString("B").ToUpper());
                    templateData = templateData.Replace("$ClassGuid$", Guid.NewGuid().ToString("D").ToUpper());

                    templateData = templateData.Replace("$RootNamespace$", nsName);
                    templateData = templateData.Replace("$AssemblyName$", (string)Context[1]);
                    // An empty runtimeVersion removes the placeholder in every C++ format.
                    if (!string.IsNullOrEmpty(runtimeVersion))
                    {
                        if ((Utilities.CompareOBDELIXStrings(vsVersion, "10.0")) ||
                            (Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                            (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                            (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                        {
                            if (!string.IsNullOrEmpty(runtimeVersion))
                            {
                                templateData = templateData.Replace("$TargetFrameworkVersion$", "<TargetFrameworkVersion>v" + runtimeVersion + "</TargetFrameworkVersion>");
                            }
                            else
                            {
                                templateData = templateData.Replace("$TargetFrameworkVersion$", string.Empty);
                            };
                        }
                        else
                        {
                            // Pre-10.0 C++ projects take a numeric framework attribute. Runtime
                            // values other than 2.0, 3.0 and 3.5 leave the placeholder unreplaced.
                            if (Utilities.CompareOBDELIXStrings(runtimeVersion, "2.0"))
                                templateData = templateData.Replace("$TargetFrameworkVersion$", "TargetFrameworkVersion=\"131072\"");
                            else if (Utilities.CompareOBDELIXStrings(runtimeVersion, "3.0"))
                                templateData = templateData.Replace("$TargetFrameworkVersion$", "TargetFrameworkVersion=\"196608\"");
                            else if (Utilities.CompareOBDELIXStrings(runtimeVersion, "3.5"))
                                templateData = templateData.Replace("$TargetFrameworkVersion$", "TargetFrameworkVersion=\"196613\"");
                        };
                    }
                    else
                        templateData = templateData.Replace("$TargetFrameworkVersion$", string.Empty);

                    // C++ references to the ObroVik libraries carry no HintPath in either format.
                    if (prjType == OBDELIXNewProjectType.IEBrokerApp)
                    {
                        if ((Utilities.CompareOBDELIXStrings(vsVersion, "10.0")) ||
                            (Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                            (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                            (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                        {
                            reference = "<Reference Include=\"ObroVik.IE.Broker\">\r\n";
                            reference += "  <CopyLocalSatelliteAssemblies>true</CopyLocalSatelliteAssemblies>\r\n";
                            reference += "  <ReferenceOutputAssembly>true</ReferenceOutputAssembly>\r\n";
                            reference += "</Reference>";
                        }
                        else
                        {
                            reference = "<AssemblyReference\r\n";
                            reference += "\t\t\tRelativePath=\"ObroVik.IE.Broker.dll\"\r\n";
                            reference += "\t\t\tAssemblyName=\"ObroVik.IE.Broker\"\r\n";
                            reference += "\t\t/>";
                        }
                        templateData = templateData.Replace("$OBDELIXLibrary$", reference);
                    }
                    else
                    {
                        if ((Utilities.CompareOBDELIXStrings(vsVersion, "10.0")) ||
                            (Utilities.CompareOBDELIXStrings(vsVersion, "11.0")) ||
                            (Utilities.CompareOBDELIXStrings(vsVersion, "12.0")) ||
                            (Utilities.CompareOBDELIXStrings(vsVersion, "14.0")))
                        {
                            reference = "<Reference Include=\"ObroVik.IE\">\r\n";
                            reference += "  <CopyLocalSatelliteAssemblies>true</CopyLocalSatelliteAssemblies>\r\n";
                            reference += "  <ReferenceOutputAssembly>true</ReferenceOutputAssembly>\r\n";
                            reference += "</Reference>";
                        }
                        else
                        {
                            reference = "<AssemblyReference\r\n";
                            reference += "\t\t\tRelativePath=\"ObroVik.IE.dll\"\r\n";
                            reference += "\t\t\tAssemblyName=\"ObroVik.IE\"\r\n";
                            reference += "\t\t/>";
                        }

                        templateData = templateData.Replace("$OBDELIXLibrary$", reference);
                        templateData = templateData.Replace("$SHDocVw$", GetInteropSection(prjLang, vsVersion, FindInteropFileName(interops, "SHDocVw")));
                        templateData = templateData.Replace("$mshtml$", GetInteropSection(prjLang, vsVersion, FindInteropFileName(interops, "mshtml")));
                    }
                    // Same key file rule as the managed branch.
                    templateData = templateData.Replace("$SNKName$", Path.GetFileName(snkFileName));

                    if (prjType == OBDELIXNewProjectType.IEBrokerApp)
                    {
                        // C++ templates always take lowercase boolean literals.
                        templateData = templateData.Replace("$ComVisible$", "false");
                    }
                    else
                    {
                        templateData = templateData.Replace("$ComVisible$", "true");
                    };
                    break;
            }
        }
        /// <summary>
        /// Reads the file through a temporary copy named temp.dll beside it, and deletes the copy
        /// afterwards. It returns null when the copy could not be made.
        /// </summary>
        private byte[] LoadFile(string filename)
        {
            string tempFile = string.Empty;
            FileStream stream = null;
            byte[] buffer = null;

            try
            {
                // The copy sits beside the original under the fixed name temp.dll.
                tempFile = Path.Combine(Path.GetDirectoryName(filename), "temp.dll");

                try
                {
                    // Copy failures are swallowed; the File.Exists test below decides whether
                    // anything is read.
                    File.Copy(filename, tempFile);
                }
                catch
                { };

                if (File.Exists(tempFile))
                {
                    // The copy is read into a single buffer sized from the stream length.
                    stream = new FileStream(tempFile, FileMode.Open);
                    buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, buffer.Length);
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch
                    {
                    }
                }
            }
            // null when no copy existed, otherwise the bytes that were read.
            return buffer;
        }
        /// <summary>
        /// Adds a deployment-project file entry and a pair of hierarchy entries for the first
        /// interop whose name contains template past position 0. The entries share a new
        /// projectKey, and the interop's full display name is built from the assembly. The folder
        /// id is taken from the text right after the first occurrence of the fixed key following
        /// "Folder".
        /// </summary>
        private void AddPIALib(string fullPath, SortedList piaList, string template)
        {
            StringBuilder templateData = null;
            string interopLocation = string.Empty;

            if (piaList != null)
            {
                string fileName = string.Empty;
                // The sorted list's values are scanned in key order, and the first file whose name
                // contains template after its first character is used.
                for (int i = 0; i < piaList.GetValueList().Count; i++)
                {
                    fileName = (string)(piaList.GetValueList()[i]);
                    if (Utilities.IndexOfOBDELIXString(Path.GetFileName(fileName), template) > 0)
                    {
                        interopLocation = fileName;
                        break;
                    }
                }
            }

            if ((!string.IsNullOrEmpty(interopLocation)) && File.Exists(interopLocation))
            {
                // Opened for reading and writing with shared access; the content is read fully
                // before anything is written back.
                FileStream inFile = new FileStream(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                try
                {
                    if (inFile != null)
                    {
                        StringWriter strWriter = new StringWriter();
                        StreamReader reader = new StreamReader(inFile, Encoding.Default);
                        try
                        {
                            reader.BaseStream.Seek(0, SeekOrigin.Begin);
                            // Reading line by line and writing with WriteLine normalises every
                            // line ending to the writer's newline.
                            while (reader.Peek() > -1)
                            {
                                strWriter.WriteLine(reader.ReadLine());
                            };
                            templateData = strWriter.GetStringBuilder();
                        }
                        finally
                        {
                            if (reader != null)
                                reader.Close();
                            if (strWriter != null)
                                strWriter.Close();
                        }
                    }
                }
                finally
                {
                    if (inFile != null)
                        inFile.Close();
                }

                // An empty file leaves everything unchanged.
                if (templateData.Length > 0)
                {
                    string text = templateData.ToString();
                    // projectKey is a GUID in N format: 32 uppercase hex characters without
                    // separators. It is shared by the hierarchy entries and the file entry.
                    string projectKey = Guid.NewGuid().ToString("N").ToUpper();

                    int idx;
                    int idx2;
                    StringBuilder item = new StringBuilder();
                    StringBuilder dep = new StringBuilder();

                    // Two Entry blocks link the new key once as owner and once as owned, with the
                    // other fields left undefined.
                    dep.Append("\r\n\"Entry\"");
                    dep.Append("\r\n{");
                    dep.Append("\r\n\"MsmKey\" = \"8:_" + projectKey + "\"");
                    dep.Append("\r\n\"OwnerKey\" = \"8:_UNDEFINED\"");
                    dep.Append("\r\n\"MsmSig\" = \"8:_UNDEFINED\"");
                    dep.Append("\r\n}");

                    dep.Append("\r\n\"Entry\"");
                    dep.Append("\r\n{");
                    dep.Append("\r\n\"MsmKey\" = \"8:_UNDEFINED\"");
                    dep.Append("\r\n\"OwnerKey\" = \"8:_" + projectKey + "\"");
                    dep.Append("\r\n\"MsmSig\" = \"8:_UNDEFINED\"");
                    dep.Append("\r\n}");

                    // The entries go right after the first opening brace that follows "Hierarchy".
                    idx = Utilities.IndexOfOBDELIXString(text, "\"Hierarchy\"");
                    idx2 = Utilities.IndexOfOBDELIXString(text, idx, "{");
                    templateData.Insert(idx2 + 1, dep.ToString());

                    // text is refreshed so later searches run on the content that already includes
                    // the inserted entries.
                    text = templateData.ToString();

                    string version = string.Empty;
                    interopLocation = Path.GetFullPath(interopLocation);

                    //Create and add value for "AssemblyAsmDisplayName"
                    byte[] data = LoadFile(interopLocation);
                    if (data != null && data.Length > 0)
                    {
                        // Loading from bytes leaves the original file unlocked while its name is
                        // read.
                        Assembly lib = Assembly.Load(data);
                        string assemblyAsmDisplayName = lib.GetName().Name + ", Version=";
                        // Version.ToString(4) prints all four version components.
                        assemblyAsmDisplayName += lib.GetName().Version.ToString(4) + ", Culture=neutral, PublicKeyToken=";
                        byte[] publicKey = lib.GetName().GetPublicKeyToken();
                        // Each token byte is written as two lowercase hex digits, so 0x0A becomes
                        // "0a".
                        for (int i = 0; i < publicKey.Length; i++)
                        {
                            // Bytes above 15 already have two hex digits; smaller ones get a
                            // leading zero.
                            if (publicKey[i] > 15)
                                version += publicKey[i].ToString("x");
                            else
                                version += "0" + publicKey[i].ToString("x");
                        };
                        assemblyAsmDisplayName += version;

                        // Backslashes are doubled because the deployment file escapes them in
                        // string values.
                        interopLocation = interopLocation.Replace("\\", "\\\\");
                        //OBDELIX proj for MSI installer
                        string key = "{3C67513D-01DD-4637-8A68-80971EB9504F}";
                        idx = Utilities.IndexOfOBDELIXString(text, "\"Folder\"");
                        idx2 = Utilities.IndexOfOBDELIXString(text,idx, key);
                        idx2 = idx2 + (key.Length + 1);

                        // Takes projectKey.Length + 1 characters, 33 in all, starting one
                        // character past the end of the key.
                        string folderID = text.Substring(idx2, projectKey.Length + 1);

                        // The file entry is keyed by a fixed prefix followed by the new
                        // projectKey.
                        item.Append("\r\n\"{9F6F8455-1EF1-4B85-886A-4223BCC8E7F7}:_" + projectKey + "\"");
                        item.Append("\r\n{");
                        item.Append("\r\n\"AssemblyRegister\" = \"3:1\"");
                        item.Append("\r\n\"AssemblyIsInGAC\" = \"11:FALSE\"");
                        item.Append("\r\n\"AssemblyAsmDisplayName\" = \"8:" + assemblyAsmDisplayName + "\"");
                        item.Append("\r\n    \"ScatterAssemblies\"");
                        item.Append("\r\n    {");
                        item.Append("\r\n        \"_" + projectKey + "\"");
                        item.Append("\r\n        {");
                        item.Append("\r\n        \"Name\" = \"8:adxregaddin.exe\"");
                        item.Append("\r\n        \"Attributes\" = \"3:512\"");
                        item.Append("\r\n        }");
                        item.Append("\r\n    }");
                        // SourcePath uses the doubled backslashes prepared above.
                        item.Append("\r\n\"SourcePath\" = \"8:" + interopLocation + "\"");
                        item.Append("\r\n\"TargetName\" = \"8:\"");
                        item.Append("\r\n\"Tag\" = \"8:\"");
                        item.Append("\r\n\"Folder\" = \"8:" + folderID + "\"");
                        item.Append("\r\n\"Condition\" = \"8:\"");
                        item.Append("\r\n\"Transitive\" = \"11:FALSE\"");
                        item.Append("\r\n\"Vital\" = \"11:TRUE\"");
                        item.Append("\r\n\"ReadOnly\" = \"11:FALSE\"");
                        item.Append("\r\n\"Hidden\" = \"11:FALSE\"");
                        item.Append("\r\n\"System\" = \"11:FALSE\"");
                        item.Append("\r\n\"Permanent\" = \"11:FALSE\"");
                        item.Append("\r\n\"SharedLegacy\" = \"11:FALSE\"");
                        item.Append("\r\n\"PackageAs\" = \"3:1\"");
                        item.Append("\r\n\"Register\" = \"3:1\"");
                        item.Append("\r\n\"Exclude\" = \"11:FALSE\"");
                        item.Append("\r\n\"IsDependency\" = \"11:FALSE\"");
                        item.Append("\r\n\"IsolateTo\" = \"8:\"");
                        item.Append("\r\n}");

                        // The file entry goes right after the first brace that follows "File".
                        idx = Utilities.IndexOfOBDELIXString(text, "\"File\"");
                        idx2 = Utilities.IndexOfOBDELIXString(text, idx, "{");

                        templateData.Insert(idx2 + 1, item.ToString());

                        // FileMode.Create rewrites the whole file with both insertions. When
                        // LoadFile returned nothing, this write is skipped and the hierarchy
                        // insertion exists only in memory.
                        inFile = new FileStream(fullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                        try
                        {
                            StreamWriter outFile = new StreamWriter(inFile, Encoding.Default);
                            outFile.Write(templateData.ToString());
                            outFile.Close();
                        }
                        finally
                        {
                            if (inFile != null)
                                inFile.Close();
                        }
                    }
                }
            }
        }
    }
}
