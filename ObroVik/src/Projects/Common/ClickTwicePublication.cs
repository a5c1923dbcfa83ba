using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The pieces of a ClickTwice publication that the publish dialog and the command-line
	/// publisher share: version_info.xml, the downloader's resources and the copy to a folder.
	/// The fields are the product's and the options' values, under the names the dialog gives them.
	/// </summary>
	internal class ClickTwicePublication
	{
		internal string viAppName = String.Empty;
		internal ushort msiLanguage = 0;
		internal string msiVersion = String.Empty;
		internal string msiProductCode = String.Empty;
		internal string msiProductName = String.Empty;
		internal string msiProductAuthor = String.Empty;
		internal string msiDescription = String.Empty;
		internal string msiLanguagesText = String.Empty;
		internal string msiEdition = String.Empty;
		internal string msiIconFile = String.Empty;
		internal string databasePath = String.Empty;
		internal string customActionFilePath = String.Empty;
		internal string customActionClassName = String.Empty;
		internal WebPublicationForm.PreferencesData msiPreferences = new WebPublicationForm.PreferencesData();
		internal bool msiCreatePrerequisites = false;
		internal int supportedApps = 0;
		internal bool useUnmanagedDownloader = true;
		internal string downloaderFileName = String.Empty;
		internal string componentId = String.Empty;
		internal string projectName = String.Empty;
		internal string cancelText = String.Empty;
		internal bool elevation = true;

		// Defines whether a bootstrapper component should be generated.
		private bool IsPrerequisitesNeeded()
		{
			return this.msiCreatePrerequisites;
		}

		/// <summary>Sets e.Cancel when the worker is asked to stop; without a worker (the command-line publisher) nothing stops.</summary>
		internal static bool IsCancelled(BackgroundWorker worker, DoWorkEventArgs e)
		{
			if (worker == null)
				return false;
			if (worker.CancellationPending)
				e.Cancel = true;
			return e.Cancel;
		}

		/// <summary>
		/// Writes a new update description from scratch, replacing any file at versionInfoPath. The
		/// schema version written here is 1.1. Returns the bare file names listed under "files" (the
		/// package, custom action files, prerequisites) in the order they were written.
		/// </summary>
		internal ArrayList CreateVersionInfo(string versionInfoPath, string downloaderPath, string msiPath, string installationUrl, SortedList customActionFiles, SortedList prerequisitesFiles)
		{
			XmlTextWriter versionInfoWriter = null;
			ArrayList hashFiles = new ArrayList();
			try
			{
				string versionInfoFolder = Path.GetDirectoryName(versionInfoPath);
				if (!Directory.Exists(versionInfoFolder))
					Directory.CreateDirectory(versionInfoFolder);
				versionInfoWriter = new XmlTextWriter(versionInfoPath, Encoding.UTF8);
				versionInfoWriter.Formatting = Formatting.Indented;
				versionInfoWriter.WriteStartDocument();
				versionInfoWriter.WriteStartElement("application");
				versionInfoWriter.WriteAttributeString("name", viAppName);
				versionInfoWriter.WriteAttributeString("version", "1.1");
				versionInfoWriter.WriteStartElement("product");
				versionInfoWriter.WriteAttributeString("language", msiLanguage.ToString());
				versionInfoWriter.WriteStartElement("version");
				versionInfoWriter.WriteAttributeString("name", msiVersion);
				versionInfoWriter.WriteAttributeString("installationUrl", installationUrl);
				versionInfoWriter.WriteAttributeString("productCode", msiProductCode);
				versionInfoWriter.WriteAttributeString("languages", msiLanguagesText.Replace(" ", string.Empty));
				// Update type precedence: a configured web page wins over a bootstrapper, and a
				// bootstrapper is chosen only when prerequisites are needed. Otherwise the client
				// downloads the package directly.
				if (!string.IsNullOrEmpty(msiPreferences.webPage))
					versionInfoWriter.WriteAttributeString("updateType", "webPage");
				else if (IsPrerequisitesNeeded())
					versionInfoWriter.WriteAttributeString("updateType", "bootstrapper");
				else
					versionInfoWriter.WriteAttributeString("updateType", "directLink");
				versionInfoWriter.WriteAttributeString("edition", msiEdition.Trim());
				string hash = string.Empty;
				// The "hash" attribute on the files element is the MD5 of the downloader, not of the
				// package. The package's own hash goes on its file element below.
				hash = Crypto.GetMD5FileHash(downloaderPath);
				versionInfoWriter.WriteStartElement("files");
				versionInfoWriter.WriteAttributeString("msi", Path.GetFileNameWithoutExtension(databasePath));
				if (!string.IsNullOrEmpty(customActionFilePath))
					versionInfoWriter.WriteAttributeString("customActionAssembly", Path.GetFileNameWithoutExtension(customActionFilePath));
				if (!string.IsNullOrEmpty(customActionClassName))
					versionInfoWriter.WriteAttributeString("customActionClass", customActionClassName);
				versionInfoWriter.WriteAttributeString("hash", hash);
				string relativePath = Path.GetFileName(msiPath);
				hash = Crypto.GetMD5FileHash(msiPath);
				versionInfoWriter.WriteStartElement("file");
				versionInfoWriter.WriteAttributeString("hash", hash);
				versionInfoWriter.WriteString(relativePath);
				versionInfoWriter.WriteEndElement();
				hashFiles.Add(relativePath);
				if (customActionFiles.Count > 0)
				{
					foreach (string fileName in customActionFiles.Keys)
					{
						hash = Crypto.GetMD5FileHash((string)customActionFiles[fileName]);
						versionInfoWriter.WriteStartElement("file");
						versionInfoWriter.WriteAttributeString("hash", hash);
						// Custom action files are listed under an "actions" subfolder. The returned list keeps
						// only the file name, without that folder.
						versionInfoWriter.WriteString(Path.Combine("actions", fileName));
						versionInfoWriter.WriteEndElement();
						hashFiles.Add(Path.GetFileName(fileName));
					}
				}
				if (prerequisitesFiles.Count > 0)
				{
					string fname, fpath;
					foreach (string fileName in prerequisitesFiles.Keys)
					{
						fname = fileName;
						fpath = (string)prerequisitesFiles[fname];
						hash = Crypto.GetMD5FileHash(fpath);
						versionInfoWriter.WriteStartElement("file");
						versionInfoWriter.WriteAttributeString("hash", hash);
						versionInfoWriter.WriteAttributeString("prerequisite", "true");
						// A prerequisite key such as "de-DE\setup.exe" names its culture in the first path
						// segment. An unknown culture name makes GetCultureInfo throw; that is swallowed and
						// the file gets no language attribute. A key with no backslash never gets a language
						// either.
						string[] parts = fileName.Split('\\');
						if (parts.Length > 1)
						{
							CultureInfo ci = null;
							try
							{
								ci = CultureInfo.GetCultureInfo(parts[0]);
							}
							catch (Exception)
							{
							}
							if (ci != null)
								versionInfoWriter.WriteAttributeString("language", ci.LCID.ToString());
						}
						versionInfoWriter.WriteString(Path.Combine("prerequisites", fileName));
						versionInfoWriter.WriteEndElement();
						hashFiles.Add(Path.GetFileName(fileName));
					}
				}
				// Closes "files". The four closings after the preferences close, in turn, preferences,
				// version, product and application.
				versionInfoWriter.WriteEndElement();
				versionInfoWriter.WriteStartElement("preferences");
				versionInfoWriter.WriteElementString("showInstallUI", msiPreferences.showInstallUI ? "true" : "false");
				versionInfoWriter.WriteElementString("showUninstallUI", msiPreferences.showUninstallUI ? "true" : "false");
				// webPage and supportedEditions are trimmed here. They must not be null, or Trim throws
				// before the file is finished.
				versionInfoWriter.WriteElementString("webPage", msiPreferences.webPage.Trim());
				versionInfoWriter.WriteElementString("showDownloaderWindow", msiPreferences.showDownloaderWindow ? "true" : "false");
				versionInfoWriter.WriteElementString("showRunningApplicationsWarning", msiPreferences.showRunningApplicationsWarning ? "true" : "false");
				versionInfoWriter.WriteElementString("supportedEditions", msiPreferences.supportedEditions.Trim());
				versionInfoWriter.WriteEndElement();
				versionInfoWriter.WriteEndElement();
				versionInfoWriter.WriteEndElement();
				versionInfoWriter.WriteEndElement();
			}
			finally
			{
				// The writer is flushed and closed even when hashing or writing throws, so a partial file
				// may be left on disk.
				if (versionInfoWriter != null)
				{
					versionInfoWriter.Flush();
					versionInfoWriter.Close();
				}
			}
			return hashFiles;
		}

		/// <summary>
		/// Merges the current version into an existing description and returns the same list of file
		/// names as CreateVersionInfo. A missing or unparsable file is recreated from scratch instead.
		/// Unlike a new file, the existing root "version" attribute is left as it is.
		/// </summary>
		internal ArrayList UpdateVersionInfo(string versionInfoPath, string downloaderPath, string msiPath, 
																				string installationUrl, SortedList customActionFiles, SortedList prerequisitesFiles)
		{
			XmlTextReader versionInfoReader = null;
			XmlTextWriter versionInfoWriter = null;
			ArrayList hashFiles = new ArrayList();
			try
			{
				XmlDocument outputDoc = new XmlDocument();
				//load the outputxml
				try
				{
					versionInfoReader = new XmlTextReader(versionInfoPath);
					versionInfoReader.XmlResolver = null;
					outputDoc.Load(versionInfoReader);
				}
				catch (Exception)
				{
					if (versionInfoReader != null)
					{
						versionInfoReader.Close();
						versionInfoReader = null;
					}
					// there is no xml or the xml is not valid
					return CreateVersionInfo(versionInfoPath, downloaderPath, msiPath, installationUrl, customActionFiles, prerequisitesFiles);
				}
				finally
				{
					if (versionInfoReader != null)
						versionInfoReader.Close();
				}
				//get application node
				XmlNodeList appNodes = outputDoc.GetElementsByTagName("application");
				if (appNodes != null)
				{
					// The document is changed and saved only when there is exactly one application element.
					// Otherwise nothing is written and the returned list is empty.
					if (appNodes.Count == 1)
					{
						int ix;
						string sUrl;
						XmlAttribute xmlAttr;
						XmlNode appMainNode  = null;
						XmlNode appChildNode = null;
						XmlNode productNode  = null;
						// updating the application attributes
						XmlNode appNode = appNodes[0];
						xmlAttr = appNode.Attributes["name"];
						// The name is updated only if the attribute already exists; it is never added.
						if (xmlAttr != null)
							xmlAttr.Value = viAppName;
						//search the existing "product" child node
						if (appNode.HasChildNodes)
						{
							appChildNode = appNode.FirstChild;
							while (appChildNode != null)
							{
								try
								{
									xmlAttr = appChildNode.Attributes["language"];
									if (xmlAttr != null)
									{
										sUrl = xmlAttr.Value;
										if (!string.IsNullOrEmpty(sUrl))
										{
											ix = Convert.ToInt32(sUrl);
											if (ix == msiLanguage)
											{
												productNode = appChildNode;
												break;
											}
										}
									}
								}
								finally
								{
									// The advance sits in finally, so it also runs on break. The match has already
									// been stored by then, so the loop result is unaffected.
									appChildNode = appChildNode.NextSibling;
								}
							}
						}
						//OK, the the "product" node is found
						if (productNode != null)
						{
							//searching for the version child node with the same name
							if (productNode.HasChildNodes)
							{
								appChildNode = productNode.FirstChild;
								while (appChildNode != null)
								{
									try
									{
										xmlAttr = appChildNode.Attributes["name"];
										if (xmlAttr != null)
										{
											if (Utilities.CompareOBDELIXStrings(xmlAttr.Value, msiVersion))
											{
												appMainNode = appChildNode;
												break;
											}
										}
									}
									finally
									{
										appChildNode = appChildNode.NextSibling;
									}
								}
								//found, deleting...
								if (appMainNode != null)
								{
									// An existing entry for the same version is removed and rebuilt below.
									// Republishing a version therefore replaces it, and the new entry moves to the
									// end of the product's children.
									productNode.RemoveChild(appMainNode);
									appMainNode = null;
								}
							}
						}
						else
						{
							//create new "product" child node
							productNode = outputDoc.CreateElement("product");
							xmlAttr = outputDoc.CreateAttribute("language");
							xmlAttr.Value = msiLanguage.ToString();
							productNode.Attributes.Append(xmlAttr);
							appNode.AppendChild(productNode);
						}
						//create new "version" child node
						if (productNode != null)
						{
							appMainNode = outputDoc.CreateElement("version");
							// appending version properties as attributes
							xmlAttr = outputDoc.CreateAttribute("name");
							xmlAttr.Value = msiVersion;
							appMainNode.Attributes.Append(xmlAttr);

							xmlAttr = outputDoc.CreateAttribute("installationUrl");
							xmlAttr.Value = installationUrl;
							appMainNode.Attributes.Append(xmlAttr);

							xmlAttr = outputDoc.CreateAttribute("productCode");
							xmlAttr.Value = msiProductCode.Trim();
							appMainNode.Attributes.Append(xmlAttr);

							xmlAttr = outputDoc.CreateAttribute("languages");
							xmlAttr.Value = msiLanguagesText.Replace(" ", string.Empty);
							appMainNode.Attributes.Append(xmlAttr);

							xmlAttr = outputDoc.CreateAttribute("updateType");
							if (!string.IsNullOrEmpty(msiPreferences.webPage))
								xmlAttr.Value = "webPage";
							else if (IsPrerequisitesNeeded())
								xmlAttr.Value = "bootstrapper";
							else
								xmlAttr.Value = "directLink";
							appMainNode.Attributes.Append(xmlAttr);

							xmlAttr = outputDoc.CreateAttribute("edition");
							xmlAttr.Value = msiEdition.Trim();
							appMainNode.Attributes.Append(xmlAttr);

							// The version node is attached before its children are built. Everything appended to
							// it afterwards is already part of the document.
							productNode.AppendChild(appMainNode);

							XmlElement filesElm;
							XmlElement versionElm = outputDoc.CreateElement("files");
							string hash = string.Empty;
							hash = Crypto.GetMD5FileHash(downloaderPath);

							xmlAttr = outputDoc.CreateAttribute("msi");
							xmlAttr.Value = Path.GetFileNameWithoutExtension(msiPath);
							versionElm.Attributes.Append(xmlAttr);
							if (!string.IsNullOrEmpty(customActionFilePath))
							{
								xmlAttr = outputDoc.CreateAttribute("customActionAssembly");
								xmlAttr.Value = Path.GetFileNameWithoutExtension(customActionFilePath);
								versionElm.Attributes.Append(xmlAttr);
							}
							if (!string.IsNullOrEmpty(customActionClassName))
							{
								xmlAttr = outputDoc.CreateAttribute("customActionClass");
								xmlAttr.Value = customActionClassName;
								versionElm.Attributes.Append(xmlAttr);
							}
							xmlAttr = outputDoc.CreateAttribute("hash");
							xmlAttr.Value = hash;
							versionElm.Attributes.Append(xmlAttr);
							appMainNode.AppendChild(versionElm);

							string relativePath = Path.GetFileName(msiPath);
							hash = Crypto.GetMD5FileHash(msiPath);

							filesElm = outputDoc.CreateElement("file");
							xmlAttr = outputDoc.CreateAttribute("hash");
							xmlAttr.Value = hash;
							filesElm.Attributes.Append(xmlAttr);
							filesElm.AppendChild(outputDoc.CreateTextNode(relativePath));
							versionElm.AppendChild(filesElm);
							hashFiles.Add(relativePath);

							if (customActionFiles.Count > 0)
							{
								foreach (string fileName in customActionFiles.Keys)
								{
									hash = Crypto.GetMD5FileHash((string)customActionFiles[fileName]);
									filesElm = outputDoc.CreateElement("file");
									xmlAttr = outputDoc.CreateAttribute("hash");
									xmlAttr.Value = hash;
									filesElm.Attributes.Append(xmlAttr);
									filesElm.AppendChild(outputDoc.CreateTextNode(Path.Combine("actions", fileName)));
									versionElm.AppendChild(filesElm);
									hashFiles.Add(Path.GetFileName(fileName));
								}
							}
							if (prerequisitesFiles.Count > 0)
							{
								string fname, fpath;
								foreach (string fileName in prerequisitesFiles.Keys)
								{
									fname = fileName;
									fpath = (string)prerequisitesFiles[fname];
									hash = Crypto.GetMD5FileHash(fpath);
									filesElm = outputDoc.CreateElement("file");
									xmlAttr = outputDoc.CreateAttribute("hash");
									xmlAttr.Value = hash;
									filesElm.Attributes.Append(xmlAttr);
									xmlAttr = outputDoc.CreateAttribute("prerequisite");
									xmlAttr.Value = "true";
									filesElm.Attributes.Append(xmlAttr);
									// Same culture rule as in CreateVersionInfo: a first path segment that is a
									// known culture name becomes the file's LCID.
									string[] parts = fname.Split('\\');
									if (parts.Length > 1)
									{
										CultureInfo ci = null;
										try
										{
											ci = CultureInfo.GetCultureInfo(parts[0]);
										}
										catch (Exception)
										{
										}
										if (ci != null)
										{
											xmlAttr = outputDoc.CreateAttribute("language");
											xmlAttr.Value = ci.LCID.ToString();
											filesElm.Attributes.Append(xmlAttr);
										}
									}
									filesElm.AppendChild(outputDoc.CreateTextNode(Path.Combine("prerequisites", fileName)));
									versionElm.AppendChild(filesElm);
									hashFiles.Add(Path.GetFileName(fileName));
								}
							}
							//updating the preferences
							XmlElement preferencesElm = outputDoc.CreateElement("preferences");
							appMainNode.AppendChild(preferencesElm);
							filesElm = outputDoc.CreateElement("showInstallUI");
							filesElm.AppendChild(outputDoc.CreateTextNode(msiPreferences.showInstallUI ? "true" : "false"));
							preferencesElm.AppendChild(filesElm);
							filesElm = outputDoc.CreateElement("showUninstallUI");
							filesElm.AppendChild(outputDoc.CreateTextNode(msiPreferences.showUninstallUI ? "true" : "false"));
							preferencesElm.AppendChild(filesElm);
							filesElm = outputDoc.CreateElement("webPage");
							filesElm.AppendChild(outputDoc.CreateTextNode(msiPreferences.webPage.Trim()));
							preferencesElm.AppendChild(filesElm);
							filesElm = outputDoc.CreateElement("showDownloaderWindow");
							filesElm.AppendChild(outputDoc.CreateTextNode(msiPreferences.showDownloaderWindow ? "true" : "false"));
							preferencesElm.AppendChild(filesElm);
							filesElm = outputDoc.CreateElement("showRunningApplicationsWarning");
							filesElm.AppendChild(outputDoc.CreateTextNode(msiPreferences.showRunningApplicationsWarning ? "true" : "false"));
							preferencesElm.AppendChild(filesElm);
							filesElm = outputDoc.CreateElement("supportedEditions");
							filesElm.AppendChild(outputDoc.CreateTextNode(msiPreferences.supportedEditions.Trim()));
							preferencesElm.AppendChild(filesElm);
						}
						try
						{
							// The whole document is written back over the source file. The reader was closed
							// earlier, so the file is no longer held open.
							versionInfoWriter = new XmlTextWriter(versionInfoPath, Encoding.UTF8);
							versionInfoWriter.Formatting = Formatting.Indented;
							//save the output to a file
							outputDoc.WriteTo(versionInfoWriter);
							versionInfoWriter.Flush();
						}
						finally
						{
							if (versionInfoWriter != null)
								versionInfoWriter.Close();
						}
					}
				}
			}
			finally
			{
				if (versionInfoReader != null)
					versionInfoReader.Close();
			}
			return hashFiles;
		}

		/// <summary>
		/// Returns the schema version stored on the root element. It falls back to 1.0 when the
		/// attribute is missing, empty or not a number. A file that cannot be loaded throws from Load.
		/// </summary>
		internal static double GetXMLVersion(string versionInfoPath)
		{
			double result = 1.0;
			XmlDocument outputDoc = new XmlDocument();
			outputDoc.XmlResolver = null;
			outputDoc.Load(versionInfoPath);
			if (outputDoc.DocumentElement != null)
			{
				XmlAttribute xmlAttr = outputDoc.DocumentElement.Attributes["version"];
				if (xmlAttr != null)
				{
					string atrValue = xmlAttr.Value;
					if (!string.IsNullOrEmpty(atrValue))
					{
						double val;
						// Invariant culture makes "1.1" parse the same on systems whose decimal separator is a
						// comma.
						if (double.TryParse(atrValue, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
							result = val;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Writes a byte-array resource to fileName, replacing any existing file. Reading arr.Length
		/// throws if the resource is missing or is not a byte array.
		/// </summary>
		internal static void ExtractResource(string resource, string name, string fileName)
		{
			FileStream outFile = null;
			ResourceManager resources = new ResourceManager(resource, typeof(WebPublicationForm).Assembly);
			Byte[] arr = (Byte[])resources.GetObject(name);
			try
			{
				outFile = new FileStream(fileName, FileMode.Create);
				outFile.Write(arr, 0, arr.Length);
			}
			finally
			{
				if (outFile != null)
					outFile.Close();
			}
		}

		/// <summary>
		/// Throws with the certificate's hash or path in the message when the certificate cannot sign
		/// or has no private key. It never returns false, so the result is always true.
		/// </summary>
		internal static bool ValidateCertificate(X509Certificate2 cert, string hashOrPath)
		{
			if (!Signer.CanSignWith(cert))
				throw new ApplicationException(string.Format("This certificate cannot be used for signing - '{0}'", hashOrPath));
			if (!Signer.HasPrivateKey(cert))
				throw new ApplicationException(string.Format("This certificate does not contain a private key - '{0}'", hashOrPath));
			return true;
		}

		/// <summary>
		/// FileMode.Create overwrites any existing file at filePath.
		/// </summary>
		static void SaveBinaryFile(string filePath, byte[] data)
		{
			using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
			{
				fileStream.Write(data, 0, data.Length);
				fileStream.Flush();
			}
		}

		// Updates the blootstrapper resources
		internal void UpdateBootstraperResources(string tempDir, 
			string binFilePath, string installationUrl, string prerequisitesPath, 
			X509Certificate2 certificate, bool sha1, bool sha256, 
			string timestampUri, string timestampUriSHA256)
		{
			// Builds a ';' list from the supportedApps bit mask in fixed bit order. For example,
			// 1|4 gives "Excel;Outlook", and 0 gives an empty string.
			string addinSupportedApps = string.Empty;
			if ((this.supportedApps & 1) == 1)
			{
				addinSupportedApps += "Excel";
			}
			if ((this.supportedApps & 2) == 2)
			{
				if (!string.IsNullOrEmpty(addinSupportedApps)) addinSupportedApps += ";";
				addinSupportedApps += "Word";
			}
            if ((this.supportedApps & 4) == 4)
            {
                if (!string.IsNullOrEmpty(addinSupportedApps)) addinSupportedApps += ";";
                addinSupportedApps += "Outlook";
            }
			if ((this.supportedApps & 8) == 8)
			{
				if (!string.IsNullOrEmpty(addinSupportedApps)) addinSupportedApps += ";";
				addinSupportedApps += "PowerPoint";
			}
			if ((this.supportedApps & 16) == 16)
			{
				if (!string.IsNullOrEmpty(addinSupportedApps)) addinSupportedApps += ";";
				addinSupportedApps += "Access";
			}
			if ((this.supportedApps & 32) == 32)
			{
				if (!string.IsNullOrEmpty(addinSupportedApps)) addinSupportedApps += ";";
				addinSupportedApps += "Project";
			}
			if ((this.supportedApps & 64) == 64)
			{
				if (!string.IsNullOrEmpty(addinSupportedApps)) addinSupportedApps += ";";
				addinSupportedApps += "FrontPage";
			}
			if ((this.supportedApps & 128) == 128)
			{
				if (!string.IsNullOrEmpty(addinSupportedApps)) addinSupportedApps += ";";
				addinSupportedApps += "MapPoint";
			}
			if ((this.supportedApps & 256) == 256)
			{
				if (!string.IsNullOrEmpty(addinSupportedApps)) addinSupportedApps += ";";
				addinSupportedApps += "Visio";
			}
			if ((this.supportedApps & 512) == 512)
			{
				if (!string.IsNullOrEmpty(addinSupportedApps)) addinSupportedApps += ";";
				addinSupportedApps += "Publisher";
			}
			if ((this.supportedApps & 1024) == 1024)
			{
				if (!string.IsNullOrEmpty(addinSupportedApps)) addinSupportedApps += ";";
				addinSupportedApps += "InfoPath";
			}
            // Internet Explorer uses bit 30 (0x40000000), not the next free bit after InfoPath.
            if ((this.supportedApps & 1073741824) == 1073741824)
            {
                if (!string.IsNullOrEmpty(addinSupportedApps)) addinSupportedApps += ";";
                addinSupportedApps += "Internet Explorer";
            }

			if (this.useUnmanagedDownloader)
			{
				VersionResource version = new VersionResource();
				version.Language = ResourceUtil.NEUTRALLANGID;
				version.LoadFrom(binFilePath);
				version.ProductVersion = this.msiVersion;
				StringFileInfo fileInfo = (StringFileInfo)version["StringFileInfo"];
				fileInfo["CompanyName"] = this.msiProductAuthor;
				fileInfo["FileDescription"] = this.msiDescription;
				fileInfo["ProductName"] = this.msiProductName;
				fileInfo["LegalCopyright"] = "\u00A9 " + this.msiProductAuthor + ". All rights reserved.";
				fileInfo["OriginalFilename"] = this.downloaderFileName;

				string fileVersion = this.msiVersion;
				if (fileVersion.Contains("."))
				{
					int fileVersionPartsCount = fileVersion.Split(new char[] { '.' }).Length;
					fileVersionPartsCount = 4 - fileVersionPartsCount;
					while (fileVersionPartsCount-- > 0) fileVersion += ".0";
				}
				fileInfo["ProductVersion"] = fileVersion;

				// The version resource is saved before the other resources are written to the same
				// file.
				version.SaveTo(binFilePath);

				InstallerResourceIDs[] rids = new InstallerResourceIDs[] 
                {
					InstallerResourceIDs.IDS_COMPONENT_ID,
					InstallerResourceIDs.IDS_INSTALLATION_URL,
					InstallerResourceIDs.IDR_SETUP_COMPLETE, 
					InstallerResourceIDs.IDS_LANGUAGE, 
					InstallerResourceIDs.IDS_PRIVILEGES, 
					InstallerResourceIDs.IDS_PRODUCT,
					InstallerResourceIDs.IDS_PRODUCT_CODE,
					InstallerResourceIDs.IDR_MANIFEST_ID,
					InstallerResourceIDs.IDS_PROGRESS_LABEL,
					InstallerResourceIDs.IDS_PROJECT_NAME,
					InstallerResourceIDs.IDS_SUPPORTED_APPS,
					InstallerResourceIDs.IDS_TITLE,
					InstallerResourceIDs.IDS_VERSION,
					InstallerResourceIDs.IDS_VISIBLE,
					InstallerResourceIDs.IDI_APP_ICON,
					InstallerResourceIDs.IDI_SMALL_ICON,
					InstallerResourceIDs.IDS_CANCEL_TEXT
				};

				// Windows stores string resources in blocks of 16 IDs. Strings that share a block
				// are collected into one StringResource and written once at the end, so one write
				// does not overwrite another.
				Dictionary<ushort, StringResource> stringBlocks = new Dictionary<ushort, StringResource>();

				foreach (InstallerResourceIDs id in rids)
				{
					if (id == InstallerResourceIDs.IDI_APP_ICON || id == InstallerResourceIDs.IDI_SMALL_ICON)
					{
						// If the icon path is empty, the icon resources already in the downloader
						// are kept.
						string iconPath = this.msiIconFile.Trim();
						if (!string.IsNullOrEmpty(iconPath))
						{
							IconFile file = new IconFile(iconPath);
							IconDirectoryResource resource = new IconDirectoryResource(file);
							resource.Language = ResourceUtil.NEUTRALLANGID;
							resource.Name = new ResourceId((uint)id);
							resource.SaveTo(binFilePath);
						}
					}
					else if (id == InstallerResourceIDs.IDR_SETUP_COMPLETE)
					{
						// The embedded setup is extracted to sc.exe next to the downloader, given
						// the component reference, signed, and read back. It is then put back
						// under the same type, name and language.
						ResourceId scType = new ResourceId("BIN");
						ResourceId scName = new ResourceId((uint)id);
						GenericResource scResource = new GenericResource(scType, scName, ResourceUtil.NEUTRALLANGID);
						scResource.LoadFrom(binFilePath);
						byte[] setup = scResource.Data;
						string setupPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(binFilePath), "sc.exe");
						SaveBinaryFile(setupPath, setup);
						// App ID
						Signer.SaveComponentRef(setupPath, "ObroVik.IE.Wizard.Resources.fp.exe", this.componentId);
						// Sign the program
						Signer.SignBinaryFile(certificate, setupPath, sha1, sha256, timestampUri, timestampUriSHA256);

						using (FileStream fs = new FileStream(setupPath, FileMode.Open))
						{
							byte[] signedSetup = new byte[fs.Length];
							fs.Read(signedSetup, 0, (int)fs.Length);
							scResource.Data = signedSetup;
							scResource.SaveTo(binFilePath, scType, scName, ResourceUtil.NEUTRALLANGID);
						}
					}
					else if (id == InstallerResourceIDs.IDR_MANIFEST_ID)
					{
						ManifestResource manifestResource = new ManifestResource();
						manifestResource.LoadFrom(binFilePath);

						XmlDocument manifest = manifestResource.Manifest;
						XmlNamespaceManager nsmanager = new XmlNamespaceManager(manifest.NameTable);
						nsmanager.AddNamespace("v1", "urn:schemas-microsoft-com:asm.v1");
						nsmanager.AddNamespace("v3", "urn:schemas-microsoft-com:asm.v3");
						XmlNode node = manifest.SelectSingleNode("//v1:assembly/v3:trustInfo/v3:security/v3:requestedPrivileges/v3:requestedExecutionLevel", nsmanager);
						// The downloader manifest must already contain requestedExecutionLevel.
						// Only its level attribute is set or added.
						if (node == null) throw new XmlException("Can't find the 'requestedExecutionLevel' element the the downloader manifest.");
						XmlAttribute attr = node.Attributes["level"];
						if (attr == null) 
						{
							attr = manifest.CreateAttribute("level");
							node.Attributes.Append(attr);
						}
						// This must agree with the IDS_PRIVILEGES string written below, which is
						// taken from the same elevation flag.
						attr.Value = elevation ? "requireAdministrator" : "asInvoker";

						manifestResource.SaveTo(binFilePath);
					}
					else
					{
						ushort blockId = StringResource.GetBlockId((int)id);
						StringResource blockResource;
						blockResource = stringBlocks.ContainsKey(blockId) ? stringBlocks[blockId] : null;
						if (blockResource == null)
						{
							blockResource = new StringResource();
							blockResource.Language = ResourceUtil.NEUTRALLANGID;
							blockResource.Name = new ResourceId(blockId);
							stringBlocks.Add(blockId, blockResource);
						}

						switch (id)
						{
							case InstallerResourceIDs.IDS_COMPONENT_ID:
								blockResource[(ushort)InstallerResourceIDs.IDS_COMPONENT_ID] = this.componentId;
								break;
							case InstallerResourceIDs.IDS_INSTALLATION_URL:
								blockResource[(ushort)InstallerResourceIDs.IDS_INSTALLATION_URL] = installationUrl;
								break;
							case InstallerResourceIDs.IDS_LANGUAGE:
								blockResource[(ushort)InstallerResourceIDs.IDS_LANGUAGE] = this.msiLanguage.ToString();
								break;
							case InstallerResourceIDs.IDS_PRIVILEGES:
								blockResource[(ushort)InstallerResourceIDs.IDS_PRIVILEGES] = elevation ? "administrator" : "user";
								break;
							case InstallerResourceIDs.IDS_PRODUCT:
								blockResource[(ushort)InstallerResourceIDs.IDS_PRODUCT] = this.msiProductName;
								break;
							case InstallerResourceIDs.IDS_PRODUCT_CODE:
								blockResource[(ushort)InstallerResourceIDs.IDS_PRODUCT_CODE] = this.msiProductCode;
								break;
							case InstallerResourceIDs.IDS_PROGRESS_LABEL:
								// "<Empty>" is written in place of an empty string.
								blockResource[(ushort)InstallerResourceIDs.IDS_PROGRESS_LABEL] = "<Empty>";
								break;
							case InstallerResourceIDs.IDS_PROJECT_NAME:
								blockResource[(ushort)InstallerResourceIDs.IDS_PROJECT_NAME] = this.projectName;
								break;
							case InstallerResourceIDs.IDS_SUPPORTED_APPS:
								blockResource[(ushort)InstallerResourceIDs.IDS_SUPPORTED_APPS] = addinSupportedApps;
								break;
							case InstallerResourceIDs.IDS_TITLE:
								blockResource[(ushort)InstallerResourceIDs.IDS_TITLE] = this.msiProductName;
								break;
							case InstallerResourceIDs.IDS_VERSION:
								blockResource[(ushort)InstallerResourceIDs.IDS_VERSION] = this.msiVersion;
								break;
							case InstallerResourceIDs.IDS_VISIBLE:
								blockResource[(ushort)InstallerResourceIDs.IDS_VISIBLE] = this.msiPreferences.showDownloaderWindow ? "true" : "false";
								break;
							case InstallerResourceIDs.IDS_CANCEL_TEXT:
								if (!string.IsNullOrEmpty(this.cancelText)) blockResource[(ushort)InstallerResourceIDs.IDS_CANCEL_TEXT] = this.cancelText;
								else blockResource[(ushort)InstallerResourceIDs.IDS_CANCEL_TEXT] = "<Empty>";
								break;

						}
					}
				}

				// Each string block is saved once, after all of its strings have been set.
				foreach (KeyValuePair<ushort, StringResource> kvp in stringBlocks) kvp.Value.SaveTo(binFilePath);
			}
			else
			{
				// Managed downloader

				IResourceReader reader = null;
				IResourceWriter writer = null;
				// The resources are copied entry by entry into temp.resources, and that file then
				// replaces the original. Only the keys listed below are written, so any other key
				// is dropped. CancelButton is also dropped when cancelText is empty.
				string path1 = System.IO.Path.Combine(tempDir, "ObroVik.Bootstrapper.Resources.resources");
				string path2 = System.IO.Path.Combine(tempDir, "temp.resources");
				try
				{
					reader = new ResourceReader(path1);
					IDictionaryEnumerator enumerator = reader.GetEnumerator();
					writer = new ResourceWriter(path2);
					enumerator.Reset();
					while (enumerator.MoveNext())
					{
						if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "Title"))
						{
							writer.AddResource((string)enumerator.Key, this.msiProductName);
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "ProgressLabel"))
						{
							writer.AddResource((string)enumerator.Key, string.Empty);
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "CancelButton"))
						{
							if (!string.IsNullOrEmpty(this.cancelText))
								writer.AddResource((string)enumerator.Key, this.cancelText);
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "InstallationUrl"))
						{
							writer.AddResource((string)enumerator.Key, installationUrl);
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "ProjectName"))
						{
							writer.AddResource((string)enumerator.Key, this.projectName);
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "Product"))
						{
							writer.AddResource((string)enumerator.Key, this.msiProductName);
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "ProductCode"))
						{
							writer.AddResource((string)enumerator.Key, this.msiProductCode);
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "Privileges"))
						{
							writer.AddResource((string)enumerator.Key, elevation ? "administrator" : "user");
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "Language"))
						{
							writer.AddResource((string)enumerator.Key, this.msiLanguage.ToString());
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "Version"))
						{
							writer.AddResource((string)enumerator.Key, this.msiVersion);
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "ComponentId"))
						{
							writer.AddResource((string)enumerator.Key, this.componentId);
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "AppIcon"))
						{
							// Unlike the unmanaged path, this path is not trimmed.
							string iconPath = this.msiIconFile;
							if (!string.IsNullOrEmpty(iconPath))
							{
								FileStream fsIcon = null;
								try
								{
									fsIcon = new FileStream(iconPath, FileMode.Open);
									byte[] iconBSData = new byte[fsIcon.Length];
									fsIcon.Read(iconBSData, 0, (int)fsIcon.Length);
									writer.AddResource((string)enumerator.Key, iconBSData);
								}
								finally
								{
									if (fsIcon != null)
									{
										fsIcon.Close();
										fsIcon.Dispose();
									}
								}
							}
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "SupportedApplications"))
						{
							writer.AddResource((string)enumerator.Key, addinSupportedApps);
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "Visible"))
						{
							writer.AddResource((string)enumerator.Key, this.msiPreferences.showDownloaderWindow ? "true" : "false");
						}
						else if (Utilities.CompareOBDELIXStrings((string)enumerator.Key, "ShowRunningApplicationsWarning"))
						{
							writer.AddResource((string)enumerator.Key, this.msiPreferences.showRunningApplicationsWarning ? "true" : "false");
						}
					}
				}
				finally
				{
					if (reader != null) reader.Close();
					if (writer != null) writer.Close();
				}
				// The original is replaced only when the new file exists. If the delete fails, the
				// move is skipped.
				if (File.Exists(path2))
				{
					File.Delete(path1);
					if (!File.Exists(path1))
					{
						File.Move(path2, path1);
					}
				}
			}
		}

		/// <summary>Copies the custom action assembly's folder and the external files it links into the version's "actions" folder, listing each copy.</summary>
		internal static void CopyCustomAction(string customActionFilePath, string versionFolder, IntPtr hwnd, SortedList addinFilesList)
		{
			int loopController = 0;
			string asm = String.Empty;
			string asmCore = String.Empty;
			string bindingRedirects = String.Empty;
			string exceptions = String.Empty;
			string assemblyReferencesFolder = String.Empty;
			string externalFileLinks = String.Empty;
			string outputErrors = String.Empty;
			string dependencyLocations = String.Empty;

			Utilities.ExamineAssembly(true, customActionFilePath, hwnd,
					ref asm, ref asmCore, ref bindingRedirects, ref exceptions, ref externalFileLinks, ref assemblyReferencesFolder,
					ref outputErrors, ref loopController, ref dependencyLocations);

			string actionFolder = Path.Combine(versionFolder, "actions");

			if (!Directory.Exists(actionFolder))
				Directory.CreateDirectory(actionFolder);

			string originalFileDir = System.IO.Path.GetDirectoryName(customActionFilePath);

			// The whole folder tree of the custom action assembly is copied into
			// "actions", keeping subfolders. Linker and metagen leftovers (.ilk,
			// .metagen) are skipped.
			string[] cafiles = Directory.GetFiles(originalFileDir, "*", SearchOption.AllDirectories);
			for (int i = 0; i < cafiles.Length; i++)
			{
				string originalExtension = System.IO.Path.GetExtension(cafiles[i]);
				if (originalExtension.Equals(".ilk", StringComparison.OrdinalIgnoreCase) ||
					originalExtension.Equals(".metagen", StringComparison.OrdinalIgnoreCase))
					continue;

				string relativePath = String.Empty;
				string currentcafolder = actionFolder;
				if (!Utilities.CompareOBDELIXStrings(System.IO.Path.GetDirectoryName(cafiles[i]), originalFileDir))
				{
					currentcafolder = System.IO.Path.GetDirectoryName(cafiles[i]);
					relativePath = currentcafolder.Substring(originalFileDir.Length + 1, currentcafolder.Length - originalFileDir.Length - 1);

					currentcafolder = Path.Combine(actionFolder, relativePath);

					if (!Directory.Exists(currentcafolder))
						Directory.CreateDirectory(currentcafolder);
				}

				string correctedFile = System.IO.Path.Combine(currentcafolder, System.IO.Path.GetFileName(cafiles[i]));
				if (originalExtension.Equals(".config", StringComparison.OrdinalIgnoreCase) ||
					originalExtension.Equals(".pdb", StringComparison.OrdinalIgnoreCase))
					correctedFile = correctedFile + ".deploy";

				// A file that fails to copy is left out silently and is not listed
				// in the manifest.
				try
				{
					File.Copy(cafiles[i], correctedFile, true);
					addinFilesList[Path.Combine(relativePath, System.IO.Path.GetFileName(correctedFile))] = correctedFile;
				}
				catch (Exception)
				{
				}
			}

			// External files found by ExamineAssembly are copied flat into
			// "actions", keyed by file name only, so two files with the same name
			// overwrite each other.
			foreach (string fileName in externalFileLinks.Split(';'))
			{
				if (!String.IsNullOrEmpty(fileName))
				{
					string correctedFile = Path.Combine(actionFolder, Path.GetFileName(fileName));
					try
					{
						File.Copy(fileName, correctedFile, true);
						addinFilesList[Path.GetFileName(correctedFile)] = correctedFile;
					}
					catch (Exception)
					{
					}
				}
			}
		}

		internal static void CopyAll(string source, string target, BackgroundWorker worker, DoWorkEventArgs e)
		{
			if(IsCancelled(worker, e))
				return;

			if(!Directory.Exists(target))
				Directory.CreateDirectory(target);

			string[] files = Directory.GetFiles(source);

			// Resets progress at the start of each directory. Nested calls restart the bar
			// from zero. Without a worker there is no bar to show, nor a reason to pause.
			if(worker != null)
				worker.ReportProgress(0, "");

			if(files.Length > 0)
			{
				int percent = 0;
				// Every file adds the same step. With 3 files the step is 33, so progress ends
				// at 99. Above 100 files the step is held at 1 and the value exceeds 100.
				int step = 100 / files.Length;
				if(step == 0)
					step = 1;
				foreach(string file in files)
				{
					if(IsCancelled(worker, e))
						return;
					percent += step;
					if(worker != null)
						worker.ReportProgress(percent, ".\\" + Path.Combine(Path.GetFileName(source), Path.GetFileName(file)));

					// File.Copy without overwrite throws if the target already holds this
					// file.
					File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
					if(worker != null)
						System.Threading.Thread.Sleep(300);
				}
			}

			foreach(string directory in Directory.GetDirectories(source))
			{
				// Recurses depth first, mirroring the source tree under target.
				CopyAll(directory, Path.Combine(target, Path.GetFileName(directory)), worker, e);
			}
		}
	}

	public partial class WebPublicationForm
	{
		/// <summary>The product and options as the dialog holds them now.</summary>
		private ClickTwicePublication Publication()
		{
			ClickTwicePublication p = new ClickTwicePublication();
			p.viAppName = viAppName; p.msiLanguage = msiLanguage; p.msiVersion = msiVersion;
			p.msiProductCode = msiProductCodeText.Text; p.msiProductName = msiProductNameText.Text;
			p.msiProductAuthor = msiProductAuthorText.Text; p.msiDescription = msiDescription;
			p.msiLanguagesText = msiLanguagesText; p.msiEdition = msiEditionCmb.Text; p.msiIconFile = msiIconFileText.Text;
			p.databasePath = databasePath; p.customActionFilePath = customActionFilePath; p.customActionClassName = customActionClassName;
			p.msiPreferences = msiPreferences; p.msiCreatePrerequisites = IsPrerequisitesNeeded(); p.supportedApps = supportedApps;
			p.useUnmanagedDownloader = useUnmanagedDownloader; p.downloaderFileName = downloaderFileName;
			p.componentId = componentId; p.projectName = project.Name; p.cancelText = cancelText; p.elevation = elevation;
			return p;
		}
	}
}
