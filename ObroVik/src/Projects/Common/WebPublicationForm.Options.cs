/*
 * Saves and restores the form's MSI web publication settings as an XML options file, and lets the
 * user pick or create a signing certificate. CreateMSIPublishOptions either writes a new file with
 * a writer, or loads an existing one, updates the root's lastOpenedMSI attribute and rebuilds or
 * adds the application element for the current msiVersion and msiLanguage; AddMSIPublishOptions
 * then fills in that element's signing, icon, preference, prerequisite and ftp children.
 * LoadLastOptions and LoadPublishOptions read the same layout back into text boxes, check boxes,
 * msiPreferences and the msi and ftp fields, so element and attribute names must match on both
 * sides. The ftp password is stored encrypted with Crypto and a key taken from the form's
 * resources, and is decrypted on load. LoadProjectGUID reads a GUID from the project file, and
 * MsiNewPfx creates a self-signed certificate, with a fallback key container if the first attempt
 * fails.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Security;
using EnvDTE;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Xml;
using System.Runtime.InteropServices;

namespace ObroVik.Projects.Common {
    /// <summary>
    /// The form for MSI Web Publication
    /// </summary>
    public partial class WebPublicationForm : Form, IApplicationContext {
        /// <summary>
        /// Creates a MSI Web Publication Options file on specified path.
        /// </summary>
        /// <param name="fileName">A full file name of the MSI Web Publication Options file to save.</param>
        private void CreateMSIPublishOptions(string fileName) {
            // Declared outside the try so the outer finally can close the writer opened in the
            // new-file branch. The existing-file branch also closes its own writer in an inner
            // finally.
            XmlTextWriter wr = null;
            try {
                // There are two save paths. An existing file is loaded, edited as a DOM and
                // rewritten, which keeps the application entries for other versions and languages.
                // A missing file is written from scratch and holds only the current application.
                if (File.Exists(fileName)) {
                    XmlDocument doc = new XmlDocument();
                    XmlTextReader rd = null;
                    try {
                        rd = new XmlTextReader(fileName);
                        // With no resolver, the reader fetches no external DTD or entity that the
                        // file refers to.
                        rd.XmlResolver = null;
                        doc.Load(rd);
                    }
                    finally {
                        // rd stays null if the constructor throws, hence the check. The file is
                        // closed here, before the same path is reopened for writing further down.
                        if (rd != null)
                            rd.Close();
                    }
                    // The document element is used whatever its name. Its lastOpenedMSI attribute
                    // is updated in place when present, or created and appended, so
                    // LoadLastOptions can restore the MSI path next time.
                    XmlElement publishConfiguration = doc.DocumentElement;
                    XmlAttribute lastOpenedMSI = publishConfiguration.Attributes["lastOpenedMSI"];
                    if (lastOpenedMSI != null) {
                        // The trimmed path replaces any earlier value, including an empty one.
                        lastOpenedMSI.Value = msiPathText.Text.Trim();
                    }
                    else {
                        lastOpenedMSI = doc.CreateAttribute("lastOpenedMSI");
                        lastOpenedMSI.Value = msiPathText.Text.Trim();
                        publishConfiguration.Attributes.Append(lastOpenedMSI);
                    }
                    // A root with no child nodes at all skips the search and goes to the final
                    // else branch, which appends a fresh application element.
                    if (publishConfiguration.HasChildNodes) {
                        XmlNode nd = null;
                        XmlNode hit = null;
                        XmlNodeList nds = publishConfiguration.ChildNodes;
                        for (int i = 0; i < nds.Count; i++) {
                            nd = nds[i];
                            // Only elements named application that carry both version and language
                            // are compared. The first whose values equal msiVersion and
                            // msiLanguage.ToString() becomes hit, and the loop stops. Example:
                            // with entries 1.0/en and 2.0/en and msiVersion 2.0, the second entry
                            // is chosen.
                            if (Utilities.CompareOBDELIXStrings(nd.Name, "application")) {
                                XmlAttribute version = nd.Attributes["version"];
                                XmlAttribute language = nd.Attributes["language"];
                                if (version != null && language != null) {
                                    if (Utilities.CompareOBDELIXStrings(version.Value, msiVersion) && Utilities.CompareOBDELIXStrings(language.Value, msiLanguage.ToString())) {
                                        hit = nd;
                                        break;
                                    }
                                }
                            }
                        }
                        if (hit != null) {
                            // RemoveAll drops both the attributes and the children of the found
                            // element, so every attribute is rebuilt from the form here. An
                            // element with no children skips this block, keeps its old attributes,
                            // and only gets new children from AddMSIPublishOptions.
                            if (hit.HasChildNodes) {
                                hit.RemoveAll();
                                XmlAttribute versionA = doc.CreateAttribute("version");
                                versionA.Value = msiVersion;
                                XmlAttribute languageA = doc.CreateAttribute("language");
                                languageA.Value = msiLanguage.ToString();
                                XmlAttribute publishingLocationA = doc.CreateAttribute("publishingLocation");
                                publishingLocationA.Value = msiPublishingLocationText.Text.Trim();
                                XmlAttribute installationUrlA = doc.CreateAttribute("installationUrl");
                                installationUrlA.Value = msiUrlText.Text.Trim();
                                XmlAttribute editionA = doc.CreateAttribute("edition");
                                editionA.Value = msiEditionCmb.Text.Trim();
                                XmlAttribute editionsA = doc.CreateAttribute("editions");
                                // Joins the combo items into a comma list, skipping items that
                                // start with "<", such as the <New...> and <Edit...> entries that
                                // LoadPublishOptions adds. Example: Pro, Home, <New...>, <Edit...>
                                // gives "Pro,Home". A new attribute starts with an empty value, so
                                // no comma comes first. In this branch the attribute is appended
                                // even when the list stays empty.
                                foreach (String edition in msiEditionCmb.Items) {
                                    if (!edition.StartsWith("<")) {
                                        if (!string.IsNullOrEmpty(editionsA.Value))
                                            editionsA.Value += ",";
                                        editionsA.Value += edition;
                                    }
                                }
                                XmlAttribute customActionLocationA = doc.CreateAttribute("customActionLocation");
                                // The custom action assembly and class name come from plain string
                                // fields, not from controls, so they are written exactly as
                                // stored.
                                customActionLocationA.Value = msiCAAssemblyText;
                                XmlAttribute customActionClassNameA = doc.CreateAttribute("customActionClassName");
                                customActionClassNameA.Value = msiCAClassNameDropDownText;
                                // Attributes are appended in a fixed order, and that order is the
                                // order they appear in the rewritten file.
                                hit.Attributes.Append(versionA);
                                hit.Attributes.Append(languageA);
                                hit.Attributes.Append(publishingLocationA);
                                hit.Attributes.Append(installationUrlA);
                                hit.Attributes.Append(editionA);
                                hit.Attributes.Append(editionsA);
                                hit.Attributes.Append(customActionLocationA);
                                hit.Attributes.Append(customActionClassNameA);
                            }
                            // Adds the signingOptions, iconPath, preferences, prerequisites and
                            // ftp children beneath the reused element. The cast holds because the
                            // node was matched as an element by name.
                            AddMSIPublishOptions(doc, (XmlElement)hit);
                        }
                        else {
                            // No entry matches this version and language yet. A new application
                            // element is added next to the existing ones, so the options saved for
                            // other versions and languages survive.
                            XmlElement application = doc.CreateElement("application");
                            XmlAttribute versionA = doc.CreateAttribute("version");
                            versionA.Value = msiVersion;
                            XmlAttribute languageA = doc.CreateAttribute("language");
                            languageA.Value = msiLanguage.ToString();
                            XmlAttribute publishingLocationA = doc.CreateAttribute("publishingLocation");
                            publishingLocationA.Value = msiPublishingLocationText.Text.Trim();
                            XmlAttribute installationUrlA = doc.CreateAttribute("installationUrl");
                            installationUrlA.Value = msiUrlText.Text.Trim();
                            XmlAttribute editionA = doc.CreateAttribute("edition");
                            editionA.Value = msiEditionCmb.Text.Trim();
                            XmlAttribute editionsA = doc.CreateAttribute("editions");
                            foreach (String edition in msiEditionCmb.Items) {
                                if (!edition.StartsWith("<")) {
                                    if (!string.IsNullOrEmpty(editionsA.Value))
                                        editionsA.Value += ",";
                                    editionsA.Value += edition;
                                }
                            }
                            XmlAttribute customActionLocationA = doc.CreateAttribute("customActionLocation");
                            customActionLocationA.Value = msiCAAssemblyText;
                            XmlAttribute customActionClassNameA = doc.CreateAttribute("customActionClassName");
                            customActionClassNameA.Value = msiCAClassNameDropDownText;
                            application.Attributes.Append(versionA);
                            application.Attributes.Append(languageA);
                            application.Attributes.Append(publishingLocationA);
                            application.Attributes.Append(installationUrlA);
                            application.Attributes.Append(editionA);
                            application.Attributes.Append(editionsA);
                            application.Attributes.Append(customActionLocationA);
                            application.Attributes.Append(customActionClassNameA);
                            // The element is attached to the root before its children are built,
                            // which makes no difference to the written result because the whole
                            // DOM is serialized only after the method returns.
                            publishConfiguration.AppendChild(application);
                            AddMSIPublishOptions(doc, application);
                        }
                    }
                    else {
                        // The root has no child nodes, so this becomes the file's first
                        // application entry. It is built the same way as in the branch above.
                        XmlElement application = doc.CreateElement("application");
                        XmlAttribute versionA = doc.CreateAttribute("version");
                        versionA.Value = msiVersion;
                        XmlAttribute languageA = doc.CreateAttribute("language");
                        languageA.Value = msiLanguage.ToString();
                        XmlAttribute publishingLocationA = doc.CreateAttribute("publishingLocation");
                        publishingLocationA.Value = msiPublishingLocationText.Text.Trim();
                        XmlAttribute installationUrlA = doc.CreateAttribute("installationUrl");
                        installationUrlA.Value = msiUrlText.Text.Trim();
                        XmlAttribute editionA = doc.CreateAttribute("edition");
                        editionA.Value = msiEditionCmb.Text.Trim();
                        XmlAttribute editionsA = doc.CreateAttribute("editions");
                        foreach (String edition in msiEditionCmb.Items) {
                            if (!edition.StartsWith("<")) {
                                if (!string.IsNullOrEmpty(editionsA.Value))
                                    editionsA.Value += ",";
                                editionsA.Value += edition;
                            }
                        }
                        XmlAttribute customActionLocationA = doc.CreateAttribute("customActionLocation");
                        customActionLocationA.Value = msiCAAssemblyText;
                        XmlAttribute customActionClassNameA = doc.CreateAttribute("customActionClassName");
                        customActionClassNameA.Value = msiCAClassNameDropDownText;
                        application.Attributes.Append(versionA);
                        application.Attributes.Append(languageA);
                        application.Attributes.Append(publishingLocationA);
                        application.Attributes.Append(installationUrlA);
                        application.Attributes.Append(editionA);
                        application.Attributes.Append(editionsA);
                        application.Attributes.Append(customActionLocationA);
                        application.Attributes.Append(customActionClassNameA);
                        publishConfiguration.AppendChild(application);
                        AddMSIPublishOptions(doc, application);
                    }
                    try {
                        // The edited document overwrites the file it was loaded from, written as
                        // indented UTF-8.
                        wr = new XmlTextWriter(fileName, Encoding.UTF8);
                        wr.Formatting = System.Xml.Formatting.Indented;
                        doc.WriteTo(wr);
                        // Flush pushes buffered output to the file before the writer is closed in
                        // finally.
                        wr.Flush();
                    }
                    finally {
                        if (wr != null)
                            wr.Close();
                    }
                }
                else {
                    // New file: the same layout is streamed straight out. The root gets a
                    // version="1.0" attribute, which the DOM branch never adds to an existing
                    // root.
                    wr = new XmlTextWriter(fileName, Encoding.UTF8);
                    wr.Formatting = System.Xml.Formatting.Indented;
                    // Writes the XML declaration before the root element.
                    wr.WriteStartDocument();
                    wr.WriteStartElement("publishConfiguration");
                    wr.WriteAttributeString("version", "1.0");
                    // lastOpenedMSI sits on the root, as in the DOM branch, so LoadLastOptions
                    // finds it in either kind of file.
                    wr.WriteAttributeString("lastOpenedMSI", msiPathText.Text.Trim());
                    wr.WriteStartElement("application");
                    // version and language are the key LoadPublishOptions uses to choose this
                    // entry when the file is read back.
                    wr.WriteAttributeString("version", msiVersion);
                    wr.WriteAttributeString("language", msiLanguage.ToString());
                    wr.WriteAttributeString("publishingLocation", msiPublishingLocationText.Text.Trim());
                    wr.WriteAttributeString("installationUrl", msiUrlText.Text.Trim());
                    wr.WriteAttributeString("edition", msiEditionCmb.Text.Trim());
                    // Same comma join as the DOM branch, except that here the editions attribute
                    // is left out entirely when no item qualifies.
                    string editionsA = string.Empty;
                    foreach (String edition in msiEditionCmb.Items) {
                        if (!edition.StartsWith("<")) {
                            if (!string.IsNullOrEmpty(editionsA))
                                editionsA += ",";
                            editionsA += edition;
                        }
                    }
                    if (!string.IsNullOrEmpty(editionsA))
                        wr.WriteAttributeString("editions", editionsA);
                    wr.WriteAttributeString("customActionLocation", msiCAAssemblyText);
                    wr.WriteAttributeString("customActionClassName", msiCAClassNameDropDownText);
                    // signingOptions nests inside application. The text values below are written
                    // as entered, and only the emptiness tests trim them, whereas
                    // AddMSIPublishOptions writes trimmed text.
                    wr.WriteStartElement("signingOptions");
                    // The signXml flag is taken from msiPreferences, not from a control on the
                    // form.
                    wr.WriteAttributeString("signXml", msiPreferences.sign ? "true" : "false");
                    if (!string.IsNullOrEmpty(msiCertFileText.Text.Trim())) {
                        wr.WriteStartElement("certificatePath");
                        wr.WriteValue(msiCertFileText.Text);
                        wr.WriteEndElement();
                    }
                    // sha1 and sha256 are always written, as the text true or false, so the loader
                    // can set both check boxes.
                    wr.WriteStartElement("sha1");
                    wr.WriteValue(msiSHA1.Checked ? "true" : "false");
                    wr.WriteEndElement();
                    wr.WriteStartElement("sha256");
                    wr.WriteValue(msiSHA256.Checked ? "true" : "false");
                    wr.WriteEndElement();
                    // timestamp and timestampSHA256 are optional child elements and are omitted
                    // when their boxes are blank.
                    if (!string.IsNullOrEmpty(msiTimestampText.Text.Trim())) {
                        wr.WriteStartElement("timestamp");
                        wr.WriteValue(msiTimestampText.Text);
                        wr.WriteEndElement();
                    }
                    if (!string.IsNullOrEmpty(msiTimestampSHA256Text.Text.Trim())) {
                        wr.WriteStartElement("timestampSHA256");
                        wr.WriteValue(msiTimestampSHA256Text.Text);
                        wr.WriteEndElement();
                    }
                    // Closes signingOptions. iconPath and the elements after it are siblings of
                    // signingOptions under application, which matches the tree
                    // AddMSIPublishOptions builds.
                    wr.WriteEndElement();
                    if (!string.IsNullOrEmpty(msiIconFileText.Text.Trim())) {
                        wr.WriteStartElement("iconPath");
                        wr.WriteValue(msiIconFileText.Text);
                        wr.WriteEndElement();
                    }
                    // Booleans are written as "true" or "false", the strings LoadPublishOptions
                    // compares against.
                    wr.WriteStartElement("preferences");
                    wr.WriteAttributeString("showInstallUI", msiPreferences.showInstallUI ? "true" : "false");
                    wr.WriteAttributeString("showUninstallUI", msiPreferences.showUninstallUI ? "true" : "false");
                    // webPage and supportedEditions are trimmed here and must be non-null in
                    // msiPreferences.
                    wr.WriteAttributeString("webPage", msiPreferences.webPage.Trim());
                    wr.WriteAttributeString("showDownloaderWindow", msiPreferences.showDownloaderWindow ? "true" : "false");
                    wr.WriteAttributeString("showRunningApplicationsWarning", msiPreferences.showRunningApplicationsWarning ? "true" : "false");
                    wr.WriteAttributeString("multiLangSetup", msiPreferences.multiLangSetup ? "true" : "false");
                    wr.WriteAttributeString("supportedEditions", msiPreferences.supportedEditions.Trim());
                    wr.WriteEndElement();
                    // The prerequisite settings are attributes, and each selected prerequisite
                    // product becomes a child element.
                    wr.WriteStartElement("prerequisites");
                    wr.WriteAttributeString("createSetupProgram", msiCreatePrerequisites ? "true" : "false");
                    wr.WriteAttributeString("installFromVendor", msiInstallFromVendor ? "true" : "false");
                    wr.WriteAttributeString("installFromUrl", msiInstallFromCustomLocation ? "true" : "false");
                    wr.WriteAttributeString("installUrl", msiPrerequisitesCustomLocation);
                    wr.WriteAttributeString("bootstrapperPath", msiBootstrapperPath);
                    // GetKeyList and GetValueList are indexed in step, so position i pairs a
                    // product code with its display name, in the list's own order.
                    for (int i = 0; i < msiPrerequisitesList.Count; i++) {
                        wr.WriteStartElement("product");
                        wr.WriteAttributeString("code", (string)msiPrerequisitesList.GetKeyList()[i]);
                        wr.WriteAttributeString("displayName", (string)msiPrerequisitesList.GetValueList()[i]);
                        wr.WriteEndElement();
                    }
                    wr.WriteEndElement();
                    // The password attribute is written only for a non-empty password. It is
                    // encrypted with the Rijndael provider and the HashedKey resource string,
                    // which LoadPublishOptions must use to decrypt it.
                    using (Crypto crypto = new Crypto(SymmProvEnum.Rijndael)) {
                        wr.WriteStartElement("ftp");
                        wr.WriteAttributeString("userName", ftpUserName.Trim());
                        if (!string.IsNullOrEmpty(ftpPassword))
                            wr.WriteAttributeString("password", crypto.Encrypting(ftpPassword, resources.GetString("HashedKey")));
                        // passive and anonimous are saved with ToString and read back with
                        // Convert.ToInt32.
                        wr.WriteAttributeString("passive", ftpPassiveMode.ToString());
                        wr.WriteAttributeString("anonimous", ftpAnonimous.ToString());
                        wr.WriteEndElement();
                    }
                    // Closes application first, then the root element.
                    wr.WriteEndElement();
                    wr.WriteEndElement();
                    wr.Flush();
                }
            }
            finally {
                // The writer is closed on every path, including when a control value or the
                // encryption throws partway through.
                if (wr != null)
                    wr.Close();
            }
        }
        /// <summary>
        /// Adds information about MSI to the XmlElement.
        /// </summary>
        /// <param name="doc">XML document.</param>
        /// <param name="parent">Parent XmlElement.</param>
        private void AddMSIPublishOptions(XmlDocument doc, XmlElement parent) {
            // Always builds signingOptions, preferences, prerequisites and ftp under parent.
            // certificatePath, timestamp and timestampSHA256 are added only when their boxes are
            // non-blank after trimming, and the same holds for iconPath. Children are appended,
            // never replaced, so the caller must have cleared any old copies first.
            XmlElement child;
            XmlElement signingOptions = doc.CreateElement("signingOptions");
            XmlAttribute signXml = doc.CreateAttribute("signXml");
            signXml.Value = msiPreferences.sign ? "true" : "false";
            signingOptions.Attributes.Append(signXml);
            // Attached to parent before its own children are filled in; the order of the append
            // calls sets the order of elements in the output.
            parent.AppendChild(signingOptions);
            if (!string.IsNullOrEmpty(msiCertFileText.Text.Trim())) {
                child = doc.CreateElement("certificatePath");
                // Values go in as text nodes, which the loader reads through FirstChild.Value.
                child.AppendChild(doc.CreateTextNode(msiCertFileText.Text.Trim()));
                signingOptions.AppendChild(child);
            }
            child = doc.CreateElement("sha1");
            // Check box states become the text true or false.
            child.AppendChild(doc.CreateTextNode(msiSHA1.Checked ? "true" : "false"));
            signingOptions.AppendChild(child);
            child = doc.CreateElement("sha256");
            child.AppendChild(doc.CreateTextNode(msiSHA256.Checked ? "true" : "false"));
            signingOptions.AppendChild(child);
            if (!string.IsNullOrEmpty(msiTimestampText.Text.Trim())) {
                child = doc.CreateElement("timestamp");
                child.AppendChild(doc.CreateTextNode(msiTimestampText.Text.Trim()));
                signingOptions.AppendChild(child);
            }
            if (!string.IsNullOrEmpty(msiTimestampSHA256Text.Text.Trim())) {
                child = doc.CreateElement("timestampSHA256");
                child.AppendChild(doc.CreateTextNode(msiTimestampSHA256Text.Text.Trim()));
                signingOptions.AppendChild(child);
            }
            // iconPath goes under parent, not under signingOptions. The loader accepts it in both
            // places.
            if (!string.IsNullOrEmpty(msiIconFileText.Text.Trim())) {
                child = doc.CreateElement("iconPath");
                child.AppendChild(doc.CreateTextNode(msiIconFileText.Text.Trim()));
                parent.AppendChild(child);
            }
            // All preference flags are attributes with the value true or false; webPage and
            // supportedEditions are trimmed strings.
            XmlElement preferences = doc.CreateElement("preferences");
            XmlAttribute showInstallUI = doc.CreateAttribute("showInstallUI");
            showInstallUI.Value = msiPreferences.showInstallUI ? "true" : "false";
            preferences.Attributes.Append(showInstallUI);
            XmlAttribute showUninstallUI = doc.CreateAttribute("showUninstallUI");
            showUninstallUI.Value = msiPreferences.showUninstallUI ? "true" : "false";
            preferences.Attributes.Append(showUninstallUI);
            XmlAttribute webPage = doc.CreateAttribute("webPage");
            webPage.Value = msiPreferences.webPage.Trim();
            preferences.Attributes.Append(webPage);
            XmlAttribute showDownloaderWindow = doc.CreateAttribute("showDownloaderWindow");
            showDownloaderWindow.Value = msiPreferences.showDownloaderWindow ? "true" : "false";
            preferences.Attributes.Append(showDownloaderWindow);
            XmlAttribute showRunningApplicationsWarning = doc.CreateAttribute("showRunningApplicationsWarning");
            showRunningApplicationsWarning.Value = msiPreferences.showRunningApplicationsWarning ? "true" : "false";
            preferences.Attributes.Append(showRunningApplicationsWarning);
            XmlAttribute multiLangSetup = doc.CreateAttribute("multiLangSetup");
            multiLangSetup.Value = msiPreferences.multiLangSetup ? "true" : "false";
            preferences.Attributes.Append(multiLangSetup);
            XmlAttribute supportedEditions = doc.CreateAttribute("supportedEditions");
            supportedEditions.Value = msiPreferences.supportedEditions.Trim();
            preferences.Attributes.Append(supportedEditions);
            parent.AppendChild(preferences);
            // The prerequisites element is attached first, and its attributes and product children
            // are added afterwards.
            XmlElement prerequisites = doc.CreateElement("prerequisites");
            parent.AppendChild(prerequisites);
            XmlAttribute createSetupProgram = doc.CreateAttribute("createSetupProgram");
            createSetupProgram.Value = msiCreatePrerequisites ? "true" : "false";
            prerequisites.Attributes.Append(createSetupProgram);
            XmlAttribute installFromVendor = doc.CreateAttribute("installFromVendor");
            installFromVendor.Value = msiInstallFromVendor ? "true" : "false";
            prerequisites.Attributes.Append(installFromVendor);
            XmlAttribute installFromUrl = doc.CreateAttribute("installFromUrl");
            installFromUrl.Value = msiInstallFromCustomLocation ? "true" : "false";
            prerequisites.Attributes.Append(installFromUrl);
            XmlAttribute installUrl = doc.CreateAttribute("installUrl");
            // installUrl and bootstrapperPath are stored untrimmed, exactly as held in their
            // fields.
            installUrl.Value = msiPrerequisitesCustomLocation;
            prerequisites.Attributes.Append(installUrl);
            XmlAttribute bootstrapperPath = doc.CreateAttribute("bootstrapperPath");
            bootstrapperPath.Value = msiBootstrapperPath;
            prerequisites.Attributes.Append(bootstrapperPath);
            XmlElement product;
            // Each entry of msiPrerequisitesList becomes a product element with code and
            // displayName, in the list's index order.
            for (int i = 0; i < msiPrerequisitesList.Count; i++) {
                product = doc.CreateElement("product");
                prerequisites.AppendChild(product);
                XmlAttribute code = doc.CreateAttribute("code");
                code.Value = (string)msiPrerequisitesList.GetKeyList()[i];
                product.Attributes.Append(code);
                XmlAttribute displayName = doc.CreateAttribute("displayName");
                displayName.Value = (string)msiPrerequisitesList.GetValueList()[i];
                product.Attributes.Append(displayName);
            }
            // Uses the same provider and resource key that LoadPublishOptions decrypts with. An
            // empty or null password writes no password attribute, so a later load leaves
            // ftpPassword as it was.
            using (Crypto crypto = new Crypto(SymmProvEnum.Rijndael)) {
                XmlElement ftpOptions = doc.CreateElement("ftp");
                parent.AppendChild(ftpOptions);
                XmlAttribute userName = doc.CreateAttribute("userName");
                // The user name is trimmed on save but not on load.
                userName.Value = ftpUserName.Trim();
                ftpOptions.Attributes.Append(userName);
                if (!string.IsNullOrEmpty(ftpPassword)) {
                    XmlAttribute password = doc.CreateAttribute("password");
                    password.Value = crypto.Encrypting(ftpPassword, resources.GetString("HashedKey"));
                    ftpOptions.Attributes.Append(password);
                }
                XmlAttribute passive = doc.CreateAttribute("passive");
                // Numeric settings are stored as decimal strings so Convert.ToInt32 can parse them
                // back.
                passive.Value = ftpPassiveMode.ToString();
                ftpOptions.Attributes.Append(passive);
                XmlAttribute anonimous = doc.CreateAttribute("anonimous");
                anonimous.Value = ftpAnonimous.ToString();
                ftpOptions.Attributes.Append(anonimous);
            }
        }
        /// <summary>
        /// Converts a secure string to an unsecure string
        /// </summary>
        /// <param name="secPassword">secure string</param>
        /// <returns>unsecure string</returns>
        private string ConvertToUnsecureString(SecureString secPassword) {
            // Starts as IntPtr.Zero and is passed to ZeroFreeGlobalAllocUnicode in finally.
            IntPtr bstr = IntPtr.Zero;
            try {
                // Copies the secure string's characters into unmanaged memory as UTF-16.
                bstr = Marshal.SecureStringToGlobalAllocUnicode(secPassword);
                // Builds an ordinary managed string from the unmanaged copy, and that string is
                // what is returned.
                return Marshal.PtrToStringUni(bstr);
            }
            finally {
                // The unmanaged copy is overwritten with zeros and then freed, including when the
                // conversion throws.
                Marshal.ZeroFreeGlobalAllocUnicode(bstr);
            }
        }
        /// <summary>
        /// Loads a path to the last opened MSI from the MSI Web Publication Options file on specified path
        /// </summary>
        /// <param name="fileName">A full file name of the MSI Web Publication Options file to load the options from.</param>
        private void LoadLastOptions(string fileName) {
            // Reads only the root's lastOpenedMSI attribute. A missing file, a missing attribute
            // or an empty value leaves msiPathText unchanged.
            if (File.Exists(fileName)) {
                XmlDocument doc = new XmlDocument();
                XmlTextReader rd = null;
                try {
                    rd = new XmlTextReader(fileName);
                    // As when saving, no external resources named in the file are resolved.
                    rd.XmlResolver = null;
                    doc.Load(rd);
                }
                finally {
                    if (rd != null)
                        rd.Close();
                }
                XmlElement publishConfiguration = doc.DocumentElement;
                if (publishConfiguration.HasAttributes) {
                    XmlAttribute lastOpenedMSI = publishConfiguration.Attributes["lastOpenedMSI"];
                    if (lastOpenedMSI != null) {
                        if (!string.IsNullOrEmpty(lastOpenedMSI.Value))
                            msiPathText.Text = lastOpenedMSI.Value;
                    }
                }
            }
        }
        /// <summary>
        /// Loads the mis options from the MSI Web Publication Options file on specified path
        /// </summary>
        /// <param name="fileName">A full file name of the MSI Web Publication Options file to load the options from.</param>
        private void LoadPublishOptions(string fileName) {
            // The flag stays true while the check boxes and fields are set from the file. It is
            // cleared in finally, so it is reset even when parsing or a number conversion throws.
            lockSHASelectors = true;
            try {
                if (File.Exists(fileName)) {
                    XmlDocument doc = new XmlDocument();
                    XmlTextReader rd = null;
                    try {
                        rd = new XmlTextReader(fileName);
                        rd.XmlResolver = null;
                        // A malformed file throws from Load, after the finally above has closed
                        // the reader.
                        doc.Load(rd);
                    }
                    finally {
                        if (rd != null)
                            rd.Close();
                    }
                    XmlElement publishConfiguration = doc.DocumentElement;
                    // The applications are searched only when the root has attributes. Files
                    // written by CreateMSIPublishOptions always carry lastOpenedMSI on the root.
                    if (publishConfiguration.HasAttributes) {
                        XmlNode nd = null;
                        XmlNode hit = null;
                        XmlNodeList nds = publishConfiguration.ChildNodes;
                        for (int i = 0; i < nds.Count; i++) {
                            nd = nds[i];
                            if (Utilities.CompareOBDELIXStrings(nd.Name, "application")) {
                                XmlAttribute version = nd.Attributes["version"];
                                XmlAttribute language = nd.Attributes["language"];
                                if (version != null && language != null) {
                                    // hit takes every application element that has both version
                                    // and language, and the loop stops at an exact match. Without
                                    // a match, the last such element is used. Example: with
                                    // entries 1.0/en and 2.0/en and msiVersion 3.0, the 2.0/en
                                    // settings are loaded.
                                    hit = nd;
                                    if (Utilities.CompareOBDELIXStrings(version.Value, msiVersion) && Utilities.CompareOBDELIXStrings(language.Value, msiLanguage.ToString())) {
                                        break;
                                    }
                                }
                            }
                        }
                        // A missing attribute leaves the current control or field value untouched
                        // rather than clearing it.
                        if (hit != null) {
                            XmlAttribute publishingLocation = hit.Attributes["publishingLocation"];
                            if (publishingLocation != null)
                                msiPublishingLocationText.Text = publishingLocation.Value;
                            XmlAttribute installationUrl = hit.Attributes["installationUrl"];
                            if (installationUrl != null)
                                msiUrlText.Text = installationUrl.Value;
                            XmlAttribute editions = hit.Attributes["editions"];
                            // A non-empty editions list replaces the combo items, then adds the
                            // <New...> and <Edit...> entries that the save skips, and selects the
                            // first edition. Example: "Pro,Home" gives Pro, Home, <New...>,
                            // <Edit...> with Pro selected.
                            if (editions != null && !string.IsNullOrEmpty(editions.Value)) {
                                string[] els = editions.Value.Split(new char[] { ',' });
                                if (els.Length > 0) {
                                    msiEditionCmb.Items.Clear();
                                    foreach (string el in els) {
                                        msiEditionCmb.Items.Add(el);
                                    }
                                    msiEditionCmb.Items.Add("<New...>");
                                    msiEditionCmb.Items.Add("<Edit...>");
                                    msiEditionCmb.SelectedIndex = 0;
                                }
                            }
                            // Set after the items are rebuilt, so the saved edition overrides the
                            // first-item selection.
                            XmlAttribute edition = hit.Attributes["edition"];
                            if (edition != null && !string.IsNullOrEmpty(edition.Value))
                                msiEditionCmb.Text = edition.Value;
                            XmlAttribute customActionLocation = hit.Attributes["customActionLocation"];
                            // The custom action values are trimmed into plain fields, not
                            // controls.
                            if (customActionLocation != null)
                                msiCAAssemblyText = customActionLocation.Value.Trim();
                            XmlAttribute customActionClassName = hit.Attributes["customActionClassName"];
                            if (customActionClassName != null)
                                msiCAClassNameDropDownText = customActionClassName.Value.Trim();
                            // hit[name] returns the first child element with that name, or null
                            // when there is none.
                            XmlElement optionsElement = hit["signingOptions"];
                            if (optionsElement != null) {
                                if (optionsElement.HasAttributes) {
                                    XmlAttribute signXml = optionsElement.Attributes["signXml"];
                                    if (signXml != null) {
                                        // Any value other than "true", as judged by
                                        // Utilities.CompareOBDELIXStrings, sets the flag to false.
                                        msiPreferences.sign = Utilities.CompareOBDELIXStrings(signXml.Value, "true");
                                    }
                                }
                                if (optionsElement.HasChildNodes) {
                                    nds = optionsElement.ChildNodes;
                                    for (int i = 0; i < nds.Count; i++) {
                                        nd = nds[i];
                                        // Elements with no content are skipped. For the others,
                                        // FirstChild is the text node that either save path
                                        // writes. iconPath is also accepted here, but the separate
                                        // lookup below replaces it when application has its own
                                        // iconPath.
                                        if (nd.HasChildNodes) {
                                            if (Utilities.CompareOBDELIXStrings(nd.Name, "certificatePath")) {
                                                msiCertFileText.Text = nd.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(nd.Name, "sha1")) {
                                                msiSHA1.Checked = Utilities.CompareOBDELIXStrings(nd.FirstChild.Value.Trim(), "true");
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(nd.Name, "sha256")) {
                                                msiSHA256.Checked = Utilities.CompareOBDELIXStrings(nd.FirstChild.Value.Trim(), "true");
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(nd.Name, "timestamp")) {
                                                msiTimestampText.Text = nd.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(nd.Name, "timestampSHA256")) {
                                                msiTimestampSHA256Text.Text = nd.FirstChild.Value.Trim();
                                            }
                                            else if (Utilities.CompareOBDELIXStrings(nd.Name, "iconPath")) {
                                                msiIconFileText.Text = nd.FirstChild.Value.Trim();
                                            }
                                        }
                                    }
                                }
                            }
                            // The iconPath written as a direct child of application. It is read
                            // after signingOptions, so this value wins.
                            optionsElement = hit["iconPath"];
                            if (optionsElement != null) {
                                msiIconFileText.Text = optionsElement.FirstChild.Value.Trim();
                            }
                            optionsElement = hit["preferences"];
                            if (optionsElement != null) {
                                if (optionsElement.HasAttributes) {
                                    XmlAttribute showInstallUI = optionsElement.Attributes["showInstallUI"];
                                    if (showInstallUI != null) {
                                        msiPreferences.showInstallUI = Utilities.CompareOBDELIXStrings(showInstallUI.Value, "true");
                                    }
                                    XmlAttribute showUninstallUI = optionsElement.Attributes["showUninstallUI"];
                                    if (showUninstallUI != null) {
                                        msiPreferences.showUninstallUI = Utilities.CompareOBDELIXStrings(showUninstallUI.Value, "true");
                                    }
                                    XmlAttribute webPage = optionsElement.Attributes["webPage"];
                                    if (webPage != null) {
                                        // An empty webPage is stored as an empty string; anything
                                        // else is trimmed.
                                        msiPreferences.webPage = string.IsNullOrEmpty(webPage.Value) ? string.Empty : webPage.Value.Trim();
                                    }
                                    XmlAttribute showDownloaderWindow = optionsElement.Attributes["showDownloaderWindow"];
                                    if (showDownloaderWindow != null) {
                                        msiPreferences.showDownloaderWindow = Utilities.CompareOBDELIXStrings(showDownloaderWindow.Value, "true");
                                    }
                                    XmlAttribute showRunningApplicationsWarning = optionsElement.Attributes["showRunningApplicationsWarning"];
                                    if (showRunningApplicationsWarning != null) {
                                        msiPreferences.showRunningApplicationsWarning = Utilities.CompareOBDELIXStrings(showRunningApplicationsWarning.Value, "true");
                                    }
                                    XmlAttribute multiLangSetup = optionsElement.Attributes["multiLangSetup"];
                                    if (multiLangSetup != null) {
                                        msiPreferences.multiLangSetup = Utilities.CompareOBDELIXStrings(multiLangSetup.Value, "true");
                                    }
                                    XmlAttribute supportedEditions = optionsElement.Attributes["supportedEditions"];
                                    if (supportedEditions != null) {
                                        // An empty supportedEditions falls back to the edition
                                        // text just loaded, or to empty. A missing attribute uses
                                        // the combo text only when that text is non-empty.
                                        // Example: no attribute and edition Pro sets
                                        // supportedEditions to "Pro".
                                        msiPreferences.supportedEditions = string.IsNullOrEmpty(supportedEditions.Value) ?
                                        (string.IsNullOrEmpty(msiEditionCmb.Text) ? string.Empty : msiEditionCmb.Text) : supportedEditions.Value.Trim();
                                    }
                                    else {
                                        if (!string.IsNullOrEmpty(msiEditionCmb.Text))
                                            msiPreferences.supportedEditions = msiEditionCmb.Text;
                                    }
                                }
                            }
                            optionsElement = hit["prerequisites"];
                            if (optionsElement != null) {
                                if (optionsElement.HasAttributes) {
                                    // The prerequisite flags follow the same "true" comparison as
                                    // the preferences.
                                    XmlAttribute createSetupProgram = optionsElement.Attributes["createSetupProgram"];
                                    if (createSetupProgram != null) {
                                        msiCreatePrerequisites = Utilities.CompareOBDELIXStrings(createSetupProgram.Value, "true");
                                    }
                                    XmlAttribute installFromVendor = optionsElement.Attributes["installFromVendor"];
                                    if (installFromVendor != null) {
                                        msiInstallFromVendor = Utilities.CompareOBDELIXStrings(installFromVendor.Value, "true");
                                    }
                                    XmlAttribute installFromUrl = optionsElement.Attributes["installFromUrl"];
                                    if (installFromUrl != null) {
                                        msiInstallFromCustomLocation = Utilities.CompareOBDELIXStrings(installFromUrl.Value, "true");
                                    }
                                    XmlAttribute installUrl = optionsElement.Attributes["installUrl"];
                                    if (installUrl != null) {
                                        // The URL and bootstrapper path are kept as stored,
                                        // without trimming.
                                        msiPrerequisitesCustomLocation = installUrl.Value;
                                    }
                                    XmlAttribute bootstrapperPath = optionsElement.Attributes["bootstrapperPath"];
                                    if (bootstrapperPath != null) {
                                        msiBootstrapperPath = bootstrapperPath.Value;
                                    }
                                }
                                if (optionsElement.HasChildNodes) {
                                    nds = optionsElement.ChildNodes;
                                    for (int i = 0; i < nds.Count; i++) {
                                        nd = nds[i];
                                        // A product needs a non-blank code and a non-blank display
                                        // name. Entries are merged into msiPrerequisitesList,
                                        // which is not cleared first, and a repeated code replaces
                                        // the earlier display name.
                                        if (Utilities.CompareOBDELIXStrings(nd.Name, "product")) {
                                            XmlAttribute code = nd.Attributes["code"];
                                            if (code != null) {
                                                string key = code.Value.Trim();
                                                string value;
                                                XmlAttribute displayName = nd.Attributes["displayName"];
                                                if (displayName != null) {
                                                    value = displayName.Value.Trim();
                                                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value)) {
                                                        msiPrerequisitesList[key] = value;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            optionsElement = hit["ftp"];
                            if (optionsElement != null) {
                                if (optionsElement.HasAttributes) {
                                    XmlAttribute userName = optionsElement.Attributes["userName"];
                                    // The user name is taken as stored, even when empty.
                                    if (userName != null)
                                        ftpUserName = userName.Value;
                                    XmlAttribute password = optionsElement.Attributes["password"];
                                    if (password != null) {
                                        if (!string.IsNullOrEmpty(password.Value)) {
                                            // Decrypts with the same provider and resource key
                                            // used for saving. Any exception is swallowed, and
                                            // ftpPassword keeps its earlier value.
                                            try {
                                                using (Crypto crypto = new Crypto(SymmProvEnum.Rijndael)) {
                                                    ftpPassword = string.IsNullOrEmpty(password.Value) ? null : crypto.Decrypting(password.Value, resources.GetString("HashedKey"));
                                                }
                                            }
                                            catch (Exception) {
                                            }
                                        }
                                    }
                                    XmlAttribute passive = optionsElement.Attributes["passive"];
                                    if (passive != null) {
                                        // An empty value means 0. Any other value must parse as an
                                        // integer, or Convert.ToInt32 throws a FormatException out
                                        // of this method.
                                        if (string.IsNullOrEmpty(passive.Value))
                                            ftpPassiveMode = 0;
                                        else
                                            ftpPassiveMode = Convert.ToInt32(passive.Value);
                                    }
                                    XmlAttribute anonimous = optionsElement.Attributes["anonimous"];
                                    if (anonimous != null) {
                                        // Same rule as passive: empty gives 0, anything else goes
                                        // through Convert.ToInt32.
                                        if (string.IsNullOrEmpty(anonimous.Value))
                                            ftpAnonimous = 0;
                                        else
                                            ftpAnonimous = Convert.ToInt32(anonimous.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally {
                // Cleared whether or not the load succeeded.
                lockSHASelectors = false;
            }
        }
        /// <summary>
        /// Gets the project GUID
        /// </summary>
        /// <returns>GUID</returns>
        private string LoadProjectGUID() {
            XmlTextReader reader = null;
            // Returns an empty string when the file cannot be read, when no GUID is found, or on
            // any exception, because the bare catch discards the error.
            string res = string.Empty;
            try {
                // The project file at project.FullName is read as XML directly.
                reader = new XmlTextReader(project.FullName);
                reader.XmlResolver = null;
                reader.MoveToContent();
                // For projects of this kind, the GUID is an attribute of the root element, where
                // MoveToContent has already placed the reader. GetAttribute returns null when the
                // attribute is absent, so res can be null on this path.
                if (Utilities.CompareOBDELIXStrings(project.Kind, "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}")) {
                    res = reader.GetAttribute("ProjectGUID");
                }
                else {
                    // For other kinds, the reader walks forward node by node, with MoveToContent
                    // skipping whitespace, comments and processing instructions, until it reaches
                    // an element named PROJECTGUID. That element's text is the result, and reading
                    // stops.
                    reader.Read();
                    while (!reader.EOF) {
                        reader.Read();
                        reader.MoveToContent();
                        if (reader.NodeType == XmlNodeType.Element) {
                            if (Utilities.CompareOBDELIXStrings(reader.Name, "PROJECTGUID")) {
                                res = reader.ReadElementContentAsString();
                                break;
                            }
                        }
                    }
                }
            }
            catch {
            }
            finally {
                // The file handle is released on every path, including after a swallowed
                // exception.
                if (reader != null)
                    reader.Close();
            }
            return res;
        }
        /// <summary>
        /// Opens a certificate file.
        /// </summary>
        private void MsiOpenPfx() {
            // Cancelling leaves msiCertFileText unchanged. The chosen file is neither opened nor
            // checked here.
            if (openPfxDialog.ShowDialog(this) == DialogResult.OK) {
                msiCertFileText.Text = openPfxDialog.FileName;
            }
        }
        /// <summary>
        /// Creates a new certificate file.
        /// </summary>
        private void MsiNewPfx() {
            // Makes two attempts: first a self-signed PFX through Signer, and if that throws, a
            // certificate built by CreateCertificate from a CryptoAPI key container. The first
            // failure is reported but not fatal; only a failure in the fallback reaches the
            // exception dialog.
            if (savePfxDialog.ShowDialog(this) == DialogResult.OK) {
                FileStream cert = null;
                try {
                    bool error = false;
                    try {
                        // The subject is CN= followed by the product author, or by the Windows
                        // user name when the author box is empty. Example: author X gives subject
                        // "CN=X".
                        string author = string.IsNullOrEmpty(msiProductAuthorText.Text) ? Environment.UserName : msiProductAuthorText.Text;
                        Signer.CreateSelfSignCertificatePfx("CN=" + author, null, savePfxDialog.FileName);
                        // The box is updated only when creation succeeds.
                        msiCertFileText.Text = savePfxDialog.FileName;
                    }
                    catch (Exception ex) {
                        error = true;
                        // Reports the error, then sets the flag so the fallback runs.
                        Utilities.ReportError("ObroVik for Internet Explorer and .NET error", ex, false);
                    }
                    if (error) {
                        CspParameters cspParam = new CspParameters();
                        // Requests a signature key rather than an exchange key.
                        cspParam.KeyNumber = (int)KeyNumber.Signature;
                        // The certificate is made out to the current Windows identity, the name
                        // of its new key container unless one of that name exists.
                        cspParam.KeyContainerName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                        // A full RSA provider type from CAPIBase.
                        cspParam.ProviderType = (int)CAPIBase.PROV_RSA_FULL;
                        // CreateCertificate returns the PFX bytes, which are written to the chosen
                        // file.
                        byte[] pfx = CreateCertificate(cspParam);
                        // FileMode.Create overwrites any existing file of that name. The stream is
                        // closed in the outer finally.
                        cert = new FileStream(savePfxDialog.FileName, FileMode.Create);
                        cert.Write(pfx, 0, pfx.Length);
                        msiCertFileText.Text = savePfxDialog.FileName;
                    }
                }
                catch (Exception ex) {
                    // Errors from the fallback, including file write errors, are shown to the user
                    // in a dialog rather than thrown.
                    OBDELIXExceptionManager.ShowDialog(this, ex, MessageBoxButtons.OK, MessageBoxIcon.Error, OBDELIXExceptionManager.UserErrorDefaultButton.Default);
                }
                finally {
                    if (cert != null)
                        cert.Close();
                }
            }
        }
    }
}
