using System;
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
        /// ClickTwice publishing (version_info.xml, the MSI, the downloader) is not in this build
        /// yet; the settings above are read and checked.
        /// </summary>
        public override void Run()
        {
            throw new NotSupportedException("ClickTwice publishing is not part of this build yet.");
        }
    }
}
