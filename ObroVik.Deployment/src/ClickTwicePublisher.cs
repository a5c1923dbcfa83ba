using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ObroVik.MSI;
using ObroVik.Projects.Common;

namespace ObroVik.Deployment
{
    /// <summary>
    /// The ClickTwice (MSI) publisher: the settings that Program reads from
    /// clickTwice.Settings, with the defaults that the settings imply.
    /// </summary>
    internal class ClickTwicePublisher : Publisher
    {
        public enum CheckUpdatesIntervalUnits { Minutes, Hours, Days }
        public enum RemindUpdatesIntervalUnits { Hours, Days, Weeks }
        public enum UpdaterWindowPositions { SystemTray, ScreenCenter }

        public string InstallerFilePath;
        public string PublishingLocation;
        public string PublishingVersionInfo;
        public string InstallationUrl;
        public Utilities.PublishType PublishType;
        public Utilities.PublishType InstallType;
        public string CustomActionFilePath;
        public string CustomActionClassName;
        public string Edition;
        public string SupportedEditions;
        public string TargetApplicationNames;
        public string TargetFrameworkVersion;
        public string IconFilePath;

        public int FtpAnonimous = 1;
        public string FtpUserName;
        public string FtpPassword;
        public int FtpPassiveMode;

        public bool QuietModeDuringInstall;
        public bool RequiresElevation;
        public bool QuietModeDuringUninstall = true;
        public bool ShowDownloaderWindow = true;
        public string ShowRunningApplicationsDialogButtons;
        public bool SignVersionInfo = true;
        public string CheckForUpdateReturnString;
        public bool GenerateMultiLanguagePrerequisites;
        public string DownloaderFileName;
        public string UpdaterFileName;
        public string UpdaterServiceFileName;
        public string PreBuildCommandLine;
        public string PostBuildCommandLine;
        public bool EnableHashChecking = true;
        public bool RemovePrevVersions;
        public string DownloaderTitle;
        public string DownloaderProgressText;
        public string DownloaderErrorMessage;
        public string DownloaderErrorUrl;
        public string AdditionalInstallationURLs;
        public bool EnableDynamicURL;
        public string DynamicURLPrefix;
        public string DynamicURLSuffix;
        public string DynamicURLPath;
        public string DynamicURLPeriod;

        public bool AUEnabled;
        public bool AUCheckWhenHostRun = true;
        public bool AUCheckWhenHostClose;
        public bool AUCheckEvery;
        public bool AUUnloadUpdater;
        public int AUNumCheckEvery = 1;
        public CheckUpdatesIntervalUnits AUSelectorCheckEvery = CheckUpdatesIntervalUnits.Hours;
        public bool AURunOnWindowsStart = true;
        public int AUNumRemindMe = 1;
        public RemindUpdatesIntervalUnits AUSelectorNumRemindMe = RemindUpdatesIntervalUnits.Days;
        public int AUNumRunningHostInterval = 1;
        public int AUNumNewVersionInterval = 1;
        public bool AUUpdaterAutoDownload = true;
        public bool AUAllowExit;
        public bool AUShowAppIcon = true;
        public bool AUShowInTaskBar;
        public bool AUAllowNotifications = true;
        public bool AUAlwaysShowTrayIcon;
        public bool AUShowSkipVersion = true;
        public bool AUUseDoubleClickForNotifyIcon;
        public bool AUGenerateUpdaterLog = true;
        public string AUUpdaterLogDir;
        public UpdaterWindowPositions AUSelectorWindowPos = UpdaterWindowPositions.SystemTray;
        public bool AUUpdaterSilentMode;
        public bool AUWriteToSysLog;
        public bool AUQuietMSIMode;
        public bool AUShowUpdateComplete;
        public bool UseCAForDownloader = true;
        public bool UseCAForUpdater;

        /// <summary>
        /// Publishes the MSI as the publish dialog does: in a temporary folder it lays out
        /// version_info.xml and &lt;LCID&gt;\&lt;version&gt;\ with the MSI, the downloader, the
        /// prerequisites and the custom action, signs them, and copies them to the publishing
        /// location (a folder or an FTP site), between the pre- and post-build command lines.
        /// </summary>
        public override void Run()
        {
            RunCommandLine(PreBuildCommandLine);
            // Each run gets its own temporary folder, which the finally block removes. The
            // post-build command runs only when publishing succeeded. A failing pre-build command
            // stops the run before anything is made.
            string tempDir = Path.Combine(Path.GetTempPath(), "ClickTwice" + Guid.NewGuid().ToString("N"));
            try
            {
                ClickTwicePublication publication = ReadMsi();
                string root = Path.Combine(tempDir, "Publish");
                Directory.CreateDirectory(root);
                string versionInfo = Path.Combine(root, "version_info.xml");
                // The existing version_info.xml is fetched first, so this version is added to the
                // list rather than replacing it. A failed FTP download is rethrown only when the
                // file exists; a missing file means a first publication.
                if (PublishType == Utilities.PublishType.Ftp)
                {
                    try { Utilities.FtpDownloadFile(PublishingVersionInfo, versionInfo, FtpAnonimous, FtpUserName, FtpPassword); }
                    catch (Exception)
                    {
                        if (Utilities.FtpFileExists(PublishingVersionInfo, FtpCredentials(), FtpPassiveMode))
                            throw;
                    }
                }
                else if (File.Exists(Path.Combine(Location(), "version_info.xml")))
                    File.Copy(Path.Combine(Location(), "version_info.xml"), versionInfo);

                // Files are laid out as language\version. For example, ProductLanguage 1033 and
                // ProductVersion 1.0.5 give "1033\1.0.5".
                string versionPath = Path.Combine(publication.msiLanguage.ToString(), publication.msiVersion);
                string versionFolder = Path.Combine(root, versionPath);
                Directory.CreateDirectory(versionFolder);
                string msiCopy = Path.Combine(versionFolder, Path.GetFileName(InstallerFilePath));
                File.Copy(InstallerFilePath, msiCopy, true);

                string targetUrl = InstallationUrl;
                string prerequisitesFolder = Path.Combine(versionFolder, "prerequisites");
                SortedList prerequisites = new SortedList();
                if (publication.msiCreatePrerequisites)
                {
                    Directory.CreateDirectory(prerequisitesFolder);
                    BuildSetup(Path.GetFileName(InstallerFilePath), publication.msiProductName, prerequisitesFolder, null);
                    foreach (string file in Directory.GetFiles(prerequisitesFolder, "*", SearchOption.AllDirectories))
                        prerequisites[file.Substring(prerequisitesFolder.Length + 1)] = file;
                }

                SortedList actions = new SortedList();
                if (!string.IsNullOrEmpty(CustomActionFilePath))
                    ClickTwicePublication.CopyCustomAction(CustomActionFilePath, versionFolder, IntPtr.Zero, actions);

                X509Certificate2 cert = CertificateObject;
                if (cert == null)
                    cert = string.IsNullOrEmpty(CertificatePassword) ? new X509Certificate2(CertificateFilePath) : new X509Certificate2(CertificateFilePath, CertificatePassword);
                ClickTwicePublication.ValidateCertificate(cert, CertificateFromStore ? CertificateHash : CertificateFilePath);

                // The downloader is built in the temporary folder, outside the published root, and
                // only its finished copy goes into the version folder.
                string downloader = Path.Combine(tempDir, publication.downloaderFileName);
                ClickTwicePublication.ExtractResource("ObroVik.IE.Wizard.Publish.bootstrapperexe_unmanaged", "bootstrapper", downloader);
                publication.UpdateBootstraperResources(tempDir, downloader, targetUrl, prerequisitesFolder, cert, SHA1Enabled, SHA256Enabled, TimestampUrl, TimestampSHA256Url);
                string actualDownloader = Path.Combine(versionFolder, publication.downloaderFileName);
                File.Copy(downloader, actualDownloader, true);
                // A new version_info.xml is created only when none was fetched from the publishing
                // location.
                if (!File.Exists(versionInfo))
                    publication.CreateVersionInfo(versionInfo, actualDownloader, msiCopy, targetUrl, actions, prerequisites);
                List<string> signed = new List<string>(new string[] { actualDownloader, msiCopy, Path.Combine(prerequisitesFolder, "setup.exe") });
                // Lists of XML version 1 or lower also get the downloader as setup.exe in the
                // version folder, and that copy is signed too.
                if (ClickTwicePublication.GetXMLVersion(versionInfo) <= 1)
                {
                    File.Copy(downloader, Path.Combine(versionFolder, "setup.exe"), true);
                    signed.Add(Path.Combine(versionFolder, "setup.exe"));
                }
                if (SignVersionInfo)
                {
                    // The list is signed once before the binaries, and the hash is saved against
                    // the unsigned downloader. Signing the binaries changes them, so the list is
                    // then updated and signed again; changing this order leaves the list with
                    // stale entries.
                    Signer.SignXMLFile(cert, versionInfo);
                    Signer.SaveHash(versionInfo, actualDownloader, "ObroVik.IE.Wizard.Resources.fp.exe");
                }
                else
                    Signer.RemoveSignatureFromXMLFile(versionInfo);
                if (!string.IsNullOrEmpty(CustomActionFilePath))
                    signed.Add(Path.Combine(Path.Combine(versionFolder, "actions"), Path.GetFileName(CustomActionFilePath)));
                // Files that were not produced, such as the prerequisites' setup.exe when none are
                // built, are skipped.
                foreach (string file in signed)
                    if (File.Exists(file))
                        Signer.SignBinaryFile(cert, file, SHA1Enabled, SHA256Enabled, TimestampUrl, TimestampSHA256Url);
                publication.UpdateVersionInfo(versionInfo, actualDownloader, msiCopy, targetUrl, actions, prerequisites);
                if (SignVersionInfo)
                    Signer.SignXMLFile(cert, versionInfo);
                else
                    Signer.RemoveSignatureFromXMLFile(versionInfo);

                if (PublishType == Utilities.PublishType.Ftp)
                    UploadToFtp(root, publication.msiLanguage.ToString(), publication.msiVersion);
                else
                {
                    string location = Location();
                    Directory.CreateDirectory(location);
                    // The list is overwritten. The target version folder is deleted first, so
                    // files dropped from this build of the same version do not remain.
                    File.Copy(versionInfo, Path.Combine(location, "version_info.xml"), true);
                    string target = Path.Combine(location, versionPath);
                    if (Directory.Exists(target))
                        Directory.Delete(target, true);
                    ClickTwicePublication.CopyAll(versionFolder, target, null, null);
                }
            }
            finally
            {
                if (Directory.Exists(tempDir))
                    Directory.Delete(tempDir, true);
            }
            RunCommandLine(PostBuildCommandLine);
        }

        /// <summary>The publishing folder, from the working directory when it is relative; its trailing backslash is no separator off Windows.</summary>
        string Location()
        {
            return PathUtil.Resolve(PublishingLocation.TrimEnd('\\'), ExeDirectory);
        }

        /// <summary>The product, its options and the downloader's name, from the MSI and the settings.</summary>
        ClickTwicePublication ReadMsi()
        {
            ClickTwicePublication p = new ClickTwicePublication();
            IntPtr db, summary, view, record = IntPtr.Zero;
            // The database is opened read-only and closed in the finally block. Each record handle
            // is closed inside its loop.
            Check(MsiInterop.MsiOpenDatabase(InstallerFilePath, MsiDbPersistMode.ReadOnly, out db));
            try
            {
                Check(MsiInterop.MsiGetSummaryInformation(db, null, 0, out summary));
                p.msiProductAuthor = SummaryString(summary, SummaryProperty.PIDSI_AUTHOR);
                p.msiDescription = SummaryString(summary, SummaryProperty.PIDSI_COMMENTS);
                MsiInterop.MsiCloseHandle(summary);
                Check(MsiInterop.MsiDatabaseOpenView(db, "SELECT * FROM Property", out view));
                Check(MsiInterop.MsiViewExecute(view, IntPtr.Zero));
                while (MsiInterop.MsiViewFetch(view, ref record) == MsiError.NoError)
                {
                    string name = RecordString(record, 1);
                    if (name == "ProductName") p.msiProductName = RecordString(record, 2);
                    else if (name == "ProductCode") p.msiProductCode = RecordString(record, 2);
                    else if (name == "ProductVersion") p.msiVersion = RecordString(record, 2);
                    else if (name == "ProductLanguage") p.msiLanguage = (ushort)Math.Max(0, MsiInterop.MsiRecordGetInteger(record, 2));
                    MsiInterop.MsiCloseHandle(record);
                }
                MsiInterop.MsiCloseHandle(view);
                // As the publish dialog reads them: the first Cancel button's text without its '&' and
                // "{font}" prefix, and the component of the last file named as the primary output (here
                // the custom action assembly; with none, as with no primary output, the last file).
                foreach (string[] row in Rows(db, "SELECT * FROM Control WHERE Type='PushButton'", 2, 10))
                    if (Utilities.IndexOfOBDELIXString(row[0], "Cancel") == 0 && !string.IsNullOrEmpty(row[1]))
                    {
                        p.cancelText = row[1].Replace("&", string.Empty);
                        // The font prefix is removed up to the last '}', so "{\Font}&Cancel" gives
                        // "Cancel".
                        p.cancelText = p.cancelText.StartsWith("{") ? p.cancelText.Remove(0, p.cancelText.LastIndexOf('}') + 1) : p.cancelText;
                        break;
                    }
                string component = string.Empty, primaryOutput = Path.GetFileName(CustomActionFilePath ?? string.Empty);
                // File table fields 3 and 2 are the file name and its component. Component table
                // fields 1 and 2 are the component key and its GUID.
                foreach (string[] row in Rows(db, "SELECT * FROM File", 3, 2))
                    if (row[0].EndsWith(primaryOutput, true, System.Globalization.CultureInfo.InstalledUICulture))
                        component = row[1];
                foreach (string[] row in Rows(db, "SELECT * FROM Component", 1, 2))
                    if (Utilities.CompareOBDELIXStrings(row[0], component))
                        p.componentId = row[1];
            }
            finally
            {
                MsiInterop.MsiCloseHandle(db);
            }
            p.msiLanguagesText = p.msiLanguage.ToString();
            p.databasePath = InstallerFilePath;
            p.viAppName = p.projectName = DownloaderFileName;
            p.downloaderFileName = DownloaderFileName + ".exe";
            p.msiEdition = Edition ?? string.Empty;
            p.msiIconFile = IconFilePath ?? string.Empty;
            p.elevation = RequiresElevation;
            p.supportedApps = 0x40000000;
            // Prerequisites are built only when a setup.exe is wanted and at least one
            // prerequisite is listed.
            p.msiCreatePrerequisites = CreateSetupExe && Prerequisites.Count > 0;
            p.customActionFilePath = CustomActionFilePath ?? string.Empty;
            p.customActionClassName = CustomActionClassName ?? string.Empty;
            p.msiPreferences.showInstallUI = !QuietModeDuringInstall;
            p.msiPreferences.showUninstallUI = !QuietModeDuringUninstall;
            p.msiPreferences.showDownloaderWindow = ShowDownloaderWindow;
            p.msiPreferences.showRunningApplicationsWarning = ShowRunningApplicationsWarning;
            p.msiPreferences.sign = SignVersionInfo;
            p.msiPreferences.multiLangSetup = GenerateMultiLanguagePrerequisites;
            p.msiPreferences.supportedEditions = SupportedEditions ?? string.Empty;
            return p;
        }

        /// <summary>The given string fields of each row of a query; none when the MSI lacks the table (as the dialog, which then reads on without it).</summary>
        static List<string[]> Rows(IntPtr db, string query, params uint[] fields)
        {
            List<string[]> rows = new List<string[]>();
            IntPtr view, record = IntPtr.Zero;
            if (MsiInterop.MsiDatabaseOpenView(db, query, out view) != MsiError.NoError)
                return rows;
            try
            {
                Check(MsiInterop.MsiViewExecute(view, IntPtr.Zero));
                while (MsiInterop.MsiViewFetch(view, ref record) == MsiError.NoError)
                {
                    rows.Add(Array.ConvertAll(fields, field => RecordString(record, field)));
                    MsiInterop.MsiCloseHandle(record);
                }
            }
            finally
            {
                MsiInterop.MsiCloseHandle(view);
            }
            return rows;
        }

        static void Check(MsiError err)
        {
            if (err != MsiError.NoError)
                throw new Win32Exception((int)err);
        }

        static string SummaryString(IntPtr summary, SummaryProperty property)
        {
            // Values must fit the 1024-character buffer; a longer value makes the MSI call fail,
            // and Check throws.
            StringBuilder value = new StringBuilder(1024);
            int length = value.Capacity, number;
            VariantType type;
            System.Runtime.InteropServices.ComTypes.FILETIME time;
            Check(MsiInterop.MsiSummaryInfoGetProperty(summary, (uint)property, out type, out number, out time, value, ref length));
            return value.ToString();
        }

        static string RecordString(IntPtr record, uint field)
        {
            StringBuilder value = new StringBuilder(1024);
            uint length = (uint)value.Capacity;
            Check(MsiInterop.MsiRecordGetString(record, field, value, ref length));
            return value.ToString();
        }

        ICredentials FtpCredentials()
        {
            // Only the value 1 means anonymous; the anonymous login uses an empty password. Any
            // other value uses the user name and password.
            return (FtpAnonimous == 1) ? new NetworkCredential("anonymous", string.Empty) : new NetworkCredential(FtpUserName, FtpPassword);
        }

        /// <summary>Uploads version_info.xml and the version folder through the shared FTP members, keeping the old list until the new one is up.</summary>
        void UploadToFtp(string root, string language, string version)
        {
            ICredentials credentials = FtpCredentials();
            // The old list is kept as version_info_old.xml until the new one is up, and it is
            // restored if the upload fails.
            string old = PathUtil.CombineUrl(PublishingLocation, "version_info_old.xml");
            Utilities.FtpCreateDirectory(PublishingLocation, credentials, FtpPassiveMode);
            if (Utilities.FtpFileExists(PublishingVersionInfo, credentials, FtpPassiveMode))
            {
                // An old copy left by an earlier run is removed so the rename can take its name.
                // If the rename fails, the list is deleted, and the old copy cannot be restored.
                Utilities.FtpDeleteFile(old, credentials, FtpPassiveMode);
                if (!Utilities.FtpFileRename(PublishingVersionInfo, "version_info_old.xml", credentials, FtpPassiveMode))
                    Utilities.FtpDeleteFile(PublishingVersionInfo, credentials, FtpPassiveMode);
            }
            try
            {
                FtpUpload(Path.Combine(root, "version_info.xml"), PublishingVersionInfo, credentials);
            }
            catch (Exception)
            {
                if (Utilities.FtpFileExists(old, credentials, FtpPassiveMode))
                {
                    Utilities.FtpDeleteFile(PublishingVersionInfo, credentials, FtpPassiveMode);
                    Utilities.FtpFileRename(old, "version_info.xml", credentials, FtpPassiveMode);
                }
                throw;
            }
            // The old copy is removed only after the new list is uploaded. The version folder
            // follows under language/version.
            Utilities.FtpDeleteFile(old, credentials, FtpPassiveMode);
            string languageUrl = PathUtil.AddTrailingSlash(PathUtil.CombineUrl(PublishingLocation, language));
            Utilities.FtpCreateDirectory(languageUrl, credentials, FtpPassiveMode);
            FtpUploadAll(Path.Combine(root, Path.Combine(language, version)), PathUtil.AddTrailingSlash(PathUtil.CombineUrl(languageUrl, version)), credentials);
        }

        void FtpUploadAll(string source, string url, ICredentials credentials)
        {
            // Each remote folder is created before its files and subfolders are uploaded into it.
            Utilities.FtpCreateDirectory(url, credentials, FtpPassiveMode);
            foreach (string file in Directory.GetFiles(source))
                FtpUpload(file, PathUtil.CombineUrl(url, Path.GetFileName(file)), credentials);
            foreach (string directory in Directory.GetDirectories(source))
                FtpUploadAll(directory, PathUtil.AddTrailingSlash(PathUtil.CombineUrl(url, Path.GetFileName(directory))), credentials);
        }

        void FtpUpload(string file, string url, ICredentials credentials)
        {
            FtpWebRequest request = Utilities.FtpGetRequest(url, credentials, FtpPassiveMode);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            // The whole file is read into memory before it is sent.
            byte[] data = File.ReadAllBytes(file);
            using (Stream stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
            // The upload is complete only once the response is read, so a server error surfaces
            // here.
            request.GetResponse().Close();
        }

        /// <summary>Runs a pre- or post-build command line: the program, then its arguments; a failure stops the publishing.</summary>
        static void RunCommandLine(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine) || commandLine.Trim().Length == 0)
                return;
            commandLine = commandLine.Trim();
            // A quoted program ends at its closing quote; otherwise the program ends at the first
            // space. For example, "\"C:\My Tools\x.exe\" -a" gives program "C:\My Tools\x.exe" and
            // arguments "-a". With no split point, the whole line is the program.
            int split = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) + 1 : commandLine.IndexOf(' ');
            if (split <= 0)
                split = commandLine.Length;
            ProcessStartInfo info = new ProcessStartInfo(commandLine.Substring(0, split).Trim('"'), commandLine.Substring(split).Trim());
            // Without the shell, the program must be an executable file; shell commands and
            // document associations do not work.
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                // A non-zero exit code throws, so a failed pre-build command stops the publication
                // before it starts. A failed post-build command is reported after the files are
                // already published.
                if (process.ExitCode != 0)
                    throw new ApplicationException("The command line '" + commandLine + "' ended with the exit code " + process.ExitCode + ".");
            }
        }
    }
}
