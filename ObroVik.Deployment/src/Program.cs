/*
 * Turns command-line switches and a publish.Settings configuration group into one run of either a
 * ClickOncePublisher or a ClickTwicePublisher. Main first scans the arguments into local strings.
 * On a help switch it shows a usage box and returns; otherwise it maps /OutputType to a section
 * name and opens either the named config file or the tool's own exe.config. The keys of the chosen
 * section are copied one by one onto the publisher, with relative paths resolved against
 * ExeDirectory. Required values, files, locations and certificates are then checked before Run is
 * called. Any exception thrown along the way reaches the single catch at the end, which prints the
 * message and sets exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using ObroVik.Projects.Common;
using ObroVik.Deployment;
using System.Xml;
using System.Runtime.InteropServices;
using System.Configuration;

namespace ObroVik.Deployment
{
    /// <summary>
    /// Console entry point that turns a publish.Settings configuration section into a ClickOnce or
    /// ClickTwice publisher run. All settings are read in Main; every failure is caught at the
    /// bottom and printed to the console, and the process then exits with a non-zero exit code.
    /// </summary>
    static internal class Program
    {
        #region Native

        /// <summary>
        /// Win32 import that returns the window handle of the console attached to this process, or
        /// zero when the process has no console window.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();
        /// <summary>
        /// Win32 import used here with SW_HIDE to hide the console window while the usage box is on
        /// screen.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// Show command passed to ShowWindow to hide the window.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        #endregion

        /// <summary>
        /// The main entry point for the deployment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Lower-cased value of /OutputType. After validation it is either "clickonce" or
            // "clicktwice", and it selects which publisher branch runs.
            string ts = string.Empty;
            // Name of the section inside publish.Settings that is read, either
            // "clickOnce.Settings" or "clickTwice.Settings", derived from ts.
            string bts = string.Empty;
            // Bootstrapper directory from the command line. While it stays empty, the
            // bootstrapperDirectory key of the section is used instead.
            string inbootd = string.Empty;
            // Working directory from the command line. When it is set, it becomes ExeDirectory as
            // given, without being made absolute, so every relative setting resolves against it.
            string wrkdir = string.Empty;
            // Path of the configuration file to read. When it is empty, the running executable's
            // own configuration file is opened instead.
            string inputconfig = string.Empty;
            // Set by any help switch. It is acted on only after the whole argument list has been
            // scanned.
            bool showUsage = false;

            // Everything from argument parsing to publisher.Run sits inside this try, so any
            // exception, whether thrown here or by the publishers, ends in the catch at the
            // bottom.
            try
            {
                // Each argument is tested against the switch prefixes in turn, and the first match
                // consumes it. A switch given twice keeps its last value: "/OutputType=ClickOnce
                // /outputtype=ClickTwice" leaves ts as "clicktwice".
                foreach (string a in args)
                {
                    // IndexOf returning 0 means the argument begins with the switch text in any
                    // letter case. "/OutputType=ClickTwice" leaves "ClickTwice" after the prefix,
                    // which becomes "clicktwice". Quotes are not stripped from this value, so it
                    // must spell the type exactly.
                    if (a.IndexOf("/outputtype=", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Every argument value is lower-cased, and that includes the paths. This
                        // is harmless on case-insensitive Windows file systems but would change
                        // paths on a case-sensitive one.
                        ts = a.Substring("/outputtype=".Length).ToLowerInvariant();
                        // Skips the help tests for an argument that has already matched a switch.
                        continue;
                    }
                    if (a.IndexOf("/bootstrapperdirectory=", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // The text after the prefix is taken as it is, so
                        // "/BootstrapperDirectory=D:\Boot" yields "d:\boot" before the quote
                        // removal below.
                        inbootd = a.Substring("/bootstrapperdirectory=".Length).ToLowerInvariant();
                        // Embedded quotes are stripped, so a value passed as /X="C:\a b" still
                        // yields a plain path.
                        inbootd = inbootd.Replace("\"", string.Empty);
                        continue;
                    }
                    if (a.IndexOf("/workingdirectory=", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // The value is used later as ExeDirectory. It becomes the base for the
                        // default bootstrapper, output, certificate and other relative paths, and
                        // it is what $(PublisherDir) expands to.
                        wrkdir = a.Substring("/workingdirectory=".Length).ToLowerInvariant();
                        wrkdir = wrkdir.Replace("\"", string.Empty);
                        continue;
                    }
                    if (a.IndexOf("/configfile=", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // The path is handed to ExeConfigurationFileMap below, with quotes removed
                        // and lower-cased like the other values.
                        inputconfig = a.Substring("/configfile=".Length).ToLowerInvariant();
                        inputconfig = inputconfig.Replace("\"", string.Empty);
                        continue;
                    }
                    // "/?" is compared case-sensitively; the other help switches are compared
                    // ignoring case. An argument that matches no switch is silently ignored.
                    if (a.Equals("/?") || a.Equals("/h", StringComparison.OrdinalIgnoreCase) || a.Equals("/help", StringComparison.OrdinalIgnoreCase))
                    {
                        // The loop keeps going after a help switch, but every other value parsed
                        // is discarded because the usage branch returns before using them.
                        showUsage = true;
                    }
                }

                // Help takes priority over every other switch, including a missing or invalid
                // /OutputType, because this test comes before the output type is validated.
                if (showUsage)
                {
                    // The console window is hidden so that only the usage dialog stays visible.
                    // When there is no console, the handle is zero and this step is skipped.
                    IntPtr handle = GetConsoleWindow();

                    // A zero handle means there is no console window to hide.
                    if (handle != IntPtr.Zero)
                        ShowWindow(handle, SW_HIDE);

                    // The usage text is built with CRLF line breaks so that it lays out as
                    // separate lines in the message box.
                    string usage = "Usage:\r\n";
                    usage += "  \r\n";
                    usage += "  norbevan.exe [options]\r\n";
                    usage += "  \r\n";
                    usage += "  /? or /h: Show this dialog.\r\n";
                    usage += "  /OutputType=[ClickOnce][ClickTwice]\r\n";
                    usage += "  /BootstrapperDirectory=\"<path to the root directory of prerequisites>\"\r\n";
                    usage += "  /WorkingDirectory=\"<path to the current working directory>\"\r\n";
                    usage += "  /ConfigFile=\"<path to the config file>\"\r\n";

                    // Shows the usage text centered on screen with an OK button and an information
                    // icon, through the project's own Utilities.MessageBox helper.
                    Utilities.MessageBox(null,
                        FormStartPosition.CenterScreen,
                        usage, 
                        "ObroVik for Microsoft Office and .NET",
                        MessageBoxExButtons.Ok, 
                        MessageBoxExIcon.Information);

                    // Returning here leaves Environment.ExitCode at its default of zero, so a help
                    // request counts as success.
                    return;
                }

                // /OutputType on the command line takes precedence over the section order in the
                // config file.
                if (!string.IsNullOrEmpty(ts))
                {
                    // Only the two lower-cased names are accepted. "ClickOnce" passes after
                    // lower-casing, while a value such as "click-once" throws an
                    // ApplicationException that the catch turns into exit code 1.
                    if (ts == "clickonce")
                        bts = "clickOnce.Settings";
                    else if (ts == "clicktwice")
                        bts = "clickTwice.Settings";
                    else
                        throw new ApplicationException("Supported arguments are /OutputType=ClickOnce or /OutputType=ClickTwice");
                }
                else
                {
                    // An empty or missing /OutputType stops the run here, before the config file
                    // is opened.
                    throw new ArgumentOutOfRangeException("Wrong command line.");
                }

                // Holds whichever configuration is opened below. Its section group and, when
                // needed, its FilePath are read from it.
                Configuration config = null;

                // Without /ConfigFile, the tool's own exe.config is used.
                if (string.IsNullOrEmpty(inputconfig))
                    config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                else
                    config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap() { ExeConfigFilename = inputconfig }, ConfigurationUserLevel.None);

                // Returns null when the file declares no publish.Settings group, and that case is
                // caught by the null test that follows.
                ConfigurationSectionGroup sectionGroup = config.GetSectionGroup("publish.Settings");
                // A missing or empty publish.Settings group means nothing runs, and the tool exits
                // without a message.
                if ((sectionGroup != null) && (sectionGroup.Sections.Count > 0))
                {
                    // The one section, clickOnce.Settings or clickTwice.Settings, whose keys feed
                    // the publisher.
                    AppSettingsSection section;
                    // This branch only runs when no /OutputType was given. Since an empty
                    // /OutputType already throws above, bts is always set by the time execution
                    // reaches here.
                    if (string.IsNullOrEmpty(bts))
                    {
                        // The same configuration file is read a second time as raw XML, because
                        // the element order inside publish.Settings is needed to choose a section.
                        XmlDocument xml = new XmlDocument();
                        xml.Load(config.FilePath);

                        // An empty document yields no first child, so bts stays empty and the
                        // unknown-output-type check below throws.
                        if (xml.HasChildNodes)
                        {
                            // The output type is taken from the first child element of
                            // publish.Settings. A leading comment or whitespace node would become
                            // that first child, and its name would then match neither section
                            // name.
                            XmlNode publishSettingsNode = xml.DocumentElement["publish.Settings"];
                            // Looks up the publish.Settings element directly under the document
                            // root and reads its first child only if there is one.
                            if ((publishSettingsNode != null) && publishSettingsNode.HasChildNodes)
                            {
                                // For a first child written as <clickTwice.Settings>, bts becomes
                                // "clickTwice.Settings" and ts becomes "clicktwice". Any other
                                // name leaves ts empty.
                                bts = publishSettingsNode.FirstChild.Name;
                                if (bts == "clickOnce.Settings")
                                    ts = "clickonce";
                                else if (bts == "clickTwice.Settings")
                                    ts = "clicktwice";
                            }
                        }
                    }
                    // This check catches a first child element that is neither clickOnce.Settings
                    // nor clickTwice.Settings. Without it, Sections[bts] would be looked up with
                    // an unknown name.
                    if (string.IsNullOrEmpty(ts))
                        throw new ApplicationException("Unknown output type.");

                    // If the named section is missing or empty, nothing is published and no
                    // message is printed. The tool exits silently.
                    section = sectionGroup.Sections[bts] as AppSettingsSection;
                    // Settings.Count counts the add entries in the section, so a section that is
                    // declared but has no keys publishes nothing.
                    if ((section != null) && (section.Settings.Count > 0))
                    {
                        // The two branches below are parallel. Each creates its own publisher,
                        // copies its keys, validates the values and calls Run; the ClickTwice
                        // branch reads many more keys.
                        if (ts == "clickonce")
                        {
                            // Becomes true only when the prerequisites list holds a non-blank
                            // name. Together with CreateSetupExe it decides whether the
                            // bootstrapper is checked and prerequisites are loaded.
                            bool hasPrereqs = false;

                            // Reused for every key. The settings indexer yields null for a key
                            // that is absent, so each null test tells a missing key apart from one
                            // that is present but empty.
                            KeyValueConfigurationElement kvceValue;
                            // Every key read below is stored on this publisher, which performs the
                            // actual publish in Run at the end of the branch.
                            ClickOncePublisher publisher = new ClickOncePublisher();

                            // ExeDirectory is the base for every relative path below, so it must
                            // be set before any of them are resolved. It defaults to the folder of
                            // the running executable.
                            if (string.IsNullOrEmpty(wrkdir))
                                publisher.ExeDirectory = Path.GetDirectoryName(Application.ExecutablePath);
                            else
                                publisher.ExeDirectory = wrkdir;

                            // A /BootstrapperDirectory argument overrides the
                            // bootstrapperDirectory setting. Relative paths resolve against
                            // ExeDirectory, for example "..\boot" with ExeDirectory C:\tools\pub
                            // gives C:\tools\boot.
                            if (string.IsNullOrEmpty(inbootd))
                            {
                                // Used only when no /BootstrapperDirectory switch was given. An
                                // empty value leaves BootstrapperDirectory unset, which matters
                                // only if prerequisites are later loaded.
                                kvceValue = section.Settings["bootstrapperDirectory"];

                                if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                                {
                                    // Path.GetFullPath also collapses ".." segments, so the stored
                                    // value is absolute and normalized.
                                    publisher.BootstrapperDirectory = kvceValue.Value;

                                    if (!Path.IsPathRooted(publisher.BootstrapperDirectory))
                                        publisher.BootstrapperDirectory = Path.GetFullPath(Path.Combine(publisher.ExeDirectory, publisher.BootstrapperDirectory));
                                }
                            }
                            else
                            {
                                // The command-line value takes this path, already lower-cased and
                                // with its quotes removed, and is resolved in the same way as the
                                // config value.
                                publisher.BootstrapperDirectory = inbootd;
                                if (!Path.IsPathRooted(publisher.BootstrapperDirectory))
                                    publisher.BootstrapperDirectory = Path.GetFullPath(Path.Combine(publisher.ExeDirectory, publisher.BootstrapperDirectory));
                            }

                            // Becomes SourceDirectory, the folder of built files to publish. It is
                            // required, but it is not checked until after the exclusion list has
                            // been processed.
                            kvceValue = section.Settings["projectOutputDirectory"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                            {
                                publisher.SourceDirectory = kvceValue.Value;
                                if (!Path.IsPathRooted(publisher.SourceDirectory))
                                    publisher.SourceDirectory = Path.GetFullPath(Path.Combine(publisher.ExeDirectory, publisher.SourceDirectory));
                            }

                            // Becomes OutputDirectory. It is resolved to an absolute path here,
                            // but later only its presence is checked, not whether it exists.
                            kvceValue = section.Settings["publishingLocation"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                            {
                                publisher.OutputDirectory = kvceValue.Value;
                                if (!Path.IsPathRooted(publisher.OutputDirectory))
                                    publisher.OutputDirectory = Path.GetFullPath(Path.Combine(publisher.ExeDirectory, publisher.OutputDirectory));
                            }

                            // Only a missing key is skipped, so an empty value is stored as an
                            // empty name. The name later provides ApplicationManifestName.
                            kvceValue = section.Settings["assemblyFileName"];
                            if (kvceValue != null)
                                publisher.AssemblyFileName = kvceValue.Value;
          
                            // Becomes ProviderUrl. It is required, and the deployment manifest
                            // name is later derived from its last path segment.
                            kvceValue = section.Settings["installationUrl"];
                            if (kvceValue != null)
                                publisher.ProviderUrl = kvceValue.Value;

                            // Stored as text with no format check here.
                            kvceValue = section.Settings["minimumRequiredVersion"];
                            if (kvceValue != null)
                                publisher.MinimumRequiredVersion = kvceValue.Value;

                            // A relative certificate path resolves against ExeDirectory. The file
                            // is required only if neither a subject name nor a thumbprint is set.
                            kvceValue = section.Settings["certificateFile"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                            {
                                publisher.CertificateFilePath = kvceValue.Value;
                                if (!Path.IsPathRooted(publisher.CertificateFilePath))
                                    publisher.CertificateFilePath = Path.GetFullPath(Path.Combine(publisher.ExeDirectory, publisher.CertificateFilePath));
                            }

                            // Stored even when empty, because only a missing key is skipped.
                            kvceValue = section.Settings["certificatePassword"];
                            if (kvceValue != null)
                                publisher.CertificatePassword = kvceValue.Value;

                            // A non-empty subject name or thumbprint switches certificate lookup
                            // from the file to the certificate stores.
                            kvceValue = section.Settings["certificateSubjectName"];
                            if (kvceValue != null)
                                publisher.CertificateSubjectName = kvceValue.Value;

                            kvceValue = section.Settings["certificateThumbprint"];
                            if (kvceValue != null)
                                publisher.CertificateThumbprint = kvceValue.Value;

                            // Timestamp server addresses are stored as text with no format check.
                            kvceValue = section.Settings["timestampUrl"];
                            if (kvceValue != null)
                                publisher.TimestampUrl = kvceValue.Value;

                            kvceValue = section.Settings["timestampSHA256Url"];
                            if (kvceValue != null)
                                publisher.TimestampSHA256Url = kvceValue.Value;

                            // SHA1 is on unless the value is exactly "false", while SHA256 is off
                            // unless it is exactly "true". Any other text, such as "yes",
                            // therefore leaves SHA1 on and SHA256 off.
                            kvceValue = section.Settings["sha1Enabled"];
                            if (kvceValue != null)
                                publisher.SHA1Enabled = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;

                            // Read after sha1Enabled so that the check below sees both final
                            // values. With neither key present, the check depends only on the
                            // publisher's own defaults.
                            kvceValue = section.Settings["sha256Enabled"];
                            if (kvceValue != null)
                                publisher.SHA256Enabled = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            // Signing needs at least one hash algorithm, so the run stops before
                            // any output is produced if both are off.
                            if (!publisher.SHA1Enabled && !publisher.SHA256Enabled)
                                throw new ArgumentException("No hash algorithms are selected. You should enable SHA1 and/or SHA256 hash algorithms for signing.");

                            kvceValue = section.Settings["timestampUrl"];
                            if (kvceValue != null)
                                publisher.TimestampUrl = kvceValue.Value;

                            kvceValue = section.Settings["timestampSHA256Url"];
                            if (kvceValue != null)
                                publisher.TimestampSHA256Url = kvceValue.Value;

                            kvceValue = section.Settings["showInstallErrors"];
                            // The show* flags follow the same default pattern: a setting compared
                            // against "false" defaults to true, and one compared against "true"
                            // defaults to false.
                            if (kvceValue != null)
                                publisher.ShowInstallErrors = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;

                            // Unlike the neighbouring show* flags, this one is on only when the
                            // value is exactly "true".
                            kvceValue = section.Settings["showUIAfterInstalling"];
                            if (kvceValue != null)
                                publisher.ShowUIAfterInstalling = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;
 
                            kvceValue = section.Settings["showRegistrationMessage"];
                            if (kvceValue != null)
                                publisher.ShowRegistrationMessage = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;

                            kvceValue = section.Settings["showRunningApplicationsWarning"];
                            if (kvceValue != null)
                                publisher.ShowRunningApplicationsWarning = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;

                            kvceValue = section.Settings["showCustomUI"];
                            if (kvceValue != null)
                                publisher.ShowCustomUI = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            kvceValue = section.Settings["supportLocationUrl"];
                            if (kvceValue != null)
                            {
                                if (!string.IsNullOrEmpty(kvceValue.Value) && !kvceValue.Value.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) && !kvceValue.Value.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                                    throw new FileNotFoundException("The support location url is not a web url or UNC share.");

                                publisher.SupportLocationUrl = kvceValue.Value;
                            }

                            // Stored as given. The ".ico" extension rule is applied after
                            // validation, further down.
                            kvceValue = section.Settings["iconFileName"];
                            if (kvceValue != null)
                                publisher.ApplicationIconName = kvceValue.Value;

                            // Only exactly "true" turns on setup.exe creation, and that in turn is
                            // what makes prerequisites load.
                            kvceValue = section.Settings["createSetupExe"];
                            if (kvceValue != null)
                                publisher.CreateSetupExe = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            // Two separate flags. Both can be set, since nothing here makes them
                            // exclusive.
                            kvceValue = section.Settings["downloadFromVendorWebSite"];
                            if (kvceValue != null)
                                publisher.DownloadFromVendor = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            kvceValue = section.Settings["downloadFromCustomLocation"];
                            if (kvceValue != null)
                                publisher.DownloadFromCustomLocation = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            // Stored as text and not resolved against ExeDirectory, unlike the
                            // path settings above.
                            kvceValue = section.Settings["prerequisitesCustomLocation"];
                            if (kvceValue != null)
                                publisher.PrerequisitesCustomLocation = kvceValue.Value;

                            kvceValue = section.Settings["prerequisites"];
                            if (kvceValue != null)
                            {
                                string[] fileItems;
                                // Prerequisite names are separated by semicolons and trimmed.
                                // Empty entries are skipped, and a name repeated in the list is
                                // stored only once because it is used as a dictionary key.
                                // hasPrereqs becomes true only if at least one real name is
                                // present.
                                fileItems = kvceValue.Value.Split(';');
                                if (fileItems.Length > 0)
                                {
                                    foreach (string fileItem in fileItems)
                                    {
                                        string item = fileItem.Trim();
                                        if (!string.IsNullOrEmpty(item))
                                        {
                                            // The name is the dictionary key and the empty string
                                            // is the stored value. "A; ;B;A" gives the keys "A"
                                            // and "B".
                                            publisher.Prerequisites[item] = "";
                                            hasPrereqs = true;
                                        }
                                    }
                                }
                            }

                            // The whole raw string is handed to COMLibraryList without splitting
                            // or trimming.
                            kvceValue = section.Settings["registerForComInterop"];
                            if (kvceValue != null)
                                publisher.COMLibraryList = kvceValue.Value;

                            // A missing or empty key leaves the publisher's existing exclusion
                            // list untouched.
                            kvceValue = section.Settings["excludeFiles"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                            {
                                // Entries are separated by semicolons, and each one goes through
                                // the normalizations below before it is added.
                                string[] exclItems = kvceValue.Value.Split(';');
                                // A non-empty excludeFiles value replaces any existing exclusion
                                // list rather than adding to it.
                                publisher.ExcludeFilesList.Clear();
                                foreach (string exclItem in exclItems)
                                {
                                    // Trimming comes first, so " .\a.dll " is treated as
                                    // ".\a.dll".
                                    string item = exclItem.Trim();

                                    // skip invalid path
                                    if (string.IsNullOrEmpty(item) || item.StartsWith(@"..\"))
                                        continue;

                                    // remove leading '\'
                                    if (!item.StartsWith(@"\\"))
                                    {
                                        // Indexing the first character is safe here because empty
                                        // entries were already skipped.
                                        if (item[0] == '\\')
                                            item = item.Substring(1);
                                    }

                                    // remove '.\' at the first
                                    if (item.StartsWith(@".\") && (item.Length > 2))
                                        item = item.Substring(2);

                                    // An absolute path is rewritten relative to SourceDirectory.
                                    // For example, SourceDirectory C:\out with item
                                    // C:\out\sub\a.dll gives sub\a.dll. When the relative
                                    // directory cannot be computed, that is, when the call returns
                                    // null, the item is skipped.
                                    if (Path.IsPathRooted(item))
                                    {
                                        // SourceDirectory is used here before it is checked below,
                                        // so an absolute exclusion entry is resolved against
                                        // whatever projectOutputDirectory provided, which may be
                                        // nothing at all.
                                        string rd = PathUtil.GetRelativeDirectory(publisher.SourceDirectory, Path.GetDirectoryName(item));
                                        // Entries whose folder cannot be expressed relative to
                                        // SourceDirectory are skipped without a message.
                                        if (rd == null)
                                            continue;
                                        // The relative folder is joined back to the original file
                                        // name.
                                        item = Path.Combine(rd, Path.GetFileName(item));
                                    }

                                    // Entries that end in a separator have no file name and are
                                    // not added.
                                    if (!string.IsNullOrEmpty(Path.GetFileName(item)))
                                        publisher.ExcludeFilesList.Add(item);
                                }
                            }

                            // Both a missing setting and a folder that does not exist throw
                            // FileNotFoundException before any publishing begins.
                            if (string.IsNullOrEmpty(publisher.SourceDirectory))
                                throw new FileNotFoundException("The project output directory is not specified.");
                            if (!Directory.Exists(publisher.SourceDirectory))
                                throw new FileNotFoundException("The project output directory '" + publisher.SourceDirectory + "' is not found.");

                            // A single trailing separator is trimmed, so C:\out\ becomes C:\out.
                            // Only one separator is removed.
                            if (publisher.SourceDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                                publisher.SourceDirectory = publisher.SourceDirectory.Substring(0, publisher.SourceDirectory.Length - 1);

                            // Only the presence of the publishing location is checked here. A
                            // trailing separator is trimmed just as for SourceDirectory.
                            if (string.IsNullOrEmpty(publisher.OutputDirectory))
                                throw new FileNotFoundException("The publishing location is not specified.");

                            if (publisher.OutputDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                                publisher.OutputDirectory = publisher.OutputDirectory.Substring(0, publisher.OutputDirectory.Length - 1);

                            // ProviderUrl is required because the deployment manifest name and the
                            // location type are both derived from it.
                            if (string.IsNullOrEmpty(publisher.ProviderUrl))
                                throw new FileNotFoundException("The installation url is not specified.");

                            // A copy is passed by ref, so any rewrite made by ParseTargetLocation
                            // changes only the local copy and ProviderUrl keeps the configured
                            // text.
                            string strTargetLocation = publisher.ProviderUrl;
                            // Classifies the location as a web site, server, local path, FTP and
                            // so on, and relative local paths are taken against ExeDirectory.
                            Utilities.PublishType inst_type = Utilities.ParseTargetLocation(ref strTargetLocation, publisher.ExeDirectory);

                            // For ClickOnce, only web site, server or local install locations are
                            // accepted. Any other parsed type, such as FTP, is rejected.
                            switch (inst_type)
                            {
                                // These three cases fall through to break, and only they reach the
                                // manifest-name step.
                                case Utilities.PublishType.WebSite:
                                case Utilities.PublishType.Server:
                                case Utilities.PublishType.Local:
                                    break;
                                default:
                                    throw new FileNotFoundException("The installation url is not correctly formed.");
                            }

                            // A local location is first resolved to an absolute path against
                            // ExeDirectory. Any other location must already be a valid URI, or the
                            // Uri constructor throws and the catch ends the run.
                            Uri uri = new Uri(inst_type == Utilities.PublishType.Local ? PathUtil.Resolve(strTargetLocation, publisher.ExeDirectory) : strTargetLocation);
                            publisher.DeploymentManifestName = Path.GetFileNameWithoutExtension(uri.Segments[uri.Segments.Length - 1]);
                            // If assemblyFileName is absent, AssemblyFileName keeps the
                            // publisher's own default value.
                            publisher.ApplicationManifestName = Path.GetFileNameWithoutExtension(publisher.AssemblyFileName);

                            // A certificate file is required only when neither a subject name nor
                            // a thumbprint is given. If either one is present, the file setting is
                            // ignored and the certificate comes from a store.
                            if (string.IsNullOrEmpty(publisher.CertificateSubjectName) && string.IsNullOrEmpty(publisher.CertificateThumbprint))
                            {
                                // Only the file path is checked on this path, and the password is
                                // left to the publisher.
                                if (string.IsNullOrEmpty(publisher.CertificateFilePath))
                                    throw new FileNotFoundException("The certificate file is not specified.");
                                if (!File.Exists(publisher.CertificateFilePath))
                                    throw new FileNotFoundException("The certificate '" + publisher.CertificateFilePath + "' is not found.");
                            }
                            else
                            {
                                // Initial value only. Each lookup overwrites it through its out
                                // argument.
                                StoreName storeName = StoreName.My;
                                // Stays null unless one of the lookups below finds a certificate.
                                X509Certificate2 cert = null;

                                if (!string.IsNullOrEmpty(publisher.CertificateThumbprint))
                                {
                                    // The progress text is passed to WriteDebugMessage, which is
                                    // defined at the end of this class.
                                    WriteDebugMessage(string.Format("Searching for the certificate with thumbprint '{0}'...", publisher.CertificateThumbprint));
                                    // The thumbprint is tried first. The subject name is used only
                                    // when the thumbprint is empty or finds nothing. storeName
                                    // records which store produced the match.
                                    cert = publisher.GetCertificateByThumbprint(publisher.CertificateThumbprint, out storeName);
                                }

                                // A null result from the thumbprint search falls through to the
                                // subject search when a subject name is configured.
                                if ((cert == null) && !string.IsNullOrEmpty(publisher.CertificateSubjectName))
                                {
                                    WriteDebugMessage(string.Format("Searching for the '{0}' certificate...", publisher.CertificateSubjectName));
                                    cert = publisher.GetCertificateBySubject(publisher.CertificateSubjectName, out storeName);
                                }

                                if (cert != null)
                                {
                                    WriteDebugMessage(string.Format("The '{0}' certificate is found.", cert.Subject));
                                    // CertificateFromStore marks that the certificate came from a
                                    // store, so the file path and password read earlier are not
                                    // what identifies it.
                                    publisher.CertificateObject = cert;
                                    publisher.CertificateFromStore = true;
                                    // The hash and store name are stored as well as the
                                    // certificate object, so later signing can refer to the store
                                    // certificate by identity.
                                    publisher.CertificateHash = cert.GetCertHashString();
                                    publisher.CertificateStoreName = storeName.ToString();
                                }
                                else
                                    throw new CryptographicException("The certificate is not found in the store.");
                            }

                            if (!string.IsNullOrEmpty(publisher.ApplicationIconName))
                            {
                                // GetExtension returns the final extension with its dot, for
                                // example ".png", or an empty string when the name has none.
                                string extFileIcon = Path.GetExtension(publisher.ApplicationIconName);
                                // ".ico" is appended when the icon name has a different extension
                                // or none at all. For example, "app.png" becomes "app.png.ico".
                                if (string.IsNullOrEmpty(extFileIcon) || !Utilities.CompareOBDELIXStrings(extFileIcon, ".ico"))
                                    publisher.ApplicationIconName = publisher.ApplicationIconName + ".ico";
                            }

                            // Prerequisites are loaded only when there is at least one named
                            // prerequisite and a setup.exe is being built. In that case the
                            // bootstrapper directory must exist.
                            if (hasPrereqs && publisher.CreateSetupExe)
                            {
                                // The bootstrapper folder is validated only here, so a missing or
                                // wrong folder does no harm when there are no prerequisites or no
                                // setup.exe is being built.
                                if (string.IsNullOrEmpty(publisher.BootstrapperDirectory))
                                    throw new FileNotFoundException("The path of the bootstrapper's directory is not specified.");
                                if (!Directory.Exists(publisher.BootstrapperDirectory))
                                    throw new FileNotFoundException("Can't find the bootstrapper's directory.");

                                // Runs after the bootstrapper folder has been confirmed to exist,
                                // since prerequisites are loaded from under that folder.
                                publisher.LoadPrerequisites();
                            }

                            // All settings are in place and validated by this point. Any failure
                            // inside Run is reported through the same catch as the validation
                            // errors.
                            publisher.Run();
                            // A success message is printed with the resolved output folder, and
                            // the exit code stays zero.
                            Console.WriteLine("Publisher: Successfully published: " + publisher.OutputDirectory);
                        }
                        else if (ts == "clicktwice")
                        {
                            // Plays the same role as in the ClickOnce branch: it gates the
                            // bootstrapper check and LoadPrerequisites.
                            bool hasPrereqs = false;

                            KeyValueConfigurationElement kvceValue;
                            // The ClickTwice publisher takes an MSI installer plus downloader,
                            // updater, FTP and automatic-update settings rather than a project
                            // output folder.
                            ClickTwicePublisher publisher = new ClickTwicePublisher();

                            // ExeDirectory is set first here as well, because every path below
                            // resolves against it.
                            if (string.IsNullOrEmpty(wrkdir))
                                publisher.ExeDirectory = Path.GetDirectoryName(Application.ExecutablePath);
                            else
                                publisher.ExeDirectory = wrkdir;

                            if (string.IsNullOrEmpty(inbootd))
                            {
                                kvceValue = section.Settings["bootstrapperDirectory"];

                                if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                                {
                                    publisher.BootstrapperDirectory = kvceValue.Value;

                                    if (!Path.IsPathRooted(publisher.BootstrapperDirectory))
                                        publisher.BootstrapperDirectory = Path.GetFullPath(Path.Combine(publisher.ExeDirectory, publisher.BootstrapperDirectory));
                                }
                            }
                            else
                            {
                                publisher.BootstrapperDirectory = inbootd;
                                if (!Path.IsPathRooted(publisher.BootstrapperDirectory))
                                    publisher.BootstrapperDirectory = Path.GetFullPath(Path.Combine(publisher.ExeDirectory, publisher.BootstrapperDirectory));
                            }

                            // The MSI path is resolved against ExeDirectory, and its existence is
                            // checked after all the keys have been read.
                            kvceValue = section.Settings["installerFile"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                            {
                                publisher.InstallerFilePath = kvceValue.Value;
                                if (!Path.IsPathRooted(publisher.InstallerFilePath))
                                    publisher.InstallerFilePath = Path.GetFullPath(Path.Combine(publisher.ExeDirectory, publisher.InstallerFilePath));
                            }

                            // Stored raw. It is parsed, classified and given a trailing slash
                            // after all the keys have been read.
                            kvceValue = section.Settings["publishingLocation"];
                            if (kvceValue != null)
                                publisher.PublishingLocation = kvceValue.Value;

                            // Optional. When it is empty, the publishing location itself is used
                            // as the installation location further down.
                            kvceValue = section.Settings["installationUrl"];
                            if (kvceValue != null)
                                publisher.InstallationUrl = kvceValue.Value;

                            // The custom action assembly path is resolved like the other paths.
                            // Its file is checked later, and its class is checked against the
                            // assembly's public types.
                            kvceValue = section.Settings["customActionAssembly"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                            {
                                publisher.CustomActionFilePath = kvceValue.Value;
                                if (!Path.IsPathRooted(publisher.CustomActionFilePath))
                                    publisher.CustomActionFilePath = Path.GetFullPath(Path.Combine(publisher.ExeDirectory, publisher.CustomActionFilePath));
                            }

                            // The name must match a public type name exactly when the type check
                            // below runs.
                            kvceValue = section.Settings["customActionClass"];
                            if (kvceValue != null)
                                publisher.CustomActionClassName = kvceValue.Value;

                            // Edition settings are passed through as text without validation.
                            kvceValue = section.Settings["edition"];
                            if (kvceValue != null)
                                publisher.Edition = kvceValue.Value;

                            kvceValue = section.Settings["supportedEditions"];
                            if (kvceValue != null)
                                publisher.SupportedEditions = kvceValue.Value;

                            // Only non-empty values are stored, with surrounding spaces removed.
                            kvceValue = section.Settings["targetApplicationNames"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                                publisher.TargetApplicationNames = kvceValue.Value.Trim();

                            kvceValue = section.Settings["targetFrameworkVersion"];
                            if (kvceValue != null)
                            {
                                publisher.TargetFrameworkVersion = kvceValue.Value;
                                // Both "V4.0" and "4.0" are normalized to "v4.0". Replace removes
                                // every uppercase V in the value, not only the first one.
                                if (publisher.TargetFrameworkVersion.StartsWith("V"))
                                    publisher.TargetFrameworkVersion = publisher.TargetFrameworkVersion.Replace("V", string.Empty);
                                // Worked examples: "V4.0" first loses its "V" and then gains a
                                // "v", giving "v4.0"; "4.5" gives "v4.5"; "v4.0" is left as it is.
                                if(!publisher.TargetFrameworkVersion.StartsWith("v"))
                                    publisher.TargetFrameworkVersion = "v" + publisher.TargetFrameworkVersion;
                            }

                            // The older key iconFileName is used only when iconFile is absent. If
                            // iconFile is present but empty, iconFileName is not consulted.
                            kvceValue = section.Settings["iconFile"];
                            if (kvceValue == null)
                                kvceValue = section.Settings["iconFileName"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                            {
                                // Existence is not checked here; the File.Exists test after the
                                // certificate step rejects a path that is missing.
                                publisher.IconFilePath = kvceValue.Value;
                                if (!Path.IsPathRooted(publisher.IconFilePath))
                                    publisher.IconFilePath = Path.GetFullPath(Path.Combine(publisher.ExeDirectory, publisher.IconFilePath));
                            }

                            // Certificate keys are read exactly as in the ClickOnce branch, and
                            // their precedence is decided further down.
                            kvceValue = section.Settings["certificateFile"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                            {
                                publisher.CertificateFilePath = kvceValue.Value;
                                if (!Path.IsPathRooted(publisher.CertificateFilePath))
                                    publisher.CertificateFilePath = Path.GetFullPath(Path.Combine(publisher.ExeDirectory, publisher.CertificateFilePath));
                            }

                            kvceValue = section.Settings["certificatePassword"];
                            if (kvceValue != null)
                                publisher.CertificatePassword = kvceValue.Value;

                            kvceValue = section.Settings["certificateSubjectName"];
                            if (kvceValue != null)
                                publisher.CertificateSubjectName = kvceValue.Value;

                            kvceValue = section.Settings["certificateThumbprint"];
                            if (kvceValue != null)
                                publisher.CertificateThumbprint = kvceValue.Value;

                            // The same hash defaults apply as in the ClickOnce branch: SHA1 is on
                            // unless the value is "false", and SHA256 is off unless it is "true".
                            kvceValue = section.Settings["sha1Enabled"];
                            if (kvceValue != null)
                                publisher.SHA1Enabled = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;

                            kvceValue = section.Settings["sha256Enabled"];
                            if (kvceValue != null)
                                publisher.SHA256Enabled = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            // Checked before the timestamp keys and every later key are read, so a
                            // configuration with both hashes off fails early.
                            if (!publisher.SHA1Enabled && !publisher.SHA256Enabled)
                                throw new ArgumentException("No hash algorithms are selected. You should enable SHA1 and/or SHA256 hash algorithms for signing.");

                            kvceValue = section.Settings["timestampUrl"];
                            if (kvceValue != null)
                                publisher.TimestampUrl = kvceValue.Value;

                            kvceValue = section.Settings["timestampSHA256Url"];
                            if (kvceValue != null)
                                publisher.TimestampSHA256Url = kvceValue.Value;

                            kvceValue = section.Settings["ftpAnonymous"];
                            // FTP flags are stored as 1 or 0 rather than as bool. Anonymous
                            // defaults to 1 unless the value is "false"; passive mode defaults to
                            // 0 unless the value is "true".
                            if (kvceValue != null)
                                publisher.FtpAnonimous = (kvceValue.Value.ToLowerInvariant() == "false") ? 0 : 1;

                            // FTP credentials are stored as given. They are not checked here, even
                            // when ftpAnonymous is on.
                            kvceValue = section.Settings["ftpUserName"];
                            if (kvceValue != null)
                                publisher.FtpUserName = kvceValue.Value;

                            kvceValue = section.Settings["ftpPassword"];
                            if (kvceValue != null)
                                publisher.FtpPassword = kvceValue.Value;

                            kvceValue = section.Settings["ftpPassiveMode"];
                            if (kvceValue != null)
                                publisher.FtpPassiveMode = (kvceValue.Value.ToLowerInvariant() == "true") ? 1 : 0;

                            // Quiet install is off unless the value is exactly "true".
                            kvceValue = section.Settings["quietModeDuringInstall"];
                            if (kvceValue != null)
                                publisher.QuietModeDuringInstall = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            kvceValue = section.Settings["requiresElevation"];
                            if (kvceValue != null)
                                publisher.RequiresElevation = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            // Quiet uninstall, by contrast, is on unless the value is exactly
                            // "false".
                            kvceValue = section.Settings["quietModeDuringUninstall"];
                            if (kvceValue != null)
                                publisher.QuietModeDuringUninstall = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;

                            // The downloader window is shown unless the value is exactly "false".
                            kvceValue = section.Settings["showDownloaderWindow"];
                            if (kvceValue != null)
                                publisher.ShowDownloaderWindow = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;

                            kvceValue = section.Settings["showRunningApplicationsWarning"];
                            if (kvceValue != null)
                                publisher.ShowRunningApplicationsWarning = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;

                            // Stored as raw text with no parsing.
                            kvceValue = section.Settings["showRunningApplicationsDialogButtons"];
                            if (kvceValue != null)
                                publisher.ShowRunningApplicationsDialogButtons = kvceValue.Value;

                            // Version info signing is on unless the value is exactly "false".
                            kvceValue = section.Settings["signVersionInfo"];
                            if (kvceValue != null)
                                publisher.SignVersionInfo = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;

                            // Passed through unchanged to the publisher.
                            kvceValue = section.Settings["checkForUpdateReturnString"];
                            if (kvceValue != null)
                                publisher.CheckForUpdateReturnString = kvceValue.Value;

                            kvceValue = section.Settings["createSetupExe"];
                            if (kvceValue != null)
                                publisher.CreateSetupExe = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            // Off unless the value is exactly "true".
                            kvceValue = section.Settings["generateMultiLanguagePrerequisites"];
                            if (kvceValue != null)
                                publisher.GenerateMultiLanguagePrerequisites = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            kvceValue = section.Settings["downloadFromVendorWebSite"];
                            if (kvceValue != null)
                                publisher.DownloadFromVendor = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            kvceValue = section.Settings["downloadFromCustomLocation"];
                            if (kvceValue != null)
                                publisher.DownloadFromCustomLocation = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            kvceValue = section.Settings["prerequisitesCustomLocation"];
                            if (kvceValue != null)
                                publisher.PrerequisitesCustomLocation = kvceValue.Value;

                            // Required further down, where a ".exe" suffix is stripped to form the
                            // base name for the updater and service files.
                            kvceValue = section.Settings["downloaderFileName"];
                            if (kvceValue != null)
                                publisher.DownloaderFileName = kvceValue.Value;

                            kvceValue = section.Settings["preBuildCommandLine"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                            {
                                publisher.PreBuildCommandLine = kvceValue.Value;
                                // $(PublisherDir) expands to ExeDirectory with exactly one
                                // trailing backslash. For example, C:\tools\pub gives
                                // "C:\tools\pub\" in the command line.
                                publisher.PreBuildCommandLine = publisher.PreBuildCommandLine.Replace("$(PublisherDir)", publisher.ExeDirectory.EndsWith(@"\") ? publisher.ExeDirectory : publisher.ExeDirectory + @"\");
                            }

                            // String.Replace expands every $(PublisherDir) token in the line, here
                            // as in the pre-build line.
                            kvceValue = section.Settings["postBuildCommandLine"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                            {
                                publisher.PostBuildCommandLine = kvceValue.Value;
                                publisher.PostBuildCommandLine = publisher.PostBuildCommandLine.Replace("$(PublisherDir)", publisher.ExeDirectory.EndsWith(@"\") ? publisher.ExeDirectory : publisher.ExeDirectory + @"\");
                            }

                            // Hash checking is on unless the value is exactly "false"; removing
                            // previous versions is off unless it is exactly "true".
                            kvceValue = section.Settings["enableHashChecking"];
                            if (kvceValue != null)
                                publisher.EnableHashChecking = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;

                            kvceValue = section.Settings["removePreviousVersions"];
                            if (kvceValue != null)
                                publisher.RemovePrevVersions = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            kvceValue = section.Settings["downloaderWindowTitle"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                            {
                                // Downloader title and progress text are cut to their first 256
                                // characters.
                                if (kvceValue.Value.Length > 256)
                                    publisher.DownloaderTitle = kvceValue.Value.Substring(0, 256);
                                else
                                    publisher.DownloaderTitle = kvceValue.Value;
                            }

                            kvceValue = section.Settings["downloaderProgressText"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                            {
                                // Same 256-character cut as the title. A 300-character text keeps
                                // characters 0 through 255.
                                if (kvceValue.Value.Length > 256)
                                    publisher.DownloaderProgressText = kvceValue.Value.Substring(0, 256);
                                else
                                    publisher.DownloaderProgressText = kvceValue.Value;
                            }

                            // Downloader error text and error URL are stored as given, and empty
                            // values are allowed.
                            kvceValue = section.Settings["downloaderErrorMessage"];
                            if (kvceValue != null)
                                publisher.DownloaderErrorMessage = kvceValue.Value;

                            kvceValue = section.Settings["downloaderErrorUrl"];
                            if (kvceValue != null)
                                publisher.DownloaderErrorUrl = kvceValue.Value;

                            // Stored only when it has a value, as one raw string.
                            kvceValue = section.Settings["additionalInstallationURLs"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                                publisher.AdditionalInstallationURLs = kvceValue.Value;

                            // Unlike most flags, an empty value is ignored here, so "" leaves
                            // EnableDynamicURL at the publisher's default rather than setting it
                            // to false.
                            kvceValue = section.Settings["enableDynamicUrl"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                                publisher.EnableDynamicURL = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            // The dynamic URL prefix, suffix, path and period are each stored only
                            // when they have a value, as raw text.
                            kvceValue = section.Settings["dynamicUrlDomainPrefix"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                                publisher.DynamicURLPrefix = kvceValue.Value;

                            kvceValue = section.Settings["dynamicUrlDomainSuffix"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                                publisher.DynamicURLSuffix = kvceValue.Value;

                            kvceValue = section.Settings["dynamicUrlPath"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                                publisher.DynamicURLPath = kvceValue.Value;

                            kvceValue = section.Settings["dynamicUrlPeriod"];
                            if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value))
                                publisher.DynamicURLPeriod = kvceValue.Value;

                            kvceValue = section.Settings["prerequisites"];
                            if (kvceValue != null)
                            {
                                string[] fileItems;
                                // Parsed the same way as in the ClickOnce branch: names are split
                                // on semicolons and trimmed, blanks are skipped and duplicates are
                                // merged.
                                fileItems = kvceValue.Value.Split(';');
                                if (fileItems.Length > 0)
                                {
                                    foreach (string fileItem in fileItems)
                                    {
                                        string item = fileItem.Trim();
                                        if (!string.IsNullOrEmpty(item))
                                        {
                                            publisher.Prerequisites[item] = "";
                                            hasPrereqs = true;
                                        }
                                    }
                                }
                            }

                            // InstallerFilePath stays unset if installerFile is missing or empty.
                            // In that case the run stops here with the msi-not-found message.
                            if (!File.Exists(publisher.InstallerFilePath))
                                throw new FileNotFoundException("The msi file '" + publisher.InstallerFilePath + "' is not found.");

                            // A missing or empty publishing location stops the run before it is
                            // parsed.
                            if (string.IsNullOrEmpty(publisher.PublishingLocation))
                                throw new FileNotFoundException("The publishing location is not specified.");

                            // A local copy is parsed by ref, and the rewritten form is what gets
                            // stored back on the publisher below.
                            string strTargetLocation = publisher.PublishingLocation;
                            // The parsed type is kept on the publisher, and it also becomes the
                            // install type when no installationUrl is given.
                            publisher.PublishType = Utilities.ParseTargetLocation(ref strTargetLocation, publisher.ExeDirectory);

                            // ClickTwice output must be written to FTP, a local folder or a server
                            // share. An http location is refused as a publishing target.
                            if (publisher.PublishType == Utilities.PublishType.WebSite)
                                throw new ApplicationException("The publishing location is not correctly formed.");

                            // For FTP, the location keeps a trailing slash so that the version
                            // info file name is joined under it.
                            if (publisher.PublishType == Utilities.PublishType.Ftp)
                            {
                                strTargetLocation = PathUtil.AddTrailingSlash(strTargetLocation);
                                // FTP locations are combined as URLs and file locations with
                                // Path.Combine. Either way, version_info.xml ends up directly
                                // under the trailing-slashed location.
                                publisher.PublishingVersionInfo = PathUtil.CombineUrl(strTargetLocation, "version_info.xml");
                                // The stored publishing location is replaced by the normalized
                                // form that ends in a slash.
                                publisher.PublishingLocation = strTargetLocation;
                            }
                            else if ((publisher.PublishType == Utilities.PublishType.Local) || (publisher.PublishType == Utilities.PublishType.Server))
                            {
                                // Local folders and server shares use file-system joining instead
                                // of URL joining.
                                strTargetLocation = PathUtil.AddTrailingSlash(strTargetLocation);
                                publisher.PublishingVersionInfo = Path.Combine(strTargetLocation, "version_info.xml");
                                publisher.PublishingLocation = strTargetLocation;
                            }
                            else
                                throw new ApplicationException("The publishing location is not correctly formed.");

                            // When no installationUrl is given, users install from the same
                            // location that is published to.
                            if (string.IsNullOrEmpty(publisher.InstallationUrl))
                            {
                                // The install location copies the trailing-slashed publishing
                                // location and its type. An FTP publishing location with no
                                // installationUrl is therefore refused by the FTP install check
                                // below.
                                publisher.InstallationUrl = strTargetLocation;
                                publisher.InstallType = publisher.PublishType;
                            }
                            else
                            {
                                // InstallationUrl is passed by ref, so ParseTargetLocation may
                                // rewrite it in place before the type checks below.
                                publisher.InstallType = Utilities.ParseTargetLocation(ref publisher.InstallationUrl, publisher.ExeDirectory);
                                // A location that parses to no known type is refused.
                                if (publisher.InstallType == Utilities.PublishType.None)
                                    throw new ApplicationException("The installation Url is not correctly formed.");
                                // A local install path is made absolute against ExeDirectory
                                // before the trailing slash is added.
                                if (publisher.InstallType == Utilities.PublishType.Local)
                                    publisher.InstallationUrl = PathUtil.Resolve(publisher.InstallationUrl, publisher.ExeDirectory);

                                // Every explicit installation URL ends with a trailing slash after
                                // this step.
                                publisher.InstallationUrl = PathUtil.AddTrailingSlash(publisher.InstallationUrl);
                            }
                            // As in the publish dialog, users can't install from an FTP server.
                            if (publisher.InstallType == Utilities.PublishType.Ftp)
                                throw new ApplicationException("The installation Url can't point to an FTP server. It can be a file share or a Web site.");

                            // The downloader name is required because the updater and service file
                            // names are built from it.
                            if (string.IsNullOrEmpty(publisher.DownloaderFileName))
                                throw new FileNotFoundException("The downloader file name is not specified.");
                            // ".exe" is stripped in any letter case. The name "Setup.EXE" gives
                            // the base "Setup", from which the updater name "Setup.updater" and
                            // the service name "Setup.service" are derived.
                            if (publisher.DownloaderFileName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                                publisher.DownloaderFileName = Path.GetFileNameWithoutExtension(publisher.DownloaderFileName);
                            publisher.UpdaterFileName = publisher.DownloaderFileName + ".updater";
                            publisher.UpdaterServiceFileName = publisher.DownloaderFileName + ".service";

                            // The certificate rules match the ClickOnce branch: a file is needed
                            // only when there is no subject name or thumbprint. The missing-file
                            // message differs.
                            if (string.IsNullOrEmpty(publisher.CertificateSubjectName) && string.IsNullOrEmpty(publisher.CertificateThumbprint))
                            {
                                if (string.IsNullOrEmpty(publisher.CertificateFilePath))
                                    throw new FileNotFoundException("The certificate file or key are not specified.");
                                if (!File.Exists(publisher.CertificateFilePath))
                                    throw new FileNotFoundException("The certificate '" + publisher.CertificateFilePath + "' is not found.");
                            }
                            else
                            {
                                StoreName storeName = StoreName.My;
                                X509Certificate2 cert = null;

                                if (!string.IsNullOrEmpty(publisher.CertificateThumbprint))
                                {
                                    WriteDebugMessage(string.Format("Searching for the certificate with thumbprint '{0}'...", publisher.CertificateThumbprint));
                                    // The thumbprint search comes first, and the subject search
                                    // runs only if it returns null.
                                    cert = publisher.GetCertificateByThumbprint(publisher.CertificateThumbprint, out storeName);
                                }

                                if ((cert == null) && !string.IsNullOrEmpty(publisher.CertificateSubjectName))
                                {
                                    WriteDebugMessage(string.Format("Searching for the '{0}' certificate...", publisher.CertificateSubjectName));
                                    cert = publisher.GetCertificateBySubject(publisher.CertificateSubjectName, out storeName);
                                }

                                if (cert != null)
                                {
                                    WriteDebugMessage(string.Format("The '{0}' certificate is found.", cert.Subject));
                                    // The store certificate and its identity, hash and store name,
                                    // are recorded just as in the ClickOnce branch.
                                    publisher.CertificateObject = cert;
                                    publisher.CertificateFromStore = true;
                                    publisher.CertificateHash = cert.GetCertHashString();
                                    publisher.CertificateStoreName = storeName.ToString();
                                }
                                else
                                    throw new CryptographicException("The certificate is not found in the store.");
                            }

                            // Optional files are checked only when a path was configured. An unset
                            // icon or custom action assembly passes.
                            if (!string.IsNullOrEmpty(publisher.IconFilePath) && !File.Exists(publisher.IconFilePath))
                                throw new FileNotFoundException("The icon file '" + publisher.IconFilePath + "' is not found.");
                            if (!string.IsNullOrEmpty(publisher.CustomActionFilePath) && !File.Exists(publisher.CustomActionFilePath))
                                throw new FileNotFoundException("The custom action assembly '" + publisher.CustomActionFilePath + "' is not found.");

                            // Receives the semicolon-separated public type names that
                            // CollectAssemblyPublicTypes reports for the assembly.
                            string restTypes;
                            // The custom action class is validated only when the assembly exposes
                            // public types matching the given module type. When that collection
                            // call returns false, no check is made at all.
                            if(!string.IsNullOrEmpty(publisher.CustomActionClassName) && 
                                !string.IsNullOrEmpty(publisher.CustomActionFilePath) && 
                                Utilities.CollectAssemblyPublicTypes(publisher.CustomActionFilePath, "ObroVik.Deployment.OBDELIXClickTwiceModule", out restTypes))
                            {
                                // The class name must equal one of the reported names for the run
                                // to go on.
                                bool customActionClassFound = false;
                                // The comparison is exact and case-sensitive against each
                                // semicolon-separated type name.
                                foreach(string restType in restTypes.Split(';'))
                                    if(publisher.CustomActionClassName.Equals(restType))
                                    {
                                        customActionClassFound = true;
                                        break;
                                    }
                                if (!customActionClassFound)
                                    throw new ArgumentException("The '" + publisher.CustomActionClassName + "' custom action class is not found in the '" + publisher.CustomActionFilePath + "' assembly.");
                            }

                            // The bootstrapper check and LoadPrerequisites follow the same rule as
                            // in the ClickOnce branch.
                            if (hasPrereqs && publisher.CreateSetupExe)
                            {
                                if (string.IsNullOrEmpty(publisher.BootstrapperDirectory))
                                    throw new FileNotFoundException("The path of the bootstrapper's directory is not specified.");
                                if (!Directory.Exists(publisher.BootstrapperDirectory))
                                    throw new FileNotFoundException("Can't find the bootstrapper's directory.");

                                publisher.LoadPrerequisites();
                            }

                            // The automatic-update settings are read only when auEnabled is
                            // exactly "true". Otherwise every au* key is ignored.
                            kvceValue = section.Settings["auEnabled"];
                            // AUEnabled is set only when the key is present. If it is absent, the
                            // publisher's own default decides whether the block below runs.
                            if (kvceValue != null)
                                publisher.AUEnabled = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;
                            if (publisher.AUEnabled)
                            {
                                kvceValue = section.Settings["auCheckForUpdatesOn"];
                                if (kvceValue != null)
                                {
                                    // The three check modes are mutually exclusive. Any value
                                    // other than "close" or "background" selects checking when the
                                    // host runs.
                                    publisher.AUCheckWhenHostRun = false;
                                    publisher.AUCheckWhenHostClose = false;
                                    publisher.AUCheckEvery = false;
                                    if (kvceValue.Value.ToLowerInvariant() == "close")
                                        publisher.AUCheckWhenHostClose = true;
                                    else if (kvceValue.Value.ToLowerInvariant() == "background")
                                        publisher.AUCheckEvery = true;
                                    else
                                        publisher.AUCheckWhenHostRun = true;
                                }
                                // Unloading the updater after a check is off unless the value is
                                // exactly "true".
                                kvceValue = section.Settings["auUnloadUpdaterAfterCheckForUpdates"];
                                if (kvceValue != null)
                                    publisher.AUUnloadUpdater = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;
                                kvceValue = section.Settings["auCheckForUpdatesInterval"];
                                if (kvceValue != null)
                                {
                                    // Int32.Parse throws on non-numeric text, which ends the run.
                                    // Zero or negative values are raised to 1. The other au
                                    // interval settings follow the same rule.
                                    publisher.AUNumCheckEvery = Int32.Parse(kvceValue.Value);
                                    // "0" and "-5" both become 1, while "12" stays 12.
                                    if (publisher.AUNumCheckEvery <= 0)
                                        publisher.AUNumCheckEvery = 1;
                                }
                                kvceValue = section.Settings["auCheckForUpdatesTimeUnit"];
                                if (kvceValue != null)
                                {
                                    // The time unit defaults to hours for unknown text, and the
                                    // reminder unit defaults to days.
                                    if (kvceValue.Value.ToLowerInvariant() == "minutes")
                                        publisher.AUSelectorCheckEvery = ClickTwicePublisher.CheckUpdatesIntervalUnits.Minutes;
                                    else if (kvceValue.Value.ToLowerInvariant() == "days")
                                        publisher.AUSelectorCheckEvery = ClickTwicePublisher.CheckUpdatesIntervalUnits.Days;
                                    else
                                        publisher.AUSelectorCheckEvery = ClickTwicePublisher.CheckUpdatesIntervalUnits.Hours;
                                }
                                // Running at Windows startup is on unless the value is exactly
                                // "false".
                                kvceValue = section.Settings["auRunAtWindowsStartup"];
                                if (kvceValue != null)
                                    publisher.AURunOnWindowsStart = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;
                                kvceValue = section.Settings["auRemindInterval"];
                                if (kvceValue != null)
                                {
                                    // A value beyond the Int32 range, such as 3000000000, makes
                                    // Int32.Parse throw OverflowException, which also ends the
                                    // run.
                                    publisher.AUNumRemindMe = Int32.Parse(kvceValue.Value);
                                    if (publisher.AUNumRemindMe <= 0)
                                        publisher.AUNumRemindMe = 1;
                                }
                                kvceValue = section.Settings["auRemindTimeUnit"];
                                if (kvceValue != null)
                                {
                                    // "hours" and "weeks" are recognized; any other text,
                                    // including "minutes", selects days.
                                    if (kvceValue.Value.ToLowerInvariant() == "hours")
                                        publisher.AUSelectorNumRemindMe = ClickTwicePublisher.RemindUpdatesIntervalUnits.Hours;
                                    else if (kvceValue.Value.ToLowerInvariant() == "weeks")
                                        publisher.AUSelectorNumRemindMe = ClickTwicePublisher.RemindUpdatesIntervalUnits.Weeks;
                                    else
                                        publisher.AUSelectorNumRemindMe = ClickTwicePublisher.RemindUpdatesIntervalUnits.Days;
                                }
                                kvceValue = section.Settings["auRunningAppWarningInterval"];
                                if (kvceValue != null)
                                {
                                    // The running-application and new-version warning intervals
                                    // use the same parse-and-raise-to-1 rule as the check
                                    // interval.
                                    publisher.AUNumRunningHostInterval = Int32.Parse(kvceValue.Value);
                                    if (publisher.AUNumRunningHostInterval <= 0)
                                        publisher.AUNumRunningHostInterval = 1;
                                }
                                kvceValue = section.Settings["auNewVersionWarningInterval"];
                                if (kvceValue != null)
                                {
                                    publisher.AUNumNewVersionInterval = Int32.Parse(kvceValue.Value);
                                    if (publisher.AUNumNewVersionInterval <= 0)
                                        publisher.AUNumNewVersionInterval = 1;
                                }
                                // Automatic download is on unless the value is exactly "false";
                                // letting the user exit is off unless it is exactly "true".
                                kvceValue = section.Settings["auUpdaterAutoDownload"];
                                if (kvceValue != null)
                                    publisher.AUUpdaterAutoDownload = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;
                                kvceValue = section.Settings["auAllowUserExit"];
                                if (kvceValue != null)
                                    publisher.AUAllowExit = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;
                                // The icon, taskbar, tray and skip-button flags below each keep
                                // their own default: those compared with "false" default to on,
                                // and those compared with "true" default to off.
                                kvceValue = section.Settings["auShowAppIcon"];
                                if (kvceValue != null)
                                    publisher.AUShowAppIcon = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;
                                kvceValue = section.Settings["auShowInTaskBar"];
                                if (kvceValue != null)
                                    publisher.AUShowInTaskBar = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;
                                kvceValue = section.Settings["auAllowTrayNotifications"];
                                if (kvceValue != null)
                                    publisher.AUAllowNotifications = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;
                                kvceValue = section.Settings["auAlwaysShowTrayIcon"];
                                if (kvceValue != null)
                                    publisher.AUAlwaysShowTrayIcon = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;
                                kvceValue = section.Settings["auShowSkipButton"];
                                if (kvceValue != null)
                                    publisher.AUShowSkipVersion = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;
                                kvceValue = section.Settings["auUseDoubleClickForNotifyIcon"];
                                if (kvceValue != null)
                                    publisher.AUUseDoubleClickForNotifyIcon = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;
                                // Log generation is on unless the value is exactly "false". The
                                // log folder that follows is validated separately.
                                kvceValue = section.Settings["auGenerateUpdaterLog"];
                                if (kvceValue != null)
                                    publisher.AUGenerateUpdaterLog = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;
                                kvceValue = section.Settings["auUpdaterLogLocation"];
                                // A log location is accepted only if its template resolves to a
                                // non-empty path for a sample file name. Otherwise the previous
                                // value is kept.
                                if ((kvceValue != null) && !string.IsNullOrEmpty(kvceValue.Value) && !string.IsNullOrEmpty(Utilities.ParseFilePathTemplate(kvceValue.Value, "test.log", string.Empty)))
                                    publisher.AUUpdaterLogDir = kvceValue.Value;
                                kvceValue = section.Settings["auUpdaterWindowPosition"];
                                if (kvceValue != null)
                                {
                                    // Only "screencenter" selects the screen center; any other
                                    // text places the updater window at the system tray.
                                    if (kvceValue.Value.ToLowerInvariant() == "screencenter")
                                        publisher.AUSelectorWindowPos = ClickTwicePublisher.UpdaterWindowPositions.ScreenCenter;
                                    else
                                        publisher.AUSelectorWindowPos = ClickTwicePublisher.UpdaterWindowPositions.SystemTray;
                                }
                                // Silent update, system log, quiet MSI and the completion dialog
                                // are each off unless the value is exactly "true".
                                kvceValue = section.Settings["auSilentUpdateMode"];
                                if (kvceValue != null)
                                    publisher.AUUpdaterSilentMode = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;
                                kvceValue = section.Settings["auWriteToSystemLog"];
                                if (kvceValue != null)
                                    publisher.AUWriteToSysLog = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;
                                kvceValue = section.Settings["auQuietUpdateMode"];
                                if (kvceValue != null)
                                    publisher.AUQuietMSIMode = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;
                                kvceValue = section.Settings["auShowUpdateCompleteDialog"];
                                if (kvceValue != null)
                                    publisher.AUShowUpdateComplete = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;
                            }

                            // These keys are read whether or not automatic updating is enabled.
                            // The downloader flag defaults to on and the updater flag to off.
                            kvceValue = section.Settings["enableCAForDownloader"];
                            if (kvceValue != null)
                                publisher.UseCAForDownloader = (kvceValue.Value.ToLowerInvariant() == "false") ? false : true;

                            kvceValue = section.Settings["enableCAForUpdater"];
                            if (kvceValue != null)
                                publisher.UseCAForUpdater = (kvceValue.Value.ToLowerInvariant() == "true") ? true : false;

                            // Publishes using every value gathered above, and any exception it
                            // throws is reported by the catch below.
                            publisher.Run();
                            // Prints the normalized publishing location, which ends with a
                            // trailing slash after the earlier processing.
                            Console.WriteLine("Publisher: Successfully published: " + publisher.PublishingLocation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure path sets exit code 1, so a calling script can tell success (0)
                // from failure.
                Environment.ExitCode = 1;
                // The blank line sets the failure text apart from any output written before the
                // exception.
                Console.WriteLine(string.Empty);
                // Only the outermost message is printed here, for example "Publisher failed. The
                // publishing location is not specified."
                Console.WriteLine("Publisher failed. " + ex.Message);

                // Only the first inner exception is printed. Deeper causes appear only through the
                // stack trace.
                if (ex.InnerException != null)
                    Console.WriteLine("Publisher error (inner exception): " + ex.InnerException.Message);

                // The stack trace is printed whenever one exists, which is the case for any
                // exception that was actually thrown.
                if (!string.IsNullOrEmpty(ex.StackTrace))
                    Console.WriteLine("Publisher error (stack trace): " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Called before and after each certificate store search in both branches with a formatted
        /// progress text. It is public and static so that it can be called without an instance.
        /// </summary>
        static public void WriteDebugMessage(string text)
        {
        }
    }
}
