using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using System.Globalization;
using System.ComponentModel;
using System.Security.Cryptography;

using System.Security.Cryptography.X509Certificates;

namespace ObroVik.Projects.Common {
  public partial class WebPublicationForm : System.Windows.Forms.Form, System.Windows.Forms.IWin32Window, IApplicationContext
  {
    /// <summary>
    /// Writes a new update description from scratch, replacing any file at versionInfoPath. The
    /// schema version written here is 1.1. Returns the bare file names listed under "files" (the
    /// package, custom action files, prerequisites) in the order they were written.
    /// </summary>
    private ArrayList CreateVersionInfo(string versionInfoPath, string downloaderPath, string msiPath, string installationUrl, SortedList customActionFiles, SortedList prerequisitesFiles)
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
        versionInfoWriter.WriteAttributeString("productCode", msiProductCodeText.Text);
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
        versionInfoWriter.WriteAttributeString("edition", msiEditionCmb.Text.Trim());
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
    /// Finds the product whose language equals msiLanguage and, under it, the version whose name
    /// matches msiVersion. Returns that version's installationUrl, or an empty string when nothing
    /// matches. As a side effect, the stored preferences of that version are loaded into
    /// msiPreferences.
    /// </summary>
    private string ReadVersionInfo(string versionInfoPath)
    {
      int ix;
      XmlReader prefReader = null;
      XmlTextReader versionInfoReader = null;
      string sUrl;
      string result = string.Empty;

      try
      {
        versionInfoReader = new XmlTextReader(versionInfoPath);
        // A null resolver stops external entities and DTDs from being fetched while the file is
        // read.
        versionInfoReader.XmlResolver = null;
        versionInfoReader.MoveToContent();
        versionInfoReader.ReadStartElement("application");
        while (versionInfoReader.ReadToFollowing("product"))
        {
          ix = -1;
          sUrl = versionInfoReader.GetAttribute("language");
          if (!string.IsNullOrEmpty(sUrl))
          {
            // Convert.ToInt32 throws on a non-numeric language attribute. A missing attribute
            // leaves -1, which is taken never to equal a real language id.
            ix = Convert.ToInt32(sUrl);
          }
          if (ix == msiLanguage)
          {
            if (versionInfoReader.ReadToDescendant("version"))
            {
              do
              {
                sUrl = versionInfoReader.GetAttribute("name");
                if (Utilities.CompareOBDELIXStrings(sUrl, msiVersion))
                {
                  sUrl = versionInfoReader.GetAttribute("installationUrl");
                  if (!string.IsNullOrEmpty(sUrl))
                    result = sUrl;
                  // Preferences are read only when the matching version has a preferences element.
                  // Settings missing from it keep their current values in msiPreferences.
                  if (versionInfoReader.ReadToDescendant("preferences"))
                  {
                    try
                    {
                      prefReader = versionInfoReader.ReadSubtree();
                      do
                      {
                        if (prefReader.NodeType == XmlNodeType.Element)
                        {
                          if (Utilities.CompareOBDELIXStrings(prefReader.Name, "showInstallUI"))
                          {
                            // Read moves from the element to its text node. For an empty element
                            // it lands on the end tag instead, whose Value is empty: boolean
                            // settings then become false, and string settings become empty.
                            if (prefReader.Read())
                            {
                              msiPreferences.showInstallUI = Utilities.CompareOBDELIXStrings(prefReader.Value, "true");
                            }
                          }
                          else if (Utilities.CompareOBDELIXStrings(prefReader.Name, "showUninstallUI"))
                          {
                            if (prefReader.Read())
                            {
                              msiPreferences.showUninstallUI = Utilities.CompareOBDELIXStrings(prefReader.Value, "true");
                            }
                          }
                          else if (Utilities.CompareOBDELIXStrings(prefReader.Name, "webPage"))
                          {
                            if (prefReader.Read())
                            {
                              msiPreferences.webPage = string.IsNullOrEmpty(prefReader.Value) ? string.Empty : prefReader.Value.Trim();
                            }
                          }
                          else if (Utilities.CompareOBDELIXStrings(prefReader.Name, "showDownloaderWindow"))
                          {
                            if (prefReader.Read())
                            {
                              msiPreferences.showDownloaderWindow = Utilities.CompareOBDELIXStrings(prefReader.Value, "true");
                            }
                          }
                          else if (Utilities.CompareOBDELIXStrings(prefReader.Name, "showRunningApplicationsWarning"))
                          {
                            if (prefReader.Read())
                            {
                              msiPreferences.showRunningApplicationsWarning = Utilities.CompareOBDELIXStrings(prefReader.Value, "true");
                            }
                          }
                          else if (Utilities.CompareOBDELIXStrings(prefReader.Name, "supportedEditions"))
                          {
                            if (prefReader.Read())
                            {
                              msiPreferences.supportedEditions = string.IsNullOrEmpty(prefReader.Value) ? string.Empty : prefReader.Value.Trim();
                            }
                          }
                        }
                      }
                      while (prefReader.Read());
                    }
                    finally
                    {
                      if (prefReader != null)
                        prefReader.Close();
                    }
                  }
                  // Only the first matching version is used. Any later duplicate with the same
                  // name is ignored.
                  break;
                }
              } while (versionInfoReader.ReadToNextSibling("version"));
            }
            // Only the first product with the requested language is searched, even if it holds no
            // matching version.
            break;
          }
        }
      }
      finally
      {
        if (versionInfoReader != null)
          versionInfoReader.Close();
      }
      return result;
    }

    /// <summary>
    /// Brings the SHA1 and SHA256 check boxes into a consistent state. lockSHASelectors is held for
    /// the whole method so that setting Checked here can be told apart from a user click.
    /// </summary>
    private void CheckMsiSHASelectorState(bool defaultState)
    {
      lockSHASelectors = true;
      // Default state: SHA256 is always on when it is enabled, and SHA1 follows appendCertEnabled.
      // Without SHA256, only SHA1 is on.
      if (defaultState)
      {
        if (sha256Enabled)
        {
          if (!msiSHA256.Checked)
            msiSHA256.Checked = true;
          if (msiSHA1.Checked != appendCertEnabled)
            msiSHA1.Checked = appendCertEnabled;
        }
        else
        {
          if (!msiSHA1.Checked)
            msiSHA1.Checked = true;
          if (msiSHA256.Checked)
            msiSHA256.Checked = false;
        }
      }
      else
      {
        if (sha256Enabled)
        {
          // Without appending a certificate, exactly one digest must be chosen. Both checked or
          // neither checked resolves to SHA256 alone; a single choice is left as it is.
          if (!appendCertEnabled)
          {
            if ((msiSHA256.Checked && msiSHA1.Checked) || (!msiSHA256.Checked && !msiSHA1.Checked))
            {
              msiSHA1.Checked = false;
              msiSHA256.Checked = true;
            }
          }
          else
          {
            // When a certificate can be appended, any non-empty choice is kept. Only the empty
            // choice is reset, and it becomes both digests.
            if (!msiSHA256.Checked && !msiSHA1.Checked)
            {
              msiSHA1.Checked = true;
              msiSHA256.Checked = true;
            }
          }
        }
        else
        {
          if (!msiSHA1.Checked)
            msiSHA1.Checked = true;
          if (msiSHA256.Checked)
            msiSHA256.Checked = false;
        }
      }
      lockSHASelectors = false;
    }

    /// <summary>
    /// Builds the downloader file name from the "name" attribute of the root element. Returns an
    /// empty string when that attribute is missing or empty; otherwise ".exe" is added unless it is
    /// already present in any casing, so "Setup" gives "Setup.exe".
    /// </summary>
    private string GetDownloaderFileName(string versionInfoPath)
    {
      XmlTextReader versionInfoReader = null;
      string result = string.Empty;
      try
      {
        versionInfoReader = new XmlTextReader(versionInfoPath);
        versionInfoReader.XmlResolver = null;
        versionInfoReader.MoveToContent();
        // The attribute must be read before ReadStartElement, which moves the reader past the root
        // element's attributes.
        result = versionInfoReader.GetAttribute("name");
        // ReadStartElement throws if the root element is not "application", so a foreign file
        // fails here.
        versionInfoReader.ReadStartElement("application");
        if (!string.IsNullOrEmpty(result))
        {
          if (!result.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            result += ".exe";
        }
      }
      finally
      {
        if (versionInfoReader != null)
          versionInfoReader.Close();
      }
      return result;
    }

    /// <summary>
    /// Returns the schema version stored on the root element. It falls back to 1.0 when the
    /// attribute is missing, empty or not a number. A file that cannot be loaded throws from Load.
    /// </summary>
    private double GetXMLVersion(string versionInfoPath)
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
    /// Merges the current version into an existing description and returns the same list of file
    /// names as CreateVersionInfo. A missing or unparsable file is recreated from scratch instead.
    /// Unlike a new file, the existing root "version" attribute is left as it is.
    /// </summary>
    private ArrayList UpdateVersionInfo(string versionInfoPath, string downloaderPath, string msiPath, 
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
              xmlAttr.Value = msiProductCodeText.Text.Trim();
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
              xmlAttr.Value = msiEditionCmb.Text.Trim();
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
    /// Null and empty strings count as equal to each other. The length check comes first, so the
    /// ordinal compare only runs on strings of equal length.
    /// </summary>
    private bool EqualsIgnoreCase(string s1, string s2)
    {
      if ((string.IsNullOrEmpty(s1)) && (string.IsNullOrEmpty(s2)))
        return true;
      else if ((string.IsNullOrEmpty(s1)) || (string.IsNullOrEmpty(s2)))
        return false;
      else
      {
        if (s2.Length != s1.Length)
          return false;
        return 0 == string.Compare(s1, 0, s2, 0, s2.Length, StringComparison.OrdinalIgnoreCase);
      }
    }

    /// <summary>
    /// Publishing needs every required field, including a certificate file. The version field alone
    /// is enough to enable preferences, prerequisites, custom actions and edition. Install needs a
    /// version plus either a publishing location or a URL, and uninstall needs only a product code.
    /// </summary>
    private void MsiCheckState()
    {
      if (!string.IsNullOrEmpty(msiPathText.Text) && !string.IsNullOrEmpty(msiPublishingLocationText.Text) &&
        !string.IsNullOrEmpty(msiLanguagesText) && !string.IsNullOrEmpty(msiVersionText.Text) &&
        !string.IsNullOrEmpty(msiProductNameText.Text) && !string.IsNullOrEmpty(msiCertFileText.Text))
      {
        msiPublishButton.Enabled = true;
        msiPreferencesButton.Enabled = true;
        msiPrerequisitesButton.Enabled = true;
        msiCustomActionsButton.Enabled = true;
        msiEditionCmb.Enabled = true;
      }
      else
      {
        msiPublishButton.Enabled = false;
        msiPreferencesButton.Enabled = false;
        msiPrerequisitesButton.Enabled = false;
        msiCustomActionsButton.Enabled = false;
        msiEditionCmb.Enabled = false;
      }
      // Runs after the block above on purpose: it re-enables these controls even when publishing
      // stays disabled.
      if (!string.IsNullOrEmpty(msiVersionText.Text))
      {
        msiPreferencesButton.Enabled = true;
        msiPrerequisitesButton.Enabled = true;
        msiCustomActionsButton.Enabled = true;
        msiEditionCmb.Enabled = true;
      }
      if ((!string.IsNullOrEmpty(msiPublishingLocationText.Text) || !string.IsNullOrEmpty(msiUrlText.Text))
        && (!string.IsNullOrEmpty(msiVersionText.Text)))
        msiInstallButton.Enabled = true;
      else
        msiInstallButton.Enabled = false;

      if (!string.IsNullOrEmpty(msiProductCodeText.Text))
        msiUninstallButton.Enabled = true;
      else
        msiUninstallButton.Enabled = false;
    }

    /// <summary>
    /// Writes a byte-array resource to fileName, replacing any existing file. Reading arr.Length
    /// throws if the resource is missing or is not a byte array.
    /// </summary>
    private void ExtractResource(string resource, string name, string fileName)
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

    private void ProcessFile(string exeFile, string commandLine)
    {
      Process process = null;
      try
      {
        process = new 
          Process();
        process.StartInfo.FileName                = exeFile;
        // UseShellExecute must be false for stream redirection and CreateNoWindow to take effect.
        process.StartInfo.UseShellExecute         = false;
        process.StartInfo.WorkingDirectory        = Path.GetDirectoryName(exeFile);
        process.StartInfo.WindowStyle             = ProcessWindowStyle.Hidden;
        process.StartInfo.Arguments               = commandLine;
        process.StartInfo.CreateNoWindow          = true;
        // Only standard error is redirected. A child that fills the pipe buffer before exiting
        // would block WaitForExit, since the stream is read only afterwards.
        process.StartInfo.RedirectStandardError   = true;
        process.Start();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
          int exitCode = process.ExitCode;
          string errorStr = string.Empty;
          try
          {
            // Failure to read standard error is ignored, so the exit code is still reported.
            errorStr = process.StandardError.ReadToEnd();
          }
          catch (Exception)
          {
          }
          errorStr = errorStr.Trim();
          // Error text from the tool is preferred. The bare exit code is turned into a
          // Win32Exception, which formats it as a system error message.
          if (!string.IsNullOrEmpty(errorStr))
            throw new InvalidOperationException(errorStr);
          throw new Win32Exception(exitCode);
        }
      }
      finally
      {
        if (process != null)
        {
          process.Close();
          process.Dispose();
        }
      }
    }

    /// <summary>
    /// Rewrites the startup section of an application configuration file so the application runs on
    /// either the 2.0 runtime or the 4.x runtimes. A file that does not load, or one with no
    /// configuration/startup element, is left untouched.
    /// </summary>
    private void ProcessConfig(string filePath, bool supportV2)
    {
      XmlTextReader inputReader  = null;
      XmlTextWriter outputWriter = null;
      try
      {
        //load the config xml
        XmlDocument outputDoc = new XmlDocument();
        try
        {
          inputReader = new XmlTextReader(filePath);
          inputReader.XmlResolver = null;
          outputDoc.Load(inputReader);
        }
        catch (Exception)
        {
          if (inputReader != null)
          {
            inputReader.Close();
            inputReader = null;
          }
        }
        finally
        {
          if (inputReader != null)
            inputReader.Close();
        }
        bool save = false;
        //find startup element
        XmlElement configurationElm = outputDoc["configuration"];
        if (configurationElm != null)
        {
          XmlElement startupElm = configurationElm["startup"];
          if (startupElm != null)
          {
            XmlAttribute attr = startupElm.Attributes["useLegacyV2RuntimeActivationPolicy"];
            // The legacy activation policy and requiredRuntime imageVersion are removed because
            // they pin runtime selection to values that conflict with the supportedRuntime entries
            // added below.
            if (attr != null)
              startupElm.Attributes.Remove(attr);
            XmlElement requiredRuntimeElm = startupElm["requiredRuntime"];
            if (requiredRuntimeElm != null)
            {
              attr = requiredRuntimeElm.Attributes["imageVersion"];
              if (attr != null)
              {
                requiredRuntimeElm.Attributes.Remove(attr);
              }
            }
            XmlElement supportedRuntimeElm;
            // New entries are appended after any supportedRuntime elements already present, which
            // are kept. Existing entries therefore come first in the list, and running this twice
            // adds the entries twice.
            if (supportV2)
            {
              supportedRuntimeElm = outputDoc.CreateElement("supportedRuntime");
              attr = outputDoc.CreateAttribute("version");
              attr.Value = "v2.0.50727";
              supportedRuntimeElm.Attributes.Append(attr);
              startupElm.AppendChild(supportedRuntimeElm);
            }
            else
            {
              // The 4.x entries are written from newest to oldest, with the full framework before
              // the client profile.
              supportedRuntimeElm = outputDoc.CreateElement("supportedRuntime");
              attr = outputDoc.CreateAttribute("version");
              attr.Value = "v4.5";
              supportedRuntimeElm.Attributes.Append(attr);
              attr = outputDoc.CreateAttribute("sku");
              attr.Value = ".NETFramework,Version=v4.5";
              supportedRuntimeElm.Attributes.Append(attr);
              startupElm.AppendChild(supportedRuntimeElm);

              supportedRuntimeElm = outputDoc.CreateElement("supportedRuntime");
              attr = outputDoc.CreateAttribute("version");
              attr.Value = "v4.0";
              supportedRuntimeElm.Attributes.Append(attr);
              attr = outputDoc.CreateAttribute("sku");
              attr.Value = ".NETFramework,Version=v4.0";
              supportedRuntimeElm.Attributes.Append(attr);
              startupElm.AppendChild(supportedRuntimeElm);

              supportedRuntimeElm = outputDoc.CreateElement("supportedRuntime");
              attr = outputDoc.CreateAttribute("version");
              attr.Value = "v4.0";
              supportedRuntimeElm.Attributes.Append(attr);
              attr = outputDoc.CreateAttribute("sku");
              attr.Value = ".NETFramework,Version=v4.0,Profile=Client";
              supportedRuntimeElm.Attributes.Append(attr);
              startupElm.AppendChild(supportedRuntimeElm);
            }
            save = true;
          }
        }
        if (save)
        {
          try
          {
            outputWriter = new XmlTextWriter(filePath, Encoding.UTF8);
            outputWriter.Formatting = Formatting.Indented;
            //save the output to a file
            outputDoc.WriteTo(outputWriter);
            outputWriter.Flush();
          }
          finally
          {
            if (outputWriter != null)
              outputWriter.Close();
          }
        }
      }
      finally
      {
        if (inputReader != null)
          inputReader.Close();
      }
    }

    /// <summary>
    /// Throws with the certificate's hash or path in the message when the certificate cannot sign
    /// or has no private key. It never returns false, so the result is always true.
    /// </summary>
    private bool ValidateCertificate(X509Certificate2 cert, string hashOrPath)
    {
      if (!Signer.CanSignWith(cert))
        throw new ApplicationException(string.Format("This certificate cannot be used for signing - '{0}'", hashOrPath));
      if (!Signer.HasPrivateKey(cert))
        throw new ApplicationException(string.Format("This certificate does not contain a private key - '{0}'", hashOrPath));
      return true;
    }
  }
}
