/*
 * Creates a self-signed code-signing certificate in a fresh CryptoAPI key container and returns it
 * as PFX bytes, deleting the container afterwards. It also reads a loader manifest to decide
 * whether setup needs administrator rights, checks for WOW64, and forwards bootstrapper resource
 * updates to the publication object. GeneratePrerequisites builds one setup bootstrapper per
 * culture: it fills an MSBuild project template from the form's msi* fields, runs MSBuild on it,
 * and if that fails runs the GenerateBootstrapper task in-process with the same settings. These
 * methods share only form state and need no call order among themselves.
 */
#region Using directives

using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Security.AccessControl;
using System.Globalization;
using EnvDTE;
using System.Runtime.Versioning;

#endregion

namespace ObroVik.Projects.Common
{
	#region WebPublicationForm : Form, IApplicationContext

	/// <summary>
	///  
	///   A Web publication form.
	/// </summary>
	/// 
	public partial class WebPublicationForm : System.Windows.Forms.Form, IWin32Window, IApplicationContext
	{
		// Creates an X.509 certificate.
		private unsafe byte[] CreateCertificate(CspParameters parameters)
		{
			// The name is read before KeyContainerName may be replaced by a GUID, so the
			// certificate subject keeps the name the caller passed in.
			string userName = parameters.KeyContainerName;
			SafeCertContextHandle safeCertContextHandle = SafeCertContextHandle.InvalidHandle;
			SafeCryptProvHandle safeCryptProvHandle = SafeCryptProvHandle.InvalidHandle;
			SafeLocalAllocHandle keyProvInfoHandle = SafeLocalAllocHandle.InvalidHandle;
			SafeLocalAllocHandle signatureAlgorithmHandle = SafeLocalAllocHandle.InvalidHandle;
			IntPtr extensionPtr = IntPtr.Zero;
			IntPtr extensionsPtr = IntPtr.Zero;
			IntPtr endTimePtr = IntPtr.Zero;
			uint storeFlags = 0;

			// CRYPT_MACHINE_KEYSET is carried in storeFlags so that every later
			// CryptAcquireContext call, including the final delete, opens the same machine or user
			// key store.
			if ((parameters.Flags & CspProviderFlags.UseMachineKeyStore) != CspProviderFlags.NoFlags)
			{
				storeFlags |= CAPIBase.CRYPT_MACHINE_KEYSET;
			}

			uint providerNameLength = 0;
			// The first call passes a null buffer only to learn the needed length. If this lookup
			// fails, the first acquire below is skipped and the key goes straight into a
			// GUID-named container, with the caller's provider name.
			bool succeeded = CAPISafe.CryptGetDefaultProvider(CAPIBase.PROV_RSA_FULL, IntPtr.Zero, CAPIBase.CRYPT_MACHINE_DEFAULT, null, ref providerNameLength);
			if (succeeded)
			{
				StringBuilder providerName = new StringBuilder();
				// One extra slot is kept for the terminating null.
				providerName.Capacity = (int)(providerNameLength + 1);
				succeeded = CAPISafe.CryptGetDefaultProvider(CAPIBase.PROV_RSA_FULL, IntPtr.Zero, CAPIBase.CRYPT_MACHINE_DEFAULT, providerName, ref providerNameLength);
				// CspParameters is a reference type, so the caller sees this provider name, and
				// any new container name set below.
				parameters.ProviderName = providerName.ToString();
			}
			if (succeeded)
			{
				succeeded = CAPI.CryptAcquireContext(ref safeCryptProvHandle, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, storeFlags | CAPIBase.CRYPT_NEWKEYSET);
			}
			// The container is made new with CRYPT_NEWKEYSET. Where one of that name exists, it
			// holds someone's keys, so the key is made in a container of a new name.
			if (!succeeded)
			{
				parameters.KeyContainerName = Guid.NewGuid().ToString();
				succeeded = CAPI.CryptAcquireContext(ref safeCryptProvHandle, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, storeFlags | CAPIBase.CRYPT_NEWKEYSET);
			}
			if (!succeeded)
			{
				// Reached only when both the original name and the GUID name could not be created.
				throw new CryptographicException(Marshal.GetLastWin32Error());
			}
			SafeCryptProvHandle hKey = SafeCryptProvHandle.InvalidHandle;
			// CRYPT_EXPORTABLE is needed because the private key is exported into the PFX
			// later.
			if (!CAPISafe.CryptGenKey(safeCryptProvHandle, (uint)parameters.KeyNumber, CAPIBase.CRYPT_EXPORTABLE, ref hKey))
			{
				throw new CryptographicException(Marshal.GetLastWin32Error());
			}

			// Only the handle is released; the key stays in the container and is found again by
			// container name through keyProvInfo.
			CAPISafe.CryptDestroyKey(hKey);

			CAPIBase.CRYPT_KEY_PROV_INFO keyProvInfo = new CAPIBase.CRYPT_KEY_PROV_INFO();
			keyProvInfo.pwszProvName = parameters.ProviderName;
			keyProvInfo.pwszContainerName = parameters.KeyContainerName;
			keyProvInfo.dwProvType = (uint)parameters.ProviderType;
			keyProvInfo.dwKeySpec = (uint)parameters.KeyNumber;
			// These flags match storeFlags, so the certificate context looks for its private key
			// in the same machine or user store that holds it.
			keyProvInfo.dwFlags = ((parameters.Flags & CspProviderFlags.UseMachineKeyStore) == CspProviderFlags.UseMachineKeyStore) ? CAPIBase.CRYPT_MACHINE_KEYSET : 0;
			// LPTR includes LMEM_ZEROINIT, so fields that are not set are passed as zero.
			keyProvInfoHandle = CAPI.LocalAlloc(CAPIBase.LPTR, (uint)Marshal.SizeOf(typeof(CAPIBase.CRYPT_KEY_PROV_INFO)));
			// fDeleteOld is false because the block is newly allocated and has no old strings to
			// free.
			Marshal.StructureToPtr(keyProvInfo, keyProvInfoHandle.DangerousGetHandle(), false);

			CAPIBase.CRYPT_ALGORITHM_IDENTIFIER signatureAlgorithm = new CAPIBase.CRYPT_ALGORITHM_IDENTIFIER();
			// Only the algorithm's object identifier is set; its parameters stay zero from LPTR.
			signatureAlgorithm.pszObjId = "1.3.14.3.2.29";
			signatureAlgorithmHandle = CAPI.LocalAlloc(CAPIBase.LPTR, (uint)Marshal.SizeOf(typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER)));
			Marshal.StructureToPtr(signatureAlgorithm, signatureAlgorithmHandle.DangerousGetHandle(), false);

			// Add codesigning usage
			Oid codeSigningOid = new Oid("1.3.6.1.5.5.7.3.3");
			OidCollection oidc = new OidCollection();
			oidc.Add(codeSigningOid);

			// create the certificate extension
			X509EnhancedKeyUsageExtension eku = new X509EnhancedKeyUsageExtension(oidc, false);
			CAPIBase.CERT_EXTENSION extension = new CAPIBase.CERT_EXTENSION();
			extension.fCritical = eku.Critical;
			extension.pszObjId = CAPIBase.szOID_ENHANCED_KEY_USAGE;
			// The encoded extension value is copied into unmanaged memory because the native
			// structure holds only a pointer and a length.
			extension.Value.cbData = (uint)eku.RawData.Length;
			extension.Value.pbData = Marshal.AllocHGlobal(eku.RawData.Length);
			Marshal.Copy(eku.RawData, 0, extension.Value.pbData, eku.RawData.Length);

			CAPIBase.CERT_EXTENSIONS extensions = new CAPIBase.CERT_EXTENSIONS();
			// rgExtension points at a single CERT_EXTENSION, matching this count of one.
			extensions.cExtensions = 1;
			extensionPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSION)));
			Marshal.StructureToPtr(extension, extensionPtr, false);
			extensions.rgExtension = extensionPtr;
			extensionsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSIONS)));
			Marshal.StructureToPtr(extensions, extensionsPtr, false);

			CAPIBase.SYSTEMTIME endTime = new CAPIBase.SYSTEMTIME();
			// Only year, month and day are set; the time fields stay zero. The start time is
			// passed as IntPtr.Zero below, which leaves it to the API.
			endTime.wYear = 2039;
			endTime.wMonth = 1;
			endTime.wDay = 2;
			endTimePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.SYSTEMTIME)));
			Marshal.StructureToPtr(endTime, endTimePtr, false);

			X500DistinguishedName subjectName = new X500DistinguishedName("cn=" + userName);
			// The pointer is valid only while the array is pinned, so the native call has to be
			// made inside this block.
			fixed (byte* subjectNamePtr = subjectName.RawData)
			{
				CAPIBase.CRYPTOAPI_BLOB subjectBlob = new CAPIBase.CRYPTOAPI_BLOB();
				subjectBlob.cbData = (uint)subjectName.RawData.Length;
				subjectBlob.pbData = new IntPtr(subjectNamePtr);
				// The provider handle and the key provider info tie the new certificate to the
				// private key just generated in the container.
				safeCertContextHandle = CAPIUnsafe.CertCreateSelfSignCertificate(safeCryptProvHandle, new IntPtr(&subjectBlob), 0, keyProvInfoHandle.DangerousGetHandle(), signatureAlgorithmHandle.DangerousGetHandle(), IntPtr.Zero, endTimePtr, extensionsPtr);
			}

			// Clean up the Mashalled pointers
			Marshal.FreeHGlobal(endTimePtr);
			Marshal.FreeHGlobal(extensionsPtr);
			Marshal.FreeHGlobal(extensionPtr);
			// The extension structure was copied by value into extensionPtr, and both copies point
			// to this one buffer, so it is freed once, here.
			Marshal.FreeHGlobal(extension.Value.pbData);

			// Clean up the pointers, and structures that were passed in to CertCreateSelfSignCertificate
			Marshal.DestroyStructure(keyProvInfoHandle.DangerousGetHandle(), typeof(CAPIBase.CRYPT_KEY_PROV_INFO));
			keyProvInfoHandle.Dispose();

			Marshal.DestroyStructure(signatureAlgorithmHandle.DangerousGetHandle(), typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER));
			signatureAlgorithmHandle.Dispose();

			if ((safeCertContextHandle == null) || safeCertContextHandle.IsInvalid)
			{
				throw new CryptographicException(Marshal.GetLastWin32Error());
			}

			X509Certificate2 cert = new X509Certificate2(safeCertContextHandle.DangerousGetHandle());
			// The key was made exportable, so the PFX carries the private key. This export must
			// come before the container is deleted below, because the key lives in the container.
			byte[] data = new X509Certificate2Collection(new X509Certificate2[] { cert }).Export(X509ContentType.Pfx);

			safeCertContextHandle.Dispose();

			// Delete the temporary key container
			if (!CAPI.CryptAcquireContext(ref safeCryptProvHandle, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, storeFlags | CAPIBase.CRYPT_DELETEKEYSET))
			{
				throw new CryptographicException(Marshal.GetLastWin32Error());
			}

			// Once the container is deleted, the private key exists only inside this PFX blob.
			return data;
		}

		private void UpdateBootstraperResources(string tempDir, 
			string binFilePath, string installationUrl, string prerequisitesPath, 
			X509Certificate2 certificate, bool sha1, bool sha256, 
			string timestampUri, string timestampUriSHA256)
		{
			// All arguments go to the publication object unchanged.
			Publication().UpdateBootstraperResources(tempDir, binFilePath, installationUrl, prerequisitesPath, certificate, sha1, sha256, timestampUri, timestampUriSHA256);
		}

		// Analyzes the OBDELIXLoaderManifest.xml file and defines whether the administrator's privileges are required.
		private bool IsAdminPrivileges(string loaderManifest)
		{
			// Administrator rights are the default; only an explicit user setting lowers them.
			string admin = string.Empty;
			XmlTextReader reader = null;
			XmlDocument manifest = new XmlDocument();

			try
			{
				try
				{
					reader = new XmlTextReader(loaderManifest);
					// With no resolver, loading the manifest does not fetch external DTDs or
					// entities.
					reader.XmlResolver = null;
					manifest.Load(reader);
				}
				finally
				{
					// The reader is closed even when Load throws; the outer catch then swallows
					// the error and true is returned.
					if (reader != null) reader.Close();
				}

				XmlElement root = manifest.DocumentElement;

				if (root != null)
				{
					// The indexer returns the first child element with this name, or null.
					XmlElement settings = root["loaderSettings"];
					if (settings != null)
					{
						XmlAttribute attribute = settings.Attributes["privileges"];
						if (attribute != null)
						{
							// Only a privileges value that matches "user" returns false. A missing
							// file, a parse error, a missing element or attribute, or any other
							// value such as "admin" falls through to true.
							if (Utilities.CompareOBDELIXStrings(attribute.Value, "user")) return false;
						}
					}
				}
			}
			catch
			{
			}

			return true;
		}

		// Defines whether a bootstrapper component should be generated.
		private bool IsPrerequisitesNeeded()
		{
			return this.msiCreatePrerequisites;
		}

		// Checks whether the system supports WOW64 and whether the current process runs under it.
		private bool CheckSystemWow64Support(ref bool x86Process)
		{
			// Starts as true and stays true when WOW64 is not supported.
			x86Process = true;
			StringBuilder winPath = new StringBuilder(256);
			// A non-zero result means the system has a WOW64 directory; the path itself is not
			// used.
			bool supported = WinAPI.GetSystemWow64Directory(winPath, (uint)winPath.Capacity) != 0;
			// Overwrites x86Process with whether the current process runs under WOW64.
			if (supported) WinAPI.IsWow64Process(WinAPI.GetCurrentProcess(), ref x86Process);
			return supported;
		}

		// Generates all setup bootstrapping files.
		private void GeneratePrerequisites(string outputPath, string appUrl,
			string componentsUrl, string defaultCultureName, string languages, bool generateMultiLangPrerequisites)
		{
			// When prerequisites are switched off, no files are produced.
			if (this.msiCreatePrerequisites)
			{
				// Generate the msbuild file
				string tempFile = Path.Combine(outputPath, "setup.msbuild");
				string path = this.msiBootstrapperPath;
				string dteVer = System.IO.Path.GetFileName(this.project.DTE.Version);

				if (string.IsNullOrEmpty(path))
				{
					// With no configured path, the directory is found from the DTE version and the
					// image runtime version.
					path = Utilities.GetDetectedBootstrapperDirectory(dteVer, this.ImageRuntimeVersion);
				}

				// Add a culture list for the output directory
				List<string> lstCultures = new List<string>();
				// The empty entry stands for the default culture: its output goes straight into
				// outputPath and it uses defaultCultureName.
				lstCultures.Add(string.Empty);
				int lcid;
				if (!string.IsNullOrEmpty(languages)) 
				{
					if (generateMultiLangPrerequisites)
					{
						string[] cultures = languages.Split(new char[] { ',' });
						foreach (string culture in cultures)
						{
							if (!string.IsNullOrEmpty(culture.Trim()))
							{
								// Each entry that parses as an integer is taken as an LCID and
								// turned into a culture name, which becomes an output subfolder.
								// Entries that are not numbers are skipped.
								if (int.TryParse(culture, out lcid)) lstCultures.Add(CultureInfo.GetCultureInfo(lcid).Name);
							}
						}
					}
				}

				string appDir = string.Empty;

				// InstallRoot is the base folder for the MSBuild path. If the value is missing,
				// appDir stays empty and the MSBuild path ends up relative.
				OBDELIXRegistry key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\.NETFramework", false);
				try
				{
					if (key.CurrentKey != null)
					{
						appDir = (string)key.CurrentKey.GetValue("InstallRoot", string.Empty);
					}
				}
				finally
				{
					if (key != null) ((IDisposable)key).Dispose();
				}

				// Each culture is built on its own, so a failure for one does not stop the next.
				foreach (string culture in lstCultures)
				{
					bool generateBootstrapper = false;
					System.Diagnostics.Process process = null;

					try
					{
#pragma warning disable 618
						#region

						// The template holds $Name$ placeholders that the replacements below fill
						// in.
						string projectContent = ObroVik.IE.SetupWizard.SetupProject.bootstrapper;
						projectContent = projectContent.Replace("$ApplicationFile$", this.downloaderFileName);
						projectContent = projectContent.Replace("$ApplicationName$", this.msiProductNameText.Text);
						projectContent = projectContent.Replace("$ApplicationUrl$", string.Empty);
						projectContent = projectContent.Replace("$Path$", path);
						projectContent = projectContent.Replace("$OutputPath$", string.IsNullOrEmpty(culture) ? outputPath : Path.Combine(outputPath, culture));

						// The three ways to deliver components set the same three placeholders.
						// The fallback below chooses between them in the same way.
						if (this.msiInstallFromVendor)
						{
							projectContent = projectContent.Replace("$ComponentsUrl$", string.Empty);
							projectContent = projectContent.Replace("$ComponentsLocation$", Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.HomeSite.ToString());
							projectContent = projectContent.Replace("$CopyComponents$", "true");
						}
						else if (this.msiInstallFromCustomLocation)
						{
							projectContent = projectContent.Replace("$ComponentsUrl$", this.msiPrerequisitesCustomLocation);
							projectContent = projectContent.Replace("$ComponentsLocation$", Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Absolute.ToString());
							projectContent = projectContent.Replace("$CopyComponents$", "false");
						}
						else
						{
							projectContent = projectContent.Replace("$ComponentsUrl$", string.Empty);
							projectContent = projectContent.Replace("$ComponentsLocation$", Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Relative.ToString());
							projectContent = projectContent.Replace("$CopyComponents$", "true");
						}

						projectContent = projectContent.Replace("$SupportUrl$", string.Empty);
						if (string.IsNullOrEmpty(culture)) projectContent = projectContent.Replace("$Culture$", defaultCultureName);
						else projectContent = projectContent.Replace("$Culture$", culture);

						string msbuildPath = string.Empty;
						// The DTE version picks both the ToolsVersion attribute and the framework
						// folder that holds MSBuild.exe; any version not matched uses the latest
						// framework folder.
						if (Utilities.CompareOBDELIXStrings(dteVer, "8.0"))
						{
							projectContent = projectContent.Replace("$ToolsVersion$", string.Empty);
							msbuildPath = System.IO.Path.Combine(appDir, "v2.0.50727");
						}
						else if (Utilities.CompareOBDELIXStrings(dteVer, "9.0"))
						{
							projectContent = projectContent.Replace("$ToolsVersion$", "ToolsVersion=\"3.5\"");
							msbuildPath = System.IO.Path.Combine(appDir, "v3.5");
						}
						else
						{
							projectContent = projectContent.Replace("$ToolsVersion$", "ToolsVersion=\"4.0\"");
							msbuildPath = System.IO.Path.Combine(appDir, Utilities.GetLatestFrameworkVersion());
						}
						msbuildPath = System.IO.Path.Combine(msbuildPath, "MSBuild.exe");
						projectContent = projectContent.Replace("$XmlNS$", "xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"");

						// One BootstrapperFile item is added per prerequisite, with the list key
						// as the product code and the list value as the product name.
						string chain = string.Empty;
						for (int i = 0; i < this.msiPrerequisitesList.Count; i++)
						{
							string productCode = (string)this.msiPrerequisitesList.GetKey(i);

							string itemStart = "        <BootstrapperFile Include=\"";
							string productNameStart = "\" >\r\n            <ProductName>";
							string itemEnd = "</ProductName>\r\n        </BootstrapperFile>\r\n";

							chain += (itemStart + productCode + productNameStart + ((string)this.msiPrerequisitesList[productCode]) + itemEnd);
						}
						projectContent = projectContent.Replace("$Items$", chain);
						
						#endregion

						Utilities.SaveItem(tempFile, projectContent);

						process = new System.Diagnostics.Process();
						process.StartInfo.FileName = msbuildPath;
						// The window is hidden and no output is captured, so only the exit code
						// tells success from failure.
						process.StartInfo.UseShellExecute = true;
						process.StartInfo.RedirectStandardOutput = false;
						process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						process.StartInfo.Arguments = "/nologo /noconsolelogger \"" + tempFile + "\"";
						process.Start();
						process.WaitForExit();
						// A non-zero exit code is thrown so that the catch below switches to the
						// in-process fallback.
						if (process.ExitCode != 0)
						{
							throw new Win32Exception(process.ExitCode);
						}
#pragma warning restore 618
					}
					catch
					{
						// Any failure, whether filling the template, saving, starting MSBuild or a
						// bad exit code, switches this culture to the fallback.
						generateBootstrapper = true;
					}
					finally
					{
						if (process != null) process.Dispose();
						// The temporary project is removed whether or not the build worked; an
						// error while deleting it is ignored.
						if (File.Exists(tempFile))
						{
							try
							{
								File.Delete(tempFile);
							}
							catch
							{
							}
						}
					}

					if (generateBootstrapper)
					{
						try
						{
							// The fallback passes only the product codes (the list keys); it uses
							// the same culture, path and component location rules as the template.
							Microsoft.Build.Utilities.TaskItem[] prerequisites = new Microsoft.Build.Utilities.TaskItem[this.msiPrerequisitesList.Count];
							Microsoft.Build.Tasks.GenerateBootstrapper task = new Microsoft.Build.Tasks.GenerateBootstrapper();
							task.ApplicationName = this.msiProductNameText.Text;
							task.ApplicationFile = this.downloaderFileName;
							if (string.IsNullOrEmpty(culture)) task.Culture = defaultCultureName;
							else task.Culture = culture;
							for (int i = 0; i < this.msiPrerequisitesList.Count; i++)
								prerequisites[i] = new Microsoft.Build.Utilities.TaskItem((string)this.msiPrerequisitesList.GetKeyList()[i]);
							task.BootstrapperItems = prerequisites;
							task.Path = path;

							if (this.msiInstallFromVendor)
							{
								task.ComponentsLocation = Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.HomeSite.ToString();
								task.CopyComponents = true;
							}
							else if (this.msiInstallFromCustomLocation)
							{
								task.ComponentsLocation = Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Absolute.ToString();
								task.ComponentsUrl = this.msiPrerequisitesCustomLocation;
								task.CopyComponents = false;
							}
							else
							{
								task.ComponentsLocation = Microsoft.Build.Tasks.Deployment.Bootstrapper.ComponentsLocation.Relative.ToString();
								task.CopyComponents = true;
							}

							task.OutputPath = string.IsNullOrEmpty(culture) ? outputPath : Path.Combine(outputPath, culture);
							task.Execute();
						}
						catch (Exception ex)
						{
							// The error is shown with this form as the owner, and the loop goes on
							// to the next culture.
							OBDELIXExceptionManager.ShowDialog(this, ex, MessageBoxButtons.OK, MessageBoxIcon.Error, OBDELIXExceptionManager.UserErrorDefaultButton.Default);
						}
					}
				}
			}
		}
	}

	#endregion
}
