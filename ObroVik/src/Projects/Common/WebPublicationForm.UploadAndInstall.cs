/*
 * Publishes a built output and drives its installer: copying to a local folder, uploading a
 * directory tree to an FTP server, deleting remote directory trees, starting or removing the
 * installed product, and writing resource data through UpdateResource. The FTP helpers build their
 * credentials from the form's FTP fields and share the in-flight request and file stream through
 * fields, so CancelUpload can close and abort an upload that FtpFileUpload started. The long copy
 * and upload loops run against m_AsyncWorker and check IsCancelled between steps.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using System.ComponentModel;
using ObroVik.Installer.Prerequisites;
using EnvDTE;
using System.Threading;
using System.Resources;
using System.Text;
using System.Xml.Serialization;
using ObroVik.MSI;

namespace ObroVik.Projects.Common
{
		public partial class WebPublicationForm : Form, IApplicationContext
		{
			#region Copying to local drive

			private void CopyAll(string source, string target, DoWorkEventArgs e)
			{
				ClickTwicePublication.CopyAll(source, target, m_AsyncWorker, e);
			}
			#endregion

			#region Copying to ftp site

			/// <summary>
			/// Creates the remote directory if it is missing, uploads the files directly under
			/// source, then recurses into each subdirectory with a trailing-slash URL, so the tree
			/// is rebuilt depth first. Cancellation is checked before the directory step and before
			/// each file.
			/// </summary>
			private void FtpUploadAll(string source, string serverUri, DoWorkEventArgs e)
			{
				if(IsCancelled(e))
					return;
				if(!Utilities.FtpDirectoryExists(serverUri, FtpGetCredentials(), ftpPassiveMode))
					Utilities.FtpCreateDirectory(serverUri, FtpGetCredentials(), ftpPassiveMode);

				string[] files = Directory.GetFiles(source);
				foreach(string file in files)
				{
					if(IsCancelled(e))
						return;
					// Resets the progress bar to zero with empty text before each file starts.
					m_AsyncWorker.ReportProgress(0, "");
					FtpFileUpload(file, PathUtil.CombineUrl(serverUri, Path.GetFileName(file)), e);
				}
				foreach(string directory in Directory.GetDirectories(source))
				{
					FtpUploadAll(directory, PathUtil.AddTrailingSlash(PathUtil.CombineUrl(serverUri, Path.GetFileName(directory))), e);
				}
			}

			/// <summary>
			/// When ftpAnonimous is 1 the user name becomes "anonymous", but ftpPassword is sent in
			/// both cases; a new credential object is built on every call.
			/// </summary>
			private ICredentials FtpGetCredentials()   
			{
				return new NetworkCredential(ftpAnonimous == 1 ? "anonymous" : ftpUserName, ftpPassword);
			}

			/// <summary>
			/// Recursive mode walks the tree breadth first, using filesAndDirList as a queue that
			/// grows while it is read, then removes the queued directories. Non-recursive mode
			/// sends a single RemoveDirectory request and ignores any failure, so a non-empty or
			/// missing directory is left in place.
			/// </summary>
			private void FtpDeleteDirectory(string serverUri, bool recurcive, DoWorkEventArgs e)
			{
				if(recurcive)
				{
					string subDirectoryUri;
					string fileUri;
					string currentUri = string.Empty;
					ArrayList filesAndDirList = new ArrayList();

					if(Utilities.FtpDirectoryExists(serverUri, FtpGetCredentials(), ftpPassiveMode))
					{
						if(serverUri[serverUri.Length - 1] != '/')
							serverUri = serverUri + "/";
						// The root is queued only if it exists; otherwise the loop does nothing
						// and nothing is removed.
						filesAndDirList.Add(serverUri);
					}

					for(int i = 0; i < filesAndDirList.Count; i++)
					{
						currentUri = filesAndDirList[i].ToString();
						if(!string.IsNullOrEmpty(currentUri) && currentUri[currentUri.Length - 1] != '/')
							currentUri = currentUri + "/";
						string[] filesAndSubDir = Utilities.FtpGetDirectoryList(currentUri, FtpGetCredentials(), ftpPassiveMode);
						if(filesAndSubDir != null)
						{
							for(int m = 0; m < filesAndSubDir.Length; m++)
							{
								string filesOrSubDir = filesAndSubDir[m];
								// The first empty listing entry ends the scan of that directory.
								if(filesOrSubDir.Length < 1)
									break;
								filesOrSubDir = filesOrSubDir.Replace("\r", "");
								// Names made only of dots, such as "." and "..", become empty here
								// and are skipped.
								if(!string.IsNullOrEmpty(filesOrSubDir.Replace(".", "")))
								{
									fileUri = PathUtil.CombineUrl(currentUri, filesOrSubDir);

									// A failed file delete is taken to mean the entry is a
									// directory, which is then queued for its own listing pass.
									if(!Utilities.FtpDeleteFile(fileUri, FtpGetCredentials(), ftpPassiveMode))
									{
										subDirectoryUri = PathUtil.CombineUrl(currentUri, filesOrSubDir);
										if(!filesAndDirList.Contains(subDirectoryUri))
											filesAndDirList.Add(subDirectoryUri);
									}
								}
								if(IsCancelled(e))
									return;
							}
						}
						else
						{
							// A null listing leads to removing currentUri directly as a directory.
							FtpDeleteDirectory(currentUri, false, e);
						}
						if(IsCancelled(e))
							return;
					}
					// Subdirectories are always queued after their parent, so walking the queue
					// from the end removes the deepest levels first and the root at index 0 last.
					for(int k = filesAndDirList.Count; k > 0; k--)
						FtpDeleteDirectory(filesAndDirList[k - 1].ToString(), false, e);
				}
				else
				{
					FtpWebRequest request = Utilities.FtpGetRequest(serverUri, FtpGetCredentials(), ftpPassiveMode);
					request.Credentials = FtpGetCredentials();
					request.Method = WebRequestMethods.Ftp.RemoveDirectory;
					try
					{
						Utilities.FtpGetStringResponse(request);
					}
					catch(Exception)
					{
						return;
					}
				}
			}

			/// <summary>
			/// Returns true for an empty array. Convert.ToInt32 accepts negative numbers, and a
			/// null string converts to 0, so entries such as "-1" or null also count as digital.
			/// </summary>
			private bool IsAllPartsDigital(string[] parts)
			{
				for(int i = 0; i < parts.Length; i++)
				{
					try
					{ Convert.ToInt32(parts[i]); }
					catch { return false; }
				}
				return true;
			}

			private void FtpUploadProgressChanged(long totalBytesUploaded, long fileSize, string fileName)
			{
				if(!m_AsyncWorker.CancellationPending)
				{
					int progress = 100;
					if(totalBytesUploaded < fileSize)
						progress = (int)(totalBytesUploaded / (fileSize / 100));
					m_AsyncWorker.ReportProgress(progress, fileName + " [" + progress.ToString() + "%]");
				}
			}

			/// <summary>
			/// Keeps the request, FileInfo and file stream in fields so CancelUpload can reach
			/// them. The file is sent in 2048-byte chunks, with a progress report and a DoEvents
			/// call after each chunk.
			/// </summary>
			private void FtpFileUpload(string filePath, string serverUri, DoWorkEventArgs e)
			{
				FileInfo info = new FileInfo(filePath);

				UploadFTPRequest = Utilities.FtpGetRequest(serverUri, FtpGetCredentials(), ftpPassiveMode);
				UploadFTPRequest.Method = WebRequestMethods.Ftp.UploadFile;
				UploadFTPRequest.UseBinary = true;
				UploadFTPRequest.ContentLength = info.Length;
				UploadFileInfo = info;
				byte[] buffer = new byte[2048];
				int readCount;
				using(UploadFileStream = info.OpenRead())
				{
					try
					{
						using(UploadStream = UploadFTPRequest.GetRequestStream())
						{
							long totalByesUploaded = 0;
							long fileSize = info.Length;
							do
							{
								// A cancelled upload returns here; the using blocks and the
								// finally still close both streams, but UploadFTPRequest keeps its
								// value.
								if(IsCancelled(e))
									return;
								readCount = UploadFileStream.Read(buffer, 0, buffer.Length);
								UploadStream.Write(buffer, 0, readCount);
								totalByesUploaded += readCount;
								FtpUploadProgressChanged(totalByesUploaded, fileSize, info.Name);
								Application.DoEvents();
							}
							while(readCount >= buffer.Length);

							UploadStream.Close();
						}
					}
					finally
					{
						UploadFileStream.Close();
						// Clearing the field tells CancelUpload that no upload is in progress.
						UploadFileStream = null;
					}
				}
				UploadFTPRequest = null;
			}

			/// <summary>
			/// Acts only while an upload stream is open. It closes the stream, aborts the request,
			/// then tries to delete the argument as a remote file URI, ignoring any error from that
			/// delete.
			/// </summary>
			private void CancelUpload(string UploadFileName)
			{
				if(UploadFileStream != null)
				{
					UploadFileStream.Close();
					UploadFTPRequest.Abort();
					UploadFTPRequest = null;
					UploadFileStream = null;

					try
					{
						Utilities.FtpDeleteFile(UploadFileName, FtpGetCredentials(), ftpPassiveMode);
					}
					catch
					{ }
				}
			}

			#endregion

			#region MSI Installer & Unnistaller
			private void MsiUninstall()
			{
				try
				{
					// sz carries the buffer capacity in and the returned length out. The
					// StringBuilder holds one extra character for the terminator.
					uint sz = 255;
					StringBuilder version = new StringBuilder((int)sz + 1);
					MsiError msiErr = MsiInterop.MsiGetProductInfo(this.msiProductCodeText.Text, "VersionString", version, ref sz);
					// Any result other than NoError is reported as the product not being
					// installed.
					if(msiErr != MsiError.NoError)
					{
						MessageBox.Show("The product is not installed.", "ObroVik for Internet Explorer and .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}
				}
				catch(Exception ex)
				{
					OBDELIXExceptionManager.ShowDialog(this, ex);
					return;
				}
				try
				{
					ProcessStartInfo info = new ProcessStartInfo();
					info.UseShellExecute = true;
					info.FileName = "msiexec.exe";
					info.Arguments = "/x" + this.msiProductCodeText.Text;
					// msiexec is started with /x and the product code. The using block disposes
					// the Process handle at once without waiting, and launch errors are swallowed.
					using(System.Diagnostics.Process p = System.Diagnostics.Process.Start(info))
					{
					}
				}
				catch
				{ }
			}

			/// <summary>
			/// Builds the setup URL from msiUrlText, or from the publishing location when that is
			/// blank, then opens it. ParseTargetLocation may rewrite launchUrl against the project
			/// folder.
			/// </summary>
			private void MsiInstall()
			{
				string launchUrl = string.Empty;
				try
				{
					launchUrl = msiUrlText.Text.Trim();
					if(string.IsNullOrEmpty(launchUrl))
						launchUrl = msiPublishingLocationText.Text.Trim();
					Utilities.PublishType targetPublishType = Utilities.ParseTargetLocation(ref launchUrl, Path.GetDirectoryName(project.FullName));
					if(targetPublishType == Utilities.PublishType.WebSite)
					{
						launchUrl = PathUtil.CombineUrl(launchUrl, msiLanguage + "/" + msiVersion);
						launchUrl = PathUtil.CombineUrl(launchUrl, project.Name.ToLowerInvariant() + ".exe");
					}
					else if(targetPublishType == Utilities.PublishType.Local || targetPublishType == Utilities.PublishType.Server)
					{
						launchUrl = Path.Combine(launchUrl, msiLanguage + "\\" + msiVersion);
						launchUrl = Path.Combine(launchUrl, project.Name.ToLowerInvariant() + ".exe");
						launchUrl = "file://" + launchUrl;
					}
					else
						throw new ApplicationException("The launch url is not correctly formed.");
				}
				catch(Exception ex)
				{
					OBDELIXExceptionManager.ShowDialog(this, ex);
					return;
				}
				if(string.IsNullOrEmpty(launchUrl))
					return;
				try
				{
					// Opens the quoted URL through the shell; if that throws, it falls back to
					// passing the same URL to iexplore.exe.
					System.Diagnostics.Process.Start("\"" + launchUrl + "\"");
				}
				catch(Exception)
				{
					ProcessStartInfo info = new ProcessStartInfo("iexplore.exe", "\"" + launchUrl + "\"");
					System.Diagnostics.Process.Start(info);
					info = null;
				}
			}
			#endregion

			protected override void WndProc(ref Message m)
			{
				// The MSI database is opened only when it is not already being opened.
				// base.WndProc still runs for every message.
				if(m.Msg == WM_LOAD_MSI_FILE)
				{
					if(!msiFileWasBeingOpened)
						MsiOpenDatabase(true);
				}
				base.WndProc(ref m);
			}

			#region IVsWebConnectionDlgSvc COM

			/// <summary>
			/// COM interop declarations over IUnknown; the methods are called through the vtable in
			/// declared order, so signatures and order must not change.
			/// </summary>
			[ComImport(), Guid("97BC5939-9B70-4fc3-B1A5-0C5992333032"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			internal interface IFTPConnectionInfo
			{
				/// <summary>
				/// Returns the user name, the password, and the anonymous and passive flags as
				/// integers.
				/// </summary>
				void GetFtpConnectionInfo([Out, MarshalAs(UnmanagedType.BStr)] out string pbstrUsername, [Out, MarshalAs(UnmanagedType.BStr)] out string pbstrPassword, [Out, MarshalAs(UnmanagedType.I4)] out int pfUseAnonymous, [Out, MarshalAs(UnmanagedType.I4)] out int pfPassive);
			}

			[ComImport(), Guid("E4A1263A-11CF-4c5f-B3D5-E41AFA0ADE59"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			internal interface IVsWebConnectionDlgSvc
			{
				void WebConnectionDlg([In, MarshalAs(UnmanagedType.U4)] uint dwFlags, [Out, MarshalAs(UnmanagedType.BStr)] out string pbstrUrl, [Out, MarshalAs(UnmanagedType.I4)] out int pfUseFrontpageForLocalUrl, [Out, MarshalAs(UnmanagedType.IUnknown)] out object ppunkConnectionInfo, [Out, MarshalAs(UnmanagedType.I4)] out int pfCanceled);
			}

			enum BrowseFlags
			{
				All = 0,
				NoFtp = 8,
				WebOnly = 0xa,
				UncOnly = 0x1c
			}
			#endregion

			private void MsiOpenCertStore()
			{
				msiCertFileText.Text = OpenCertStore(msiCertFileText.Text);
			}

			private void MsiOpenMyPrerequisites()
			{
				// Passes the last path segment of the DTE version, the project file name without
				// extension, the project folder and the bootstrapper path. The dialog result is
				// not used.
				PrerequisitesForm formPrerequisites = new PrerequisitesForm(Path.GetFileName(((_DTE)project.DTE).Version), Path.GetFileNameWithoutExtension(this.project.FullName), Path.GetDirectoryName(this.project.FullName), msiBootstrapperPath);
				if(formPrerequisites.ShowDialog(this) == DialogResult.OK)
				{
				}
			}

			#region ResourceUpdater
			private struct WorkerParams
			{
				public Utilities.PublishType publishType;
				public string publishPath;
				public string publishingLocation;
				public string tempDir;
			}

			internal class PreferencesData
			{
				public bool showInstallUI;
				public bool showUninstallUI;
				public string webPage;
				public bool showDownloaderWindow;
				public bool showRunningApplicationsWarning;
				public bool sign;
				public bool multiLangSetup;
				public string supportedEditions;
				/// <summary>
				/// Defaults: every flag is false and both strings are empty.
				/// </summary>
				public PreferencesData()
				{
					showInstallUI = false;
					showUninstallUI = false;
					webPage = String.Empty;
					showDownloaderWindow = false;
					showRunningApplicationsWarning = false;
					sign = false;
					multiLangSetup = false;
					supportedEditions = string.Empty;
				}
			}

			/// <summary>
			/// Reads the whole file into memory with one Read call, wrapping read errors with the
			/// file path, then hands the bytes to Write.
			/// </summary>
			private void WriteFile(IntPtr h, ResourceId resourceType, ResourceId resourceName, ushort resourceLanguage, string input)
			{
				using(System.IO.FileStream fs = new System.IO.FileStream(input, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					byte[] buffer = null;
					try
					{
						buffer = new byte[fs.Length];
						fs.Read(buffer, 0, (int)fs.Length);
					}
					catch(Exception e)
					{
						throw new Exception(string.Format("Error reading {0}: {1}", input, e.Message), e);
					}
					Write(h, resourceType, resourceName, resourceLanguage, buffer);
				}
			}

			private void Write(IntPtr h, ResourceId resourceType, ResourceId resourceName, ushort resourceLanguage, byte[] buffer)
			{
				try
				{
					// The Win32Exception raised here is caught by the catch below and wrapped
					// again with the resource name, so callers see both messages.
					if(!UpdateResource(h, resourceType.Id, resourceName.Id, resourceLanguage, buffer, (uint)buffer.Length))
						throw new Win32Exception(Marshal.GetLastWin32Error());
				}
				catch(Exception e)
				{
					throw new Exception(string.Format("Error writing {0}: {1}", resourceName.ToString(), e.Message), e);
				}
			}
			#endregion
		}
	}
