/*
 * Helper methods for the MSI web publication form. They read a version-info XML file to find the
 * installation URL, preferences and downloader name for the current MSI language and version, and
 * keep the SHA checkboxes and buttons consistent with what the user has entered. They also run
 * external executables, turning a non-zero exit into an exception, and rewrite the startup runtime
 * entries of a .config file. Version-info creation and update, XML version lookup, resource
 * extraction and certificate checks are passed on to Publication() or ClickTwicePublication.
 * ReadVersionInfo reads the msiLanguage and msiVersion fields and writes into the msiPreferences
 * fields.
 */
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
    /// Forwards every argument unchanged to the object returned by Publication() and returns its
    /// list as is.
    /// </summary>
    private ArrayList CreateVersionInfo(string versionInfoPath, string downloaderPath, string msiPath, string installationUrl, SortedList customActionFiles, SortedList prerequisitesFiles)
    {
      return Publication().CreateVersionInfo(versionInfoPath, downloaderPath, msiPath, installationUrl, customActionFiles, prerequisitesFiles);
    }

    /// <summary>
    /// Returns the installationUrl of the version element whose name matches msiVersion, inside the
    /// first product whose language equals msiLanguage, or an empty string when there is no such
    /// match or the attribute is empty. As a side effect it overwrites only those msiPreferences
    /// fields whose elements appear under that version's preferences. Fields for elements that are
    /// absent keep their earlier values.
    /// </summary>
    private string ReadVersionInfo(string versionInfoPath)
    {
      int productLanguage;
      XmlReader prefReader = null;
      XmlTextReader versionInfoReader = null;
      string attributeValue;
      string result = string.Empty;

      try
      {
        versionInfoReader = new XmlTextReader(versionInfoPath);
        // With no resolver, external DTDs and entities named in the file are not fetched while
        // reading.
        versionInfoReader.XmlResolver = null;
        versionInfoReader.MoveToContent();
        // Throws XmlException if the root element is not application, so other files are rejected
        // before any product is looked at.
        versionInfoReader.ReadStartElement("application");
        while (versionInfoReader.ReadToFollowing("product"))
        {
          // A product with no language attribute keeps -1 and so only matches if msiLanguage is
          // also -1.
          productLanguage = -1;
          attributeValue = versionInfoReader.GetAttribute("language");
          if (!string.IsNullOrEmpty(attributeValue))
          {
            // A non-numeric language value throws FormatException here; the outer finally still
            // closes the reader.
            productLanguage = Convert.ToInt32(attributeValue);
          }
          if (productLanguage == msiLanguage)
          {
            if (versionInfoReader.ReadToDescendant("version"))
            {
              do
              {
                attributeValue = versionInfoReader.GetAttribute("name");
                // The first matching version wins: the break below ends the version loop, so later
                // duplicates with the same name are ignored.
                if (Utilities.CompareOBDELIXStrings(attributeValue, msiVersion))
                {
                  attributeValue = versionInfoReader.GetAttribute("installationUrl");
                  if (!string.IsNullOrEmpty(attributeValue))
                    result = attributeValue;
                  if (versionInfoReader.ReadToDescendant("preferences"))
                  {
                    try
                    {
                      // The subtree reader is limited to the preferences element, so the loop
                      // below cannot read past its end tag into later versions or products.
                      prefReader = versionInfoReader.ReadSubtree();
                      do
                      {
                        if (prefReader.NodeType == XmlNodeType.Element)
                        {
                          if (Utilities.CompareOBDELIXStrings(prefReader.Name, "showInstallUI"))
                          {
                            // Read moves from the element start to its text node, whose Value
                            // holds the setting; anything other than "true" as compared here
                            // yields false.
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
                              // Surrounding whitespace is trimmed, and a missing text value
                              // becomes an empty string rather than null.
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
                              // Stored trimmed, the same way as webPage.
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
                  break;
                }
              } while (versionInfoReader.ReadToNextSibling("version"));
            }
            // Only the first product with the matching language is searched, even when none of its
            // versions matched.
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
    /// Sets the SHA-1 and SHA-256 checkboxes to a valid combination. lockSHASelectors is true while
    /// they change and false again at the end. With defaultState, SHA-256 support gives SHA-256 on
    /// with SHA-1 following appendCertEnabled. Without it, only SHA-1 is on. Without defaultState,
    /// the user's choice is kept when it is allowed, e.g. exactly one box checked while
    /// appendCertEnabled is false.
    /// </summary>
    private void CheckMsiSHASelectorState(bool defaultState)
    {
      lockSHASelectors = true;
      if (defaultState)
      {
        if (sha256Enabled)
        {
          // Each assignment is guarded so that Checked is only written when its value actually
          // changes.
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
          if (!appendCertEnabled)
          {
            // Without appendCertEnabled, both boxes checked or both clear is not accepted, and
            // SHA-256 alone is chosen.
            if ((msiSHA256.Checked && msiSHA1.Checked) || (!msiSHA256.Checked && !msiSHA1.Checked))
            {
              msiSHA1.Checked = false;
              msiSHA256.Checked = true;
            }
          }
          else
          {
            // With appendCertEnabled any non-empty choice is kept; only the all-clear case is
            // replaced by both.
            if (!msiSHA256.Checked && !msiSHA1.Checked)
            {
              msiSHA1.Checked = true;
              msiSHA256.Checked = true;
            }
          }
        }
        else
        {
          // Without SHA-256 support, SHA-1 alone is forced whatever defaultState is.
          if (!msiSHA1.Checked)
            msiSHA1.Checked = true;
          if (msiSHA256.Checked)
            msiSHA256.Checked = false;
        }
      }
      lockSHASelectors = false;
    }

    /// <summary>
    /// Takes the name attribute of the root element and makes sure it ends in .exe. For example
    /// "setup" becomes "setup.exe", while "Setup.EXE" stays unchanged because the suffix check
    /// ignores case. A missing or empty name gives an empty string.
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
        // The attribute is read while the reader is still on the root element; ReadStartElement
        // moves past it and then throws if the root is not application.
        result = versionInfoReader.GetAttribute("name");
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
    /// Delegates to the static ClickTwicePublication.GetXMLVersion.
    /// </summary>
    private double GetXMLVersion(string versionInfoPath)
    {
      return ClickTwicePublication.GetXMLVersion(versionInfoPath);
    }

    /// <summary>
    /// Same forwarding as CreateVersionInfo, but to the object's UpdateVersionInfo.
    /// </summary>
    private ArrayList UpdateVersionInfo(string versionInfoPath, string downloaderPath, string msiPath, 
                                        string installationUrl, SortedList customActionFiles, SortedList prerequisitesFiles)
    {
      return Publication().UpdateVersionInfo(versionInfoPath, downloaderPath, msiPath, installationUrl, customActionFiles, prerequisitesFiles);
    }

    /// <summary>
    /// Null and empty count as the same value, so (null, "") is true while (null, "a") is false.
    /// Otherwise the strings must have equal length and match ordinally ignoring case, e.g. ("abc",
    /// "ABC") is true.
    /// </summary>
    private bool EqualsIgnoreCase(string s1, string s2)
    {
      if ((string.IsNullOrEmpty(s1)) && (string.IsNullOrEmpty(s2)))
        return true;
      else if ((string.IsNullOrEmpty(s1)) || (string.IsNullOrEmpty(s2)))
        return false;
      else
      {
        // After the length check, comparing s2.Length characters covers both whole strings.
        if (s2.Length != s1.Length)
          return false;
        return 0 == string.Compare(s1, 0, s2, 0, s2.Length, StringComparison.OrdinalIgnoreCase);
      }
    }

    /// <summary>
    /// Enables buttons from the current text fields. Publish needs all six fields filled.
    /// Preferences, prerequisites, custom actions and the edition list end up needing only the
    /// version, because the second block turns them back on. Install needs the version plus a
    /// publishing location or a URL. Uninstall needs only a product code.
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
      // Runs after the first block, so a filled version overrides the disabling done there for
      // these four controls.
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

    private void ExtractResource(string resource, string name, string fileName)
    {
      ClickTwicePublication.ExtractResource(resource, name, fileName);
    }

    /// <summary>
    /// Runs exeFile with commandLine, hidden and without the shell, in the executable's own folder,
    /// and blocks until it exits. A non-zero exit code throws InvalidOperationException carrying
    /// the trimmed standard error text. If that text is empty, it throws Win32Exception built from
    /// the exit code.
    /// </summary>
    private void ProcessFile(string exeFile, string commandLine)
    {
      Process process = null;
      try
      {
        process = new 
          Process();
        process.StartInfo.FileName                = exeFile;
        process.StartInfo.UseShellExecute         = false;
        process.StartInfo.WorkingDirectory        = Path.GetDirectoryName(exeFile);
        process.StartInfo.WindowStyle             = ProcessWindowStyle.Hidden;
        process.StartInfo.Arguments               = commandLine;
        process.StartInfo.CreateNoWindow          = true;
        // Only standard error is redirected. It is read to the end before WaitForExit, so a child
        // that writes more than the pipe buffer holds is not left blocked.
        process.StartInfo.RedirectStandardError   = true;
        process.Start();
        string errorStr = string.Empty;
        try
        {
          // A failure while reading standard error is ignored and leaves errorStr empty, so the
          // exit code is still checked.
          errorStr = process.StandardError.ReadToEnd();
        }
        catch (Exception)
        {
        }
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
          // The code is copied before the throw because the finally block closes and disposes the
          // process.
          int exitCode = process.ExitCode;
          errorStr = errorStr.Trim();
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
    /// Rewrites the startup section of the config file at filePath in place. It removes
    /// useLegacyV2RuntimeActivationPolicy from startup and imageVersion from requiredRuntime. It
    /// then appends one supportedRuntime entry (v2.0.50727) when supportV2 is set, or else three v4
    /// entries. Any supportedRuntime elements already present are left in place and the new ones
    /// are added after them.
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
          // If loading fails the exception is swallowed and outputDoc stays empty, so no
          // configuration element is found and the file is not rewritten.
          if (inputReader != null)
          {
            inputReader.Close();
            inputReader = null;
          }
        }
        finally
        {
          // The reader is closed before the writer below reopens the same path for writing.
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
              supportedRuntimeElm = outputDoc.CreateElement("supportedRuntime");
              attr = outputDoc.CreateAttribute("version");
              attr.Value = "v4.5";
              supportedRuntimeElm.Attributes.Append(attr);
              attr = outputDoc.CreateAttribute("sku");
              attr.Value = ".NETFramework,Version=v4.5";
              supportedRuntimeElm.Attributes.Append(attr);
              startupElm.AppendChild(supportedRuntimeElm);

              // This second and the third entry share version v4.0 and differ only in sku: full
              // framework, then client profile.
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
            // The file is only saved when a startup element exists; without one the file on disk
            // stays exactly as it was.
            save = true;
          }
        }
        if (save)
        {
          try
          {
            // The document is written back as indented UTF-8 over the original file.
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
    /// Delegates to the static ClickTwicePublication.ValidateCertificate with the same arguments.
    /// </summary>
    private bool ValidateCertificate(X509Certificate2 cert, string hashOrPath)
    {
      return ClickTwicePublication.ValidateCertificate(cert, hashOrPath);
    }
  }
}
