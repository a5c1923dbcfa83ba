/*
 * Publishes an MSI-style deployment in two phases. On the UI thread, MsiPublish checks the form
 * fields and builds a language/version tree in a temp folder. That tree holds the database, the
 * prerequisites, the custom action files, a rebuilt bootstrapper exe and version_info.xml, and the
 * method signs these files. A BackgroundWorker then copies the tree to a local or server folder,
 * or uploads it over FTP. The phases share the progress form fields, m_AsyncWorker and
 * msiPublishException. DoWork catches its own errors into msiPublishException, and
 * RunWorkerCompleted later rethrows them on the UI thread. The temp folder is deleted in
 * MsiPublish's catch if preparation fails, and otherwise in DoWork's finally.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using EnvDTE;

namespace ObroVik.Projects.Common
{
	public partial class WebPublicationForm : Form, IApplicationContext
	{
		/// <summary>
		/// Everything before RunWorkerAsync runs synchronously on the UI thread, and any exception
		/// there is handled by the outer catch. Once the worker has started, this method returns,
		/// and closing the progress form and reporting the result move to
		/// bwAsync_RunWorkerCompleted.
		/// </summary>
		private void MsiPublish()
		{
			// Read before the try so the outer catch can still delete the temp folder when an
			// early check throws.
			string tempDir = GetTempDir();
			SetUIState(false);
			// Repaints the form now, after SetUIState, because the long synchronous work below
			// blocks the message loop until the worker starts.
			Update();

			try
			{
				string certHash = String.Empty, storeName = String.Empty;
				X509Certificate2 cert = null;
				// A new worker is created for each publish and the three handlers are wired to it,
				// but DoWork does not run until RunWorkerAsync near the end of the method.
				m_AsyncWorker = new BackgroundWorker();
				m_AsyncWorker.WorkerReportsProgress = true;
				m_AsyncWorker.WorkerSupportsCancellation = true;
				m_AsyncWorker.ProgressChanged += new ProgressChangedEventHandler(bwAsync_ProgressChanged);
				m_AsyncWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwAsync_RunWorkerCompleted);
				m_AsyncWorker.DoWork += new DoWorkEventHandler(bwAsync_DoWork);
				WinAPI.RECT rect;
				progressForm = new PublishProgressForm(m_AsyncWorker);
				progressForm.StartPosition = FormStartPosition.Manual;
				// Cancel stays disabled during preparation because only the upload phase checks
				// for cancellation; it is enabled after RunWorkerAsync.
				progressForm.CancelBtn.Enabled = false;
				progressBar = progressForm.Progress;
				progressLabel = progressForm.ProgressLabel;
				progressBar.Value = 0;
				progressBar.Maximum = 100;
				progressLabel.Text = "";
				WinAPI.GetWindowRect(Handle, out rect);
				// Centres the progress form over this window. For example, with Left 100, Right
				// 900 and a form width of 300, x = 100 + 400 - 150 = 350; y is worked out the same
				// way.
				progressForm.Location = new Point(rect.Left + (rect.Right - rect.Left) / 2 - progressForm.Width / 2, rect.Top + (rect.Bottom - rect.Top) / 2 - progressForm.Height / 2);
				progressForm.Show(this);
				UpdateStatusInfo("Preparing files...", 10);

				String versionInfoPath = String.Empty;

                string targetLocation = msiPublishingLocationText.Text.Trim();

                string targetUrl = msiUrlText.Text.Trim();

                // An empty location fails before any files are staged; the catch still removes the
                // temp folder if it exists.
                if (String.IsNullOrEmpty(targetLocation))
					throw new ApplicationException("Unknown publishing location.");

				string certFilePath = msiCertFileText.Text.Trim();
				if (!String.IsNullOrEmpty(certFilePath))
				{
					// The Certificate field holds either a certificate store description or a file
					// path. A store certificate is resolved now and kept in cert, so the
					// file-loading branch further down is skipped.
					if (IsCertificateStoreFormat(certFilePath))
					{
						cert = GetCertificateByDescription(certFilePath, out StoreName sName);
						if (cert == null)
							throw new CryptographicException("The certificate doesn't exist in the Windows Store.");
						certHash = cert.GetCertHashString();
						storeName = sName.ToString();
					}
					else
					{
						if (!File.Exists(certFilePath))
							throw new FileNotFoundException("The certificate file is not found.");
					}
				}
				// The variable is reused for the icon path, and the icon is only checked for
				// existence here.
				certFilePath = msiIconFileText.Text.Trim();
				if (!String.IsNullOrEmpty(certFilePath) && !File.Exists(certFilePath))
					throw new FileNotFoundException("The icon file is not found.");

				// ParseTargetLocation may rewrite targetLocation through ref. A WebSite location
				// is rejected, so only FTP, Local and Server pass. FTP builds the version_info.xml
				// path with URL joining, while the other two use Path.Combine.
				Utilities.PublishType targetLocationType = Utilities.ParseTargetLocation(ref targetLocation, System.IO.Path.GetDirectoryName(project.FullName));

				if (targetLocationType == Utilities.PublishType.WebSite)
				{
					throw new ApplicationException("The 'Publishing location' field is not correctly formed.");
				}
				else
					if (targetLocationType == Utilities.PublishType.Ftp)
					{
						targetLocation = PathUtil.AddTrailingSlash(targetLocation);
						versionInfoPath = PathUtil.CombineUrl(targetLocation, "version_info.xml");
					}
					else
						if (targetLocationType == Utilities.PublishType.Local || targetLocationType == Utilities.PublishType.Server)
						{
							targetLocation = PathUtil.AddTrailingSlash(targetLocation);
							versionInfoPath = System.IO.Path.Combine(targetLocation, "version_info.xml");
						}
						else
							throw new ApplicationException("The 'Publishing location' field is not correctly formed.");

				Utilities.PublishType targetUrlType = Utilities.PublishType.Unknown;

				// With no Installation URL, the publishing location is used instead and
				// targetUrlType stays Unknown. That makes the block below derive the versioned
				// URLs from targetLocationType.
				if (String.IsNullOrEmpty(targetUrl))
				{
					targetUrl = targetLocation;
				}
				else
				{
					targetUrlType = Utilities.ParseTargetLocation(ref targetUrl, System.IO.Path.GetDirectoryName(project.FullName));
					if (targetUrlType == Utilities.PublishType.Unknown)
						throw new ApplicationException("The 'Installation Url' field is not correctly formed.");

                    if (targetUrlType == Utilities.PublishType.Local)
                    {
                        // A local install URL is resolved against the project's folder, the same
                        // base used when parsing it.
                        targetUrl = PathUtil.Resolve(targetUrl, System.IO.Path.GetDirectoryName(project.FullName));
                    }
                    
                    targetUrl = PathUtil.AddTrailingSlash(targetUrl);
				}

				bool downloadVersionInfo = true;

				string prerequisitesBaseUrl = targetUrl;
				string targetUrlWithVersion = targetUrl;

				// Appends "<language>\<version>" and its prerequisites subfolder. Example:
				// language 1033, version "1.2.0" and URL "\\srv\share\" give
				// "\\srv\share\1033\1.2.0" and "\\srv\share\1033\1.2.0\prerequisites"; web URLs
				// use "/" instead.
				if (targetUrlType != Utilities.PublishType.Unknown)
				{
					if (targetUrlType == Utilities.PublishType.Ftp)
						throw new ApplicationException("The 'Installation URL' field can't point to an FTP server. It can be a file share or a Web site.");
					else
						if (targetUrlType == Utilities.PublishType.Local || targetUrlType == Utilities.PublishType.Server)
						{
							targetUrlWithVersion = Path.Combine(targetUrlWithVersion,
								(msiLanguage).ToString() + "\\" + msiVersion);

							prerequisitesBaseUrl = Path.Combine(prerequisitesBaseUrl,
								(msiLanguage).ToString() + "\\" + msiVersion + "\\prerequisites");
						}
						else
							if (targetUrlType == Utilities.PublishType.WebSite)
							{
								targetUrlWithVersion = PathUtil.CombineUrl(targetUrlWithVersion,
									(msiLanguage).ToString() + "/" +
									msiVersion);

								prerequisitesBaseUrl = PathUtil.CombineUrl(prerequisitesBaseUrl,
									(msiLanguage).ToString() + "/" +
									msiVersion + "/prerequisites");
							}
				}
				else
				{
					// Without an explicit Installation URL, an FTP publishing location is rejected
					// here, so FTP publishing needs a separate file share or web URL.
					if (targetLocationType == Utilities.PublishType.Ftp)
						throw new ApplicationException("The 'Installation URL' field can't point to an FTP server. It can be a file share or a Web site.");
					else
						if (targetLocationType == Utilities.PublishType.Local || targetLocationType == Utilities.PublishType.Server)
						{
							targetUrlWithVersion = Path.Combine(targetUrlWithVersion,
								(msiLanguage).ToString() + "\\" + msiVersion);

							prerequisitesBaseUrl = Path.Combine(prerequisitesBaseUrl,
								(msiLanguage).ToString() + "\\" + msiVersion + "\\prerequisites");
						}
						else
							if (targetLocationType == Utilities.PublishType.WebSite)
							{
								targetUrlWithVersion = PathUtil.CombineUrl(targetUrlWithVersion,
									(msiLanguage).ToString() + "/" +
									msiVersion);

								prerequisitesBaseUrl = PathUtil.CombineUrl(prerequisitesBaseUrl,
									(msiLanguage).ToString() + "/" +
									msiVersion + "/prerequisites");
							}
				}

				try
				{
					string rootPublishFolder = System.IO.Path.Combine(tempDir, msiPublishDirectoryName);

					if (!Directory.Exists(rootPublishFolder))
						Directory.CreateDirectory(rootPublishFolder);

					// An existing version_info.xml is copied into the staging root so that
					// UpdateVersionInfo later edits it instead of starting a new file.
					string correctXMLFilePath = System.IO.Path.Combine(rootPublishFolder, "version_info.xml");

					if (targetLocationType == Utilities.PublishType.Local || targetLocationType == Utilities.PublishType.Server)
					{
						if (File.Exists(versionInfoPath))
							File.Copy(versionInfoPath, correctXMLFilePath);
					}
					else
						if (targetLocationType == Utilities.PublishType.WebSite)
						{
						}
						else
							if (targetLocationType == Utilities.PublishType.Ftp)
							{
								try
								{
									// A failed FTP download is ignored only when the remote file
									// does not exist, as on a first publish. If the file exists,
									// the original download error is rethrown.
									Utilities.FtpDownloadFile(versionInfoPath, correctXMLFilePath,
													ftpAnonimous, ftpUserName, ftpPassword);
								}
								catch (Exception)
								{
									if (Utilities.FtpFileExists(versionInfoPath, FtpGetCredentials(), ftpPassiveMode))
										throw;
								}
							}

					string languageFolder = System.IO.Path.Combine(rootPublishFolder, (msiLanguage).ToString());
					string versionFolder = System.IO.Path.Combine(languageFolder, msiVersion);

					// The language folder is kept, but the version folder is deleted and recreated
					// so this version's staging always starts empty.
					if (!Directory.Exists(languageFolder))
						Directory.CreateDirectory(languageFolder);
					if (Directory.Exists(versionFolder))
						SafelyDeleteDirectory(versionFolder);
					if (!Directory.Exists(versionFolder))
						Directory.CreateDirectory(versionFolder);

					string versionfolderDBPath = System.IO.Path.Combine(versionFolder, Path.GetFileName(databasePath));

					// Copies the database with overwrite into the version folder; this copy is
					// signed later.
					File.Copy(databasePath, versionfolderDBPath, true);

					// The downloader is named after the project in lower case, e.g. project
					// "MyAddin" gives "myaddin.exe". The ilasm output and the final copy depend on
					// this name.
					viAppName = project.Name.ToLowerInvariant();
					downloaderFileName = viAppName + ".exe";

					//prerequisites
					string prerequisitesContainingFolder =
							System.IO.Path.Combine(versionFolder, "prerequisites");

					SortedList prerequistesList = new SortedList();

					// downloadVersionInfo is always true at this point, so only
					// IsPrerequisitesNeeded decides whether prerequisites are generated.
					if (IsPrerequisitesNeeded() && downloadVersionInfo)
					{
						UpdateStatusInfo("Creating prerequisites...", 20);

                        if (Directory.Exists(prerequisitesContainingFolder))
							SafelyDeleteDirectory(prerequisitesContainingFolder);

						Directory.CreateDirectory(prerequisitesContainingFolder);
						// Language codes 0 and 3072 map to "en", and any other code maps to its
						// culture name, e.g. 1031 gives "de-DE". The language list and the
						// multi-language flag are passed only when msiMultiLangSetup is set.
						GeneratePrerequisites(prerequisitesContainingFolder, targetUrlWithVersion,
									prerequisitesBaseUrl, 
									(msiLanguage == 0) || (msiLanguage == 3072) ? "en" : CultureInfo.GetCultureInfo(msiLanguage).Name,
									msiMultiLangSetup ? msiLanguagesText : String.Empty,
									msiMultiLangSetup && msiPreferences.multiLangSetup);

						// Builds prerequistesList, which maps each generated file's path relative
						// to the prerequisites folder to its full path on disk.
						string[] prerequisitesFiles = Directory.GetFiles(prerequisitesContainingFolder, "*", SearchOption.AllDirectories);
						for (int i = 0; i < prerequisitesFiles.Length; i++)
						{
							string originalExtension = System.IO.Path.GetExtension(prerequisitesFiles[i]);
							string relativePath = String.Empty;
							string currentTempFolder = prerequisitesContainingFolder;
							// For files in subfolders, relativePath is the folder part after the
							// root plus its separator. For example,
							// "...\prerequisites\dotnet\a.dll" gives relativePath "dotnet" and key
							// "dotnet\a.dll".
							if (!Utilities.CompareOBDELIXStrings(System.IO.Path.GetDirectoryName(prerequisitesFiles[i]), prerequisitesContainingFolder))
							{
								currentTempFolder = System.IO.Path.GetDirectoryName(prerequisitesFiles[i]);
								relativePath = currentTempFolder.Substring(prerequisitesContainingFolder.Length + 1, currentTempFolder.Length - prerequisitesContainingFolder.Length - 1);
							}
							
							string correctedFile = System.IO.Path.Combine(currentTempFolder, System.IO.Path.GetFileName(prerequisitesFiles[i]));

							// .config and .pdb files are renamed on disk with a ".deploy" suffix,
							// and both the list key and the value use the renamed name.
							if (originalExtension.Equals(".config", StringComparison.OrdinalIgnoreCase) ||
								originalExtension.Equals(".pdb", StringComparison.OrdinalIgnoreCase))
							{
								File.Move(correctedFile, correctedFile + ".deploy");
								correctedFile = correctedFile + ".deploy";
							}

							// The SortedList indexer overwrites an existing key rather than
							// throwing on a duplicate.
							prerequistesList[System.IO.Path.Combine(relativePath, System.IO.Path.GetFileName(correctedFile))] = correctedFile;
						}
					}

					// Stays empty unless a custom action with a class name is configured;
					// CopyCustomAction fills it with the files it copies.
					SortedList addinFilesList = new SortedList();

					//custom action validation
					customActionFilePath = String.Empty;
					customActionClassName = String.Empty;
					// A custom action is processed only when both the assembly and the class name
					// are set. With an assembly but no class name, customActionFilePath keeps the
					// raw text, and the signing step later checks that the file exists before
					// signing it.
					if (!String.IsNullOrEmpty(msiCAAssemblyText))
					{
						customActionFilePath = msiCAAssemblyText;
						customActionClassName = msiCAClassNameDropDownText;
						if (!String.IsNullOrEmpty(customActionClassName))
						{
							// Only a Local path is accepted for the custom action assembly.
							Utilities.PublishType customActionType = Utilities.ParseTargetLocation(ref customActionFilePath, System.IO.Path.GetDirectoryName(project.FullName));
							if (customActionType != Utilities.PublishType.Local)
								throw new ApplicationException("The custom action path is not correctly formed.");
							
							if (!System.IO.Path.IsPathRooted(customActionFilePath))
							{
								// A bare file name that matches the project's primary output
								// refers to that output; any other relative path is resolved
								// against the project folder.
								string addInFileName = System.IO.Path.GetFileName(primaryOutput);
								if (customActionFilePath.Equals(addInFileName, StringComparison.InvariantCultureIgnoreCase))
									customActionFilePath = primaryOutput;
								else
	                                customActionFilePath = PathUtil.Resolve(customActionFilePath, System.IO.Path.GetDirectoryName(project.FullName));
							}
							if (!File.Exists(customActionFilePath))
								throw new FileNotFoundException("The '" + customActionFilePath + "' custom action assembly is not found.");

							UpdateStatusInfo("Checking the class name of the ClickTwice module...", 30);

							string discoveredTypes;
							//Check the class name of the module
							if (Utilities.CollectAssemblyPublicTypes(customActionFilePath, "ObroVik.Deployment.OBDELIXClickTwiceModule", out discoveredTypes))
							{
								bool found = false;
								string[] types = discoveredTypes.Split(';');
								foreach (string def in types)
								{
									if (customActionClassName.Equals(def))
									{
										found = true;
										break;
									}
								}
								if (!found)
									throw new ArgumentException("The '" + customActionClassName + "' custom action class is not found in the '" + customActionFilePath + "' assembly.");
							}

							UpdateStatusInfo("Scanning dependencies of the custom action assembly...", 40);

							// Copies the custom action and its dependencies into the version
							// folder, passes the IDE main window handle, and records the copied
							// files in addinFilesList.
							ClickTwicePublication.CopyCustomAction(customActionFilePath, versionFolder, ((EnvDTE.DTE)project.DTE).MainWindow.HWnd, addinFilesList);
						}
					}

					UpdateStatusInfo("Checking the certificate...", 50);

					string certPassword = msiCertPwdText.Text.Trim();
					string certPath = msiCertFileText.Text.Trim();
					bool withSHA1 = msiSHA1.Checked;
					bool withSHA256 = msiSHA256.Checked;
					string timestampURLs = msiTimestampText.Text.Trim();
					string timestampURLsSHA256 = msiTimestampSHA256Text.Text.Trim();

					// A store certificate already set cert, so this branch loads from a file only.
					// The password is passed only when one was typed.
					if (cert == null)
					{
						if (String.IsNullOrEmpty(certPath))
							throw new FileNotFoundException("The 'Certificate' field is not set.");
						
						if (String.IsNullOrEmpty(certPassword))
							cert = new X509Certificate2(certPath);
						else
							cert = new X509Certificate2(certPath, certPassword);
					}

					ValidateCertificate(cert, certPath);

					UpdateStatusInfo("Preparing resources...", 60);

					// The unmanaged downloader is extracted directly under the final downloader
					// name and its resources are updated in place. The managed path instead
					// disassembles bootstrapper.exe, edits the IL resources and reassembles it.
					if (useUnmanagedDownloader)
					{
						string downloaderTempFolderPath = System.IO.Path.Combine(tempDir, downloaderFileName);
						ExtractResource(msiBaseResourceName + ".Publish.bootstrapperexe_unmanaged", "bootstrapper", downloaderTempFolderPath);
						
						UpdateBootstraperResources(tempDir, downloaderTempFolderPath, targetUrl, prerequisitesContainingFolder, cert, withSHA1, withSHA256, timestampURLs, timestampURLsSHA256);
					}
					else
					{
						string downloaderTempFolderPath = Path.Combine(tempDir, "bootstrapper.exe");
						ExtractResource(msiBaseResourceName + ".Publish.bootstrapperexe",
										"bootstrapper", downloaderTempFolderPath);
                        string[] numberParts = ((EnvDTE.DTE)project.DTE).Version.Split('.');
						// The older tool set runs when the IDE major version is 8 or 9, e.g. "9.0"
						// gives 9, or when TargetFramework is at most 0x30005. Convert.ToInt32
						// throws if that version part is not numeric.
						if (Convert.ToInt32(numberParts[0]) == 8 || Convert.ToInt32(numberParts[0]) == 9 || TargetFramework <= 0x30005)
						{
							downloaderTempFolderPath = Path.Combine(tempDir, "ilasm.exe");
							ExtractResource(msiBaseResourceName + ".Publish.ilasmexe",
										"ilasm", downloaderTempFolderPath);

							downloaderTempFolderPath = Path.Combine(tempDir, "ilasm.exe.config");
							ExtractResource(msiBaseResourceName + ".Publish.ilasmexeconfig",
										"ilasmconfig", downloaderTempFolderPath);
							// The boolean passed to ProcessConfig is true for the older tool
							// configs and false for the V4 ones.
							ProcessConfig(downloaderTempFolderPath, true);

							downloaderTempFolderPath = Path.Combine(tempDir, "fusion.dll");
							ExtractResource(msiBaseResourceName + ".Publish.fusiondll",
										"fusion", downloaderTempFolderPath);

							downloaderTempFolderPath = Path.Combine(tempDir, "ildasm.exe");
							ExtractResource(msiBaseResourceName + ".Publish.ildasmexe",
										"ildasm", downloaderTempFolderPath);

							downloaderTempFolderPath = Path.Combine(tempDir, "ildasm.exe.config");
							ExtractResource(msiBaseResourceName + ".Publish.ildasmexeconfig",
										"ildasmconfig", downloaderTempFolderPath);
							ProcessConfig(downloaderTempFolderPath, true);

							downloaderTempFolderPath = Path.Combine(tempDir, "ildasm.exe");

							// The order matters: ildasm writes bootstrapper.il,
							// UpdateBootstraperResources edits it (an empty path selects this
							// mode), and ilasm then builds the downloader under
							// downloaderFileName.
							ProcessFile(downloaderTempFolderPath, "bootstrapper.exe /all /unicode /output:bootstrapper.il /nobar");

							UpdateBootstraperResources(tempDir, String.Empty, targetUrl, prerequisitesContainingFolder, cert, withSHA1, withSHA256, timestampURLs, timestampURLsSHA256);

							downloaderTempFolderPath = Path.Combine(tempDir, "ilasm.exe");

							ProcessFile(downloaderTempFolderPath, "bootstrapper.il /exe /nologo /quiet /output:\"" + downloaderFileName + "\"");
						}
						else
						{
							string frameworkIlasmPath = String.Empty;
							string frameworkFusionPath = String.Empty;
							downloaderTempFolderPath = Path.Combine(tempDir, "ilasm.exe");

							// Prefers ilasm.exe and fusion.dll from the folder of the last entry
							// returned by GetFrameworkVersions. Each falls back to its embedded V4
							// resource when missing, while ildasm always comes from the resources.
							string netFrameworkPath = Utilities.GetRootFrameworkFolder();
							ArrayList netVersions = Utilities.GetFrameworkVersions();
							if (netVersions.Count > 0)
							{
								netFrameworkPath = Path.Combine(netFrameworkPath, "Framework\\" + ((String)netVersions[netVersions.Count - 1]));
								if (Directory.Exists(netFrameworkPath))
								{
									string netIlasmFramework = Path.Combine(netFrameworkPath, "ilasm.exe");
									if (File.Exists(netIlasmFramework))
										frameworkIlasmPath = netIlasmFramework;

									string netFusionFramework = Path.Combine(netFrameworkPath, "fusion.dll");
									if (File.Exists(netFusionFramework))
										frameworkFusionPath = netFusionFramework;
								}
							}

							if (String.IsNullOrEmpty(frameworkIlasmPath))
								ExtractResource(msiBaseResourceName + ".Publish.ilasmV4exe",
										"ilasmV4exe", downloaderTempFolderPath);
							else
								File.Copy(frameworkIlasmPath, downloaderTempFolderPath, true);

							downloaderTempFolderPath = Path.Combine(tempDir, "ilasm.exe.config");
							ExtractResource(msiBaseResourceName + ".Publish.ilasmV4execonfig",
										"ilasmV4execonfig", downloaderTempFolderPath);
							ProcessConfig(downloaderTempFolderPath, false);

							downloaderTempFolderPath = Path.Combine(tempDir, "fusion.dll");
							if (String.IsNullOrEmpty(frameworkFusionPath))
								ExtractResource(msiBaseResourceName + ".Publish.fusionV4dll",
									"fusionV4dll", downloaderTempFolderPath);
							else
								File.Copy(frameworkFusionPath, downloaderTempFolderPath, true);

							downloaderTempFolderPath = Path.Combine(tempDir, "ildasm.exe");
                            ExtractResource(msiBaseResourceName + ".Publish.ildasmV4exe", "ildasmV4exe", downloaderTempFolderPath);

							downloaderTempFolderPath = Path.Combine(tempDir, "ildasm.exe.config");
							ExtractResource(msiBaseResourceName + ".Publish.ildasmV4execonfig",
										"ildasmV4execonfig", downloaderTempFolderPath);
							ProcessConfig(downloaderTempFolderPath, false);

							downloaderTempFolderPath = Path.Combine(tempDir, "ildasm.exe");

							ProcessFile(downloaderTempFolderPath, "bootstrapper.exe /all /unicode /output:bootstrapper.il /nobar");

							UpdateBootstraperResources(tempDir, String.Empty, targetUrl, prerequisitesContainingFolder, cert, withSHA1, withSHA256, timestampURLs, timestampURLsSHA256);

							downloaderTempFolderPath = Path.Combine(tempDir, "ilasm.exe");
							ProcessFile(downloaderTempFolderPath, "bootstrapper.il /exe /nologo /quiet /output:\"" + downloaderFileName + "\"");
						}
					}

					// The built downloader is taken from the temp folder and copied with overwrite
					// into the version folder.
					string actualDownloader = System.IO.Path.Combine(versionFolder, downloaderFileName);
					string actualDBPath = System.IO.Path.Combine(versionFolder, System.IO.Path.GetFileName(databasePath));
					string downloaderTempFolder = Path.Combine(tempDir, downloaderFileName);

					File.Copy(downloaderTempFolder, actualDownloader, true);
					// Creates version_info.xml if nothing was copied or downloaded, so
					// GetXMLVersion has a file to read. It is updated again further down either
					// way.
					if (!File.Exists(correctXMLFilePath))
						CreateVersionInfo(correctXMLFilePath, actualDownloader, actualDBPath, targetUrl, addinFilesList, prerequistesList);

					//Optimizing for backward compatibility
					double xmlFileVersion = GetXMLVersion(correctXMLFilePath);

					// For an XML format version of 1 or lower, the downloader is also placed as
					// setup.exe, and that copy is signed below.
					if (xmlFileVersion <= 1)
					{
						File.Copy(downloaderTempFolder,
							System.IO.Path.Combine(System.IO.Path.GetDirectoryName(actualDownloader), "setup.exe"), true);
					}
	
					UpdateStatusInfo("Signing files...", 70);
					
					// With signing enabled, the XML is signed and SaveHash is given the XML, the
					// downloader and a resource name. Without signing, any signature is stripped.
					if (msiPreferences.sign)
					{
						Signer.SignXMLFile(cert, correctXMLFilePath);
						Signer.SaveHash(correctXMLFilePath, actualDownloader, "ObroVik.IE.Wizard.Resources.fp.exe");
					}
					else
						Signer.RemoveSignatureFromXMLFile(correctXMLFilePath);

					// Binary signing errors are reported and then rethrown, so the outer catch
					// also shows the message, closes the progress form and removes the temp
					// folder.
					try
					{
						Signer.SignBinaryFile(cert, actualDownloader, withSHA1, withSHA256, timestampURLs, timestampURLsSHA256);
						Signer.SignBinaryFile(cert, actualDBPath, withSHA1, withSHA256, timestampURLs, timestampURLsSHA256);

						if (xmlFileVersion <= 1)
						{
							Signer.SignBinaryFile(cert, Path.Combine(Path.GetDirectoryName(actualDownloader), "setup.exe"),
								withSHA1, withSHA256, timestampURLs, timestampURLsSHA256);
						}

						// The prerequisites setup.exe is signed only if GeneratePrerequisites
						// produced one.
						string prerequisitesDownloader = System.IO.Path.Combine(prerequisitesContainingFolder, "setup.exe");
						if (File.Exists(prerequisitesDownloader))
							Signer.SignBinaryFile(cert, prerequisitesDownloader,
								withSHA1, withSHA256, timestampURLs, timestampURLsSHA256);

						if (!String.IsNullOrEmpty(customActionFilePath))
						{
							// The custom action is looked for under the "actions" subfolder of the
							// version folder and signed only if it exists there.
							string finalCAFile = System.IO.Path.Combine(versionFolder, "actions");
							string finalCA = System.IO.Path.Combine(finalCAFile, System.IO.Path.GetFileName(customActionFilePath));
							if (File.Exists(finalCA))
								Signer.SignBinaryFile(cert, finalCA, withSHA1, withSHA256, timestampURLs, timestampURLsSHA256);
						}
					}
					catch (Exception ex)
					{
						Utilities.ReportError("ObroVik for Internet Explorer and .NET error", ex, false);
						throw;
					}

					UpdateStatusInfo("Updating 'version_info.xml'...", 80);
					// UpdateVersionInfo now records the signed files. The XML is then signed again
					// or stripped, because this edit would break the earlier signature.
					if (File.Exists(correctXMLFilePath))
						UpdateVersionInfo(correctXMLFilePath, actualDownloader, actualDBPath, targetUrl, addinFilesList, prerequistesList);
					else
						CreateVersionInfo(correctXMLFilePath, actualDownloader, actualDBPath, targetUrl, addinFilesList, prerequistesList);

					if (msiPreferences.sign)
						Signer.SignXMLFile(cert, correctXMLFilePath);
					else
						Signer.RemoveSignatureFromXMLFile(correctXMLFilePath);

					UpdateStatusInfo("Copying files...", 90);

					// Passes the staging root and the destination to DoWork. msiPublishException
					// is cleared first so an error from an earlier run is not rethrown.
					WorkerParams Params = new WorkerParams();
					Params.tempDir = tempDir;
					Params.publishType = targetLocationType;
					Params.publishPath = rootPublishFolder;
					Params.publishingLocation = targetLocation;
					msiPublishException = null;
					m_AsyncWorker.RunWorkerAsync(Params);

					if (progressForm != null)
					{
						// Cancel becomes usable only now that the upload, which checks for
						// cancellation, has started.
						progressForm.CancelBtn.Enabled = true;
						progressForm.Update();
					}

				}
				finally
				{
				}
			}
			catch (Exception ex)
			{
                // Handles preparation failures only. It closes the progress form, shows the
                // message, re-enables the UI and deletes the temp folder, since the worker never
                // started.
                if (progressForm != null)
                {
                    progressForm.Close();
                    progressForm.Dispose();
                    progressForm = null;
                    progressBar = null;
                    progressLabel = null;
                }

                Utilities.MessageBox(this,
                    ex.Message,
					"ObroVik for Internet Explorer and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
				SetUIState(true);
				if (Directory.Exists(tempDir))
					SafelyDeleteDirectory(tempDir, true);
			}
		}

		private void bwAsync_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// UserState is the name of the file being uploaded; the empty string used for plain
			// progress updates shows the generic text instead.
			if (!String.IsNullOrEmpty(e.UserState.ToString()))
				UpdateStatusInfo("Uploading file: " + e.UserState.ToString(), e.ProgressPercentage);
			else
				UpdateStatusInfo("Uploading files...", e.ProgressPercentage);
		}

		/// <summary>
		/// Runs on the UI thread after DoWork ends. It closes the progress form, re-enables the UI,
		/// then surfaces msiPublishException first, since DoWork catches its own errors. The
		/// success message appears only when e.Cancelled, which mirrors e.Cancel set in DoWork, is
		/// false.
		/// </summary>
		private void bwAsync_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				if (progressForm != null)
				{
					progressForm.Close();
					progressForm.Dispose();
					progressForm = null;
					progressBar = null;
					progressLabel = null;
				}

				SetUIState(true);
				if (msiPublishException != null)
					throw msiPublishException;
				if (e.Error != null)
					throw e.Error;
				if (!e.Cancelled)
					Utilities.MessageBox(this,
                        "The project has just been published successfuly.",
                        "ObroVik for Internet Explorer and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Information);
			}
			catch (Exception ex)
			{
				Utilities.MessageBox(this,
					ex.Message,
					"ObroVik for Internet Explorer and .NET", MessageBoxExButtons.Ok, MessageBoxExIcon.Error);
			}
		}

		private bool IsCancelled(DoWorkEventArgs e)
		{
			// Cancellation checks are delegated to ClickTwicePublication with this worker and the
			// current DoWork arguments.
			return ClickTwicePublication.IsCancelled(m_AsyncWorker, e);
		}

		/// <summary>
		/// Runs on the worker thread. Cancellation returns early without an error, and the finally
		/// block removes the temp folder after every run.
		/// </summary>
		private void bwAsync_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			WorkerParams Params = (WorkerParams)e.Argument;
			try
			{
				try
				{
					// Reports 100% and pauses two seconds so the finished preparation bar is
					// visible before the upload progress starts.
					m_AsyncWorker.ReportProgress(100, "");
					// this gives chance for 100% to be shown
					System.Threading.Thread.Sleep(2000);

					switch (Params.publishType)
					{
						case Utilities.PublishType.Local:
						case Utilities.PublishType.Server:
							// For folders, version_info.xml is copied with overwrite before the
							// version folder, then the version folder is replaced. Both branches
							// copy the same way; only an existing version folder is deleted first.
							if (!Directory.Exists(Params.publishingLocation))
								Directory.CreateDirectory(Params.publishingLocation);
							if (Directory.Exists(Params.publishingLocation))
							{
								m_AsyncWorker.ReportProgress(90, "version_info.xml");
								File.Copy(System.IO.Path.Combine(Params.publishPath, "version_info.xml"),
									Path.Combine(Params.publishingLocation, "version_info.xml"), true);

								string languageFolder = System.IO.Path.Combine(Params.publishingLocation, msiLanguage.ToString());
								string versionFolder = System.IO.Path.Combine(languageFolder, msiVersion);

								if (IsCancelled(e))
									return;

								System.Threading.Thread.Sleep(300);

								if (Directory.Exists(languageFolder))
								{
									if (Directory.Exists(versionFolder))
										SafelyDeleteDirectory(versionFolder);
									CopyAll(Path.Combine(Params.publishPath, msiLanguage.ToString() + "\\" + msiVersion),
										versionFolder, e);
								}
								else
								{
									CopyAll(Path.Combine(Params.publishPath, msiLanguage.ToString() + "\\" + msiVersion),
										versionFolder, e);
								}
							}
							break;
						case Utilities.PublishType.WebSite:
							break;
						// The FTP branch replaces version_info.xml in stages: the current file is
						// renamed to version_info_old.xml (or deleted if the rename fails), the
						// new file is uploaded, and the old copy is restored on failure or deleted
						// on success.
						case Utilities.PublishType.Ftp:
							Utilities.FtpCreateDirectory(Params.publishingLocation, FtpGetCredentials(), ftpPassiveMode);

							if (IsCancelled(e))
								return;

							string remoteXmlVersioFile = PathUtil.CombineUrl(Params.publishingLocation, "version_info.xml");
							string remoteOldXmlVersioFile = PathUtil.CombineUrl(Params.publishingLocation, "version_info_old.xml");

							if (Utilities.FtpFileExists(remoteXmlVersioFile, FtpGetCredentials(), ftpPassiveMode))
							{
								if (Utilities.FtpFileExists(remoteOldXmlVersioFile, FtpGetCredentials(), ftpPassiveMode))
									Utilities.FtpDeleteFile(remoteOldXmlVersioFile, FtpGetCredentials(), ftpPassiveMode);

								if (!Utilities.FtpFileRename(remoteXmlVersioFile, "version_info_old.xml", FtpGetCredentials(), ftpPassiveMode))
									Utilities.FtpDeleteFile(remoteXmlVersioFile, FtpGetCredentials(), ftpPassiveMode);
							}
							try
							{
								FtpFileUpload(System.IO.Path.Combine(Params.publishPath, "version_info.xml"),
									PathUtil.CombineUrl(Params.publishingLocation, "version_info.xml"), e);
							}
							catch (Exception ex)
							{
								// Restores the previous version_info.xml after a failed upload,
								// then rethrows so the outer catch records the error.
								if (Utilities.FtpFileExists(remoteOldXmlVersioFile, FtpGetCredentials(), ftpPassiveMode))
								{
									Utilities.FtpDeleteFile(remoteXmlVersioFile, FtpGetCredentials(), ftpPassiveMode);
									Utilities.FtpFileRename(remoteOldXmlVersioFile, "version_info.xml", FtpGetCredentials(), ftpPassiveMode);
								}
								throw ex;
							}
							m_AsyncWorker.ReportProgress(100, "");
							if (Utilities.FtpFileExists(remoteOldXmlVersioFile, FtpGetCredentials(), ftpPassiveMode))
								Utilities.FtpDeleteFile(remoteOldXmlVersioFile, FtpGetCredentials(), ftpPassiveMode);

							string languageUrl = PathUtil.AddTrailingSlash(PathUtil.CombineUrl(Params.publishingLocation, msiLanguage.ToString()));
							string versionUrl = PathUtil.AddTrailingSlash(PathUtil.CombineUrl(languageUrl, msiVersion));

							if (IsCancelled(e))
								return;

							// An existing remote version folder is deleted before the upload; a
							// missing language folder is created first. Cancellation is checked
							// between these network steps.
							if (Utilities.FtpDirectoryExists(languageUrl, FtpGetCredentials(), ftpPassiveMode))
							{
								if (IsCancelled(e))
									return;
								if (Utilities.FtpDirectoryExists(versionUrl, FtpGetCredentials(), ftpPassiveMode))
									FtpDeleteDirectory(versionUrl, true, e);

								if (IsCancelled(e))
									return;

								FtpUploadAll(System.IO.Path.Combine(Params.publishPath, msiLanguage.ToString() + "\\" + msiVersion),
									versionUrl, e);
							}
							else
							{
								Utilities.FtpCreateDirectory(languageUrl, FtpGetCredentials(), ftpPassiveMode);
								if (IsCancelled(e))
									return;
								FtpUploadAll(System.IO.Path.Combine(Params.publishPath, msiLanguage.ToString() + "\\" + msiVersion),
									versionUrl, e);
							}
							break;
					}
				}
				catch (Exception ex)
				{
					// Keeps only the message, in a new Exception that RunWorkerCompleted rethrows,
					// so e.Error is not set for errors caught here.
					msiPublishException = new Exception(ex.Message);
				}
			}
			finally
			{
				// Errors deleting the temp folder are swallowed so they cannot replace the publish
				// result.
				if (Directory.Exists(Params.tempDir))
				{
					try
					{
						SafelyDeleteDirectory(Params.tempDir, true);
					}
					catch
					{
					}
				}
			}
		}
        
        /// <summary>
        /// Deletes recursively by default. DirectoryInfo.Delete throws when the folder is missing,
        /// so callers check Directory.Exists first.
        /// </summary>
        private void SafelyDeleteDirectory(string dirPath, bool recursive = true)
        {
            DirectoryInfo dir = new DirectoryInfo(dirPath);
	    	
            dir.Delete(recursive);
        }

	}
}
