using System;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;

namespace ObroVik.Projects.Common
{
  internal partial class SignForm : System.Windows.Forms.Form
  {
    #region constructors

    public SignForm()
    {
      InitializeComponent();
    }

    #endregion

    #region public properties

    /// <summary>
    /// An empty or null value is stored as "en".
    /// </summary>
    public string Culture
    {
      get { return culture; }
      set
      {
        culture = value;
        if (String.IsNullOrEmpty(culture))
          culture = "en";
      }
    }

    #endregion

    #region public methods
    public void LoadData(EnvDTE.Project project)
    {
      bool dataLoaded = false;
      // The updating flag makes RefreshState return immediately while the list and options are
      // being set up.
      updating = true;
      this.project = project;
      try
      {
        Crypto.Initialize(project.Name);
        cryptoKey = Crypto.GetSHA1HashData(project.Name, true);
        this.projectLocation = Path.GetDirectoryName(project.FileName);
        optionsFilePath = Path.Combine(this.projectLocation, project.Name + ".sign");
        detailsView.Columns.Add("PropName", -2, HorizontalAlignment.Left);
        detailsView.Columns.Add("Value", -2, HorizontalAlignment.Left);
        detailsView.HeaderStyle = ColumnHeaderStyle.None;
        issuedToItem = new ListViewItem(new string[] { "Issued To", "(none)" });
        detailsView.Items.Add(issuedToItem);
        issuedByItem = new ListViewItem(new string[] { "Issued By", "(none)" });
        detailsView.Items.Add(issuedByItem);
        intendedPurposeItem = new ListViewItem(new string[] { "Intended Purpose", "(none)" });
        detailsView.Items.Add(intendedPurposeItem);
        expirationDateItem = new ListViewItem(new string[] { "Expiration Date", "(none)" });
        detailsView.Items.Add(expirationDateItem);
        signatureAlgorithmItem = new ListViewItem(new string[] { "Signature Algorithm", "(none)" });
        detailsView.Items.Add(signatureAlgorithmItem);
        // A major version below 6, or exactly 6.0, disables SHA-256. For example, 6.1 keeps
        // SHA-256 but, by the next test, cannot append a second signature.
        if (Environment.OSVersion.Version.Major < 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0))
          sha256Enabled = false;
        if (Environment.OSVersion.Version.Major < 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor <= 1))
          appendCertEnabled = false;
        // Defaults are applied before the file is read, so saved sha1/sha256 values override them.
        CheckSHASelectorState(true);
        dataLoaded = LoadSignOptions(optionsFilePath);
      }
      finally
      {
        updating = false;
        if (dataLoaded)
          refreshTimer.Start();
        else
          firstStart = false;
      }
    }
    #endregion

    #region event handlers
    /// <summary>
    /// The timer is stopped first so that it fires only once. firstStart is still true during
    /// RefreshState, so the changes made by loading the saved certificate do not count as edits.
    /// </summary>
    private void refreshTimer_Tick(object sender, EventArgs e)
    {
      refreshTimer.Stop();
      try
      {
        RefreshState();
      }
      finally
      {
        firstStart = false;
        // This records whether signing was on when the dialog opened. Turning signing off later
        // still enables OK, so the change can be saved.
        initiallyEnabled = chkSign.Checked;
      }
    }

    private void RefreshState()
    {
      if (updating)
        return;
      if (chkSign.Checked)
        LoadCertificateData();
      issuedToItem.SubItems[1].Text = String.IsNullOrEmpty(issuedTo) ? "(none)" : issuedTo;
      issuedByItem.SubItems[1].Text = String.IsNullOrEmpty(issuedBy) ? "(none)" : issuedBy;
      intendedPurposeItem.SubItems[1].Text = String.IsNullOrEmpty(intendedPurpose) ? "(none)" : intendedPurpose;
      expirationDateItem.SubItems[1].Text = String.IsNullOrEmpty(expirationDate) ? "(none)" : expirationDate;
      signatureAlgorithmItem.SubItems[1].Text = String.IsNullOrEmpty(signatureAlgorithm) ? "(none)" : signatureAlgorithm;
      detailsView.Enabled = chkSign.Checked;
      btnFromStore.Enabled = chkSign.Checked;
      btnFromFile.Enabled = chkSign.Checked;
      btnCreateCert.Enabled = chkSign.Checked;
      btnDetails.Enabled = ((null != certificate) && chkSign.Checked);
      tbTimestamp.Enabled = chkSign.Checked;
      tbTimestampSHA256.Enabled = chkSign.Checked;
      chkSHA1.Enabled = chkSign.Checked;
      chkSHA256.Enabled = (chkSign.Checked && this.sha256Enabled);
      if (this.firstStart)
        this.settingsChanged = false;
      CheckSHASelectorState(false);
      if (settingsChanged || passwordChanged)
      {
        // OK is disabled when signing is off and was off at start, since there is nothing to save.
        // It is also disabled when signing is on and no certificate is loaded.
        if (((!chkSign.Checked) && (!initiallyEnabled)) || ((null == certificate) && chkSign.Checked))
          btnOk.Enabled = false;
        else
          btnOk.Enabled = true;
        passwordChanged = false;
      }
    }

    /// <summary>
    /// lockSHASelectors keeps the CheckedChanged handlers from applying their own rules to these
    /// programmatic changes. With defaultState, SHA-256 is preferred and SHA-1 is added only where
    /// appending is possible. Otherwise an invalid combination is corrected and flagged as a
    /// settings change.
    /// </summary>
    private void CheckSHASelectorState(bool defaultState)
    {
      lockSHASelectors = true;
      if (defaultState)
      {
        if (this.sha256Enabled)
        {
          if (!this.chkSHA256.Checked)
            this.chkSHA256.Checked = true;
          if (this.chkSHA1.Checked != this.appendCertEnabled)
            this.chkSHA1.Checked = this.appendCertEnabled;
        }
        else
        {
          if (!this.chkSHA1.Checked)
            this.chkSHA1.Checked = true;
          if (this.chkSHA256.Checked)
            this.chkSHA256.Checked = false;
        }
      }
      else
      {
        if (this.sha256Enabled)
        {
          if (!this.appendCertEnabled)
          {
            // Without appending, exactly one digest is allowed. When both or neither are checked,
            // this resolves to SHA-256 alone.
            if ((this.chkSHA256.Checked && this.chkSHA1.Checked) || ((!this.chkSHA256.Checked) && (!this.chkSHA1.Checked)))
            {
              this.chkSHA1.Checked = false;
              this.chkSHA256.Checked = true;
              this.settingsChanged = true;
            }
          }
          else
            if ((!this.chkSHA256.Checked) && (!this.chkSHA1.Checked))
            {
              this.chkSHA1.Checked = true;
              this.chkSHA256.Checked = true;
              this.settingsChanged = true;
            }
        }
        else
        {
          if (!this.chkSHA1.Checked)
          {
            this.chkSHA1.Checked = true;
            this.settingsChanged = true;
          }
          if (this.chkSHA256.Checked)
          {
            this.chkSHA256.Checked = false;
            this.settingsChanged = true;
          }
        }
      }
      lockSHASelectors = false;
    }

    private void CreateSignOptions(string fileName)
    {
      XmlTextWriter writer = null;
      try
      {
        // The options file is rewritten from scratch on every save.
        if (File.Exists(fileName))
          File.Delete(fileName);
        writer = new XmlTextWriter(fileName, Encoding.UTF8);
        writer.Formatting = Formatting.Indented;
        writer.WriteStartDocument();
        writer.WriteStartElement("signConfiguration");
        writer.WriteAttributeString("version", "1.0");
        writer.WriteAttributeString("enabled", chkSign.Checked ? "true" : "false");
        writer.WriteAttributeString("sha1", chkSHA1.Checked ? "true" : "false");
        writer.WriteAttributeString("sha256", chkSHA256.Checked ? "true" : "false");
        writer.WriteStartElement("signingOptions");
        writer.WriteStartElement("issuedTo");
        // "(none)" is the display placeholder and is never written to the file.
        writer.WriteValue(issuedTo != "(none)" ? issuedTo : string.Empty);
        writer.WriteEndElement();
        writer.WriteStartElement("issuedBy");
        writer.WriteValue(issuedBy != "(none)" ? issuedBy : string.Empty);
        writer.WriteEndElement();
        writer.WriteStartElement("intendedPurpose");
        writer.WriteValue(intendedPurpose != "(none)" ? intendedPurpose : string.Empty);
        writer.WriteEndElement();
        writer.WriteStartElement("expirationDate");
        writer.WriteValue(expirationDate != "(none)" ? expirationDate : string.Empty);
        writer.WriteEndElement();
        writer.WriteStartElement("signatureAlgorithm");
        writer.WriteValue(signatureAlgorithm != "(none)" ? signatureAlgorithm : string.Empty);
        writer.WriteEndElement();
        writer.WriteStartElement("certificateHash");
        writer.WriteValue(certificateHash);
        writer.WriteEndElement();
        writer.WriteStartElement("certificatePath");
        writer.WriteValue(certificatePath);
        writer.WriteEndElement();
        writer.WriteStartElement("certificatePassword");
        // The key comes from a hash of the project name, so the stored value only decrypts for a
        // project of the same name.
        writer.WriteValue(Crypto.Encrypt(certificatePassword, cryptoKey));
        writer.WriteEndElement();
        writer.WriteStartElement("timestamp");
        writer.WriteValue(tbTimestamp.Text.Trim());
        writer.WriteEndElement();
        writer.WriteStartElement("timestampSHA256");
        writer.WriteValue(tbTimestampSHA256.Text.Trim());
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.WriteEndElement();
        writer.Flush();
      }
      finally
      {
        if (null != writer)
          writer.Close();
      }
    }
    
    /// <summary>
    /// Returns true only if at least one known attribute or element with a value was found. A
    /// missing file returns false, and that clears firstStart in LoadData.
    /// </summary>
    private bool LoadSignOptions(string fileName)
    {
      bool result = false;
      if (File.Exists(fileName))
      {        
        XmlDocument doc = new XmlDocument();
        XmlTextReader reader = null;
        try
        {
          reader = new XmlTextReader(fileName);
          // No resolver means external DTDs and entities referenced by the file are not fetched.
          reader.XmlResolver = null;
          doc.Load(reader);
        }
        finally
        {
          if (null != reader)
            reader.Close();
        }
        XmlElement root = doc.DocumentElement;
        if (root.HasAttributes)
        {
          XmlAttribute attr = root.Attributes["enabled"];
          if (null != attr)
          {
            chkSign.Checked = attr.Value == "true";
            result = true;
          }
          // The SHA selectors are locked because sha1 is applied before sha256 is read. Without
          // the lock, the handlers would correct a half-applied pair.
          lockSHASelectors = true;
          XmlAttribute attrSHA1 = root.Attributes["sha1"];
          if (null != attrSHA1)
          {
            chkSHA1.Checked = attrSHA1.Value == "true";
            result = true;
          }
          XmlAttribute attrSHA256 = root.Attributes["sha256"];
          if (null != attrSHA256)
          {
            chkSHA256.Checked = attrSHA256.Value == "true";
            result = true;
          }
          lockSHASelectors = false;
        }
        if (root.HasChildNodes)
        {
          XmlNode node = null;
          XmlElement elem = root["signingOptions"];
          if ((null != elem) && elem.HasChildNodes)
          {
            XmlNodeList nList = elem.ChildNodes;
            for (int i = 0; i < nList.Count; i++)
            {
              node = nList[i];
              if (Utilities.CompareOBDELIXStrings(node.Name, "issuedTo"))
              {
                // An empty element has no text node and is skipped, so the field keeps its current
                // value. Empty strings written by CreateSignOptions therefore read back as
                // unchanged.
                if (null != node.FirstChild)
                {
                  issuedTo = node.FirstChild.Value;
                  result = true;
                }
              }
              else
                if (Utilities.CompareOBDELIXStrings(node.Name, "issuedBy"))
                {
                  if (null != node.FirstChild)
                  {
                    issuedBy = node.FirstChild.Value;
                    result = true;
                  }
                }
                else if (Utilities.CompareOBDELIXStrings(node.Name, "intendedPurpose"))
                {
                  if (null != node.FirstChild)
                  {
                    intendedPurpose = node.FirstChild.Value;
                    result = true;
                  }
                }
                else if (Utilities.CompareOBDELIXStrings(node.Name, "expirationDate"))
                {
                  if (null != node.FirstChild)
                  {
                    expirationDate = node.FirstChild.Value;
                    result = true;
                  }
                }
                else if (Utilities.CompareOBDELIXStrings(node.Name, "signatureAlgorithm"))
                {
                  if (null != node.FirstChild)
                  {
                    signatureAlgorithm = node.FirstChild.Value;
                    result = true;
                  }
                }
                else if (Utilities.CompareOBDELIXStrings(node.Name, "certificatePath"))
                {
                  if (null != node.FirstChild)
                  {
                    certificatePath = node.FirstChild.Value;
                    result = true;
                  }
                }
                else if (Utilities.CompareOBDELIXStrings(node.Name, "certificateHash"))
                {
                  if (null != node.FirstChild)
                  {
                    certificateHash = node.FirstChild.Value;
                    result = true;
                  }
                }
                else if (Utilities.CompareOBDELIXStrings(node.Name, "certificatePassword"))
                {
                  if (null != node.FirstChild)
                  {
                    try
                    {
                      certificatePassword = Crypto.Decrypt(node.FirstChild.Value, cryptoKey);
                    }
                    catch (Exception)
                    {
                      certificatePassword = string.Empty;
                    }
                    result = true;
                  }
                }
                else if (Utilities.CompareOBDELIXStrings(node.Name, "timestamp"))
                {
                  if (null != node.FirstChild)
                  {
                    tbTimestamp.Text = node.FirstChild.Value;
                    result = true;
                  }
                }
                else if (Utilities.CompareOBDELIXStrings(node.Name, "timestampSHA256"))
                {
                  if (null != node.FirstChild)
                  {
                    tbTimestampSHA256.Text = node.FirstChild.Value;
                    result = true;
                  }
            }
            }
          }
        }
      }
      return result;
    }

    private void chkSign_CheckedChanged(object sender, EventArgs e)
    {
      // Programmatic changes while the saved options are applied are ignored.
      if (!firstStart)
      {
        settingsChanged = true;
        RefreshState();
      }
    }

    private void btnOk_Click(object sender, EventArgs e)
    {
      try
      {
        CreateSignOptions(optionsFilePath);
      }
      catch (Exception ex)
      {
        MessageBox.Show(this, ex.Message, "ObroVik for Internet Explorer", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
    #endregion

    #region Process certificate

    private void LoadCertificateData()
    {
      // The hash takes precedence over the path. The loaders keep only one of them set.
      if (!String.IsNullOrEmpty(certificateHash))
        LoadCertificateFromStore(certificateHash);
      else
        if (!String.IsNullOrEmpty(certificatePath))
          LoadCertificateFromFile(certificatePath, certificatePassword);
    }

    /// <summary>
    /// Loading by hash clears path and password, so only one source is ever set. Failures are shown
    /// in a message box and return false, with the fields unchanged.
    /// </summary>
    private bool LoadCertificateFromStore(string hash)
    {
      if (!String.IsNullOrEmpty(hash))
      {
        try
        {
          StoreName storeName;
          X509Certificate2 x509Cert = null;
          x509Cert = Signer.GetCertificateByHash(hash, out storeName);
          //x509Cert could be null in case if nothing was found
          if (null == x509Cert)
            throw new ApplicationException("Can't find the certificate in the store.");

          if (ValidateCertificate(x509Cert, hash))
          {
            bool supported;
            string issuedTo = string.Empty;
            string issuedBy = string.Empty;
            string intendedPurpose = string.Empty;
            string expirationDate = string.Empty;
            string signatureAlgorithm = string.Empty;
            intendedPurpose = GetIntendedPurpose(x509Cert, out supported);
            if (!supported)
              throw new ApplicationException("This certificate cannot be used for code signing.");
            issuedTo = GetIssuedTo(x509Cert);
            issuedBy = GetIssuedBy(x509Cert);
            expirationDate = x509Cert.NotAfter.ToString("G");
            signatureAlgorithm = x509Cert.SignatureAlgorithm.FriendlyName;
            this.issuedTo = issuedTo;
            this.issuedBy = issuedBy;
            this.intendedPurpose = intendedPurpose;
            this.expirationDate = expirationDate;
            this.signatureAlgorithm = signatureAlgorithm;
            this.certificate = x509Cert;
            certificateHash = hash;
            certificatePath = string.Empty;
            certificatePassword = string.Empty;
            this.settingsChanged = true;
            return true;
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show(this, ex.Message, "ObroVik for Internet Explorer", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      return false;
    }

    /// <summary>
    /// The fields are assigned only after every check has passed, so any failure leaves the
    /// previous certificate, path and password in place. Loading by path clears the hash.
    /// </summary>
    private bool LoadCertificateFromFile(string filePath, string pwd)
    {
      if (!String.IsNullOrEmpty(filePath))
      {
        try
        {
          X509Certificate2 cert = null;
          bool needPassword = false;
          string pass = pwd;
          try
          {
            // An empty password first tries the file unprotected. A password-protected file then
            // lands in the catch and triggers a prompt.
            if (string.IsNullOrEmpty(pass))
              cert = new X509Certificate2(filePath);
            else
              cert = new X509Certificate2(filePath, pass);
          }
          catch (CryptographicException ex)
          {
            PropertyInfo pi = ex.GetType().GetProperty("HResult", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (null != pi)
            {
              // HResult is read by reflection, with NonPublic included, because it is not public
              // on every runtime.
              int hr = (int)pi.GetValue(ex, null);
              // Windows reports a missing password as ERROR_INVALID_PASSWORD; Mono only as a
              // certificate it cannot decode.
              if (hr == -2147024810 || (hr == -2146233296 && Type.GetType("Mono.Runtime") != null))
              {
                needPassword = true;
                pass = String.Empty;
              }
            }
            if (!needPassword)
              throw;
          }
          // The password from the dialog is tried once. If it is wrong, the constructor throws,
          // and the outer catch shows the error and returns false.
          if (needPassword)
          {
            using (CertificatePasswordForm dialog = new CertificatePasswordForm())
            {
              // A cancelled prompt returns false with no message and leaves the current
              // certificate untouched.
              if (dialog.ShowDialog(this) == DialogResult.Cancel)
                return false;
              pass = dialog.Password;
              cert = new X509Certificate2(filePath, pass);
              // This flag lets RefreshState re-evaluate OK even when nothing else changed.
              passwordChanged = true;
            }
          }
          if (ValidateCertificate(cert, filePath))
          {
            bool supported;
            string issuedTo = string.Empty;
            string issuedBy = string.Empty;
            string intendedPurpose = string.Empty;
            string expirationDate = string.Empty;
            string signatureAlgorithm = string.Empty;
            intendedPurpose = GetIntendedPurpose(cert, out supported);
            if (!supported)
              throw new ApplicationException(String.Format("This certificate cannot be used for code signing - '{0}'", filePath));
            issuedTo = GetIssuedTo(cert);
            issuedBy = GetIssuedBy(cert);
            expirationDate = cert.NotAfter.ToString("G");
            signatureAlgorithm = cert.SignatureAlgorithm.FriendlyName;
            this.issuedTo = issuedTo;
            this.issuedBy = issuedBy;
            this.intendedPurpose = intendedPurpose;
            this.expirationDate = expirationDate;
            this.signatureAlgorithm = signatureAlgorithm;
            this.certificate = cert;
            certificatePath = filePath;
            this.certificatePassword = pass;
            certificateHash = string.Empty;
            this.settingsChanged = true;
            return true;
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show(this, ex.Message, "ObroVik for Internet Explorer", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      return false;
    }

    /// <summary>
    /// Falls back from FriendlyName to SubjectName.Name to Subject, then takes the first component
    /// that starts with an upper-case CN=. For example, "CN=Test, O=Org" gives "Test". If no CN is
    /// found, the whole string is returned.
    /// </summary>
    private string GetIssuedTo(X509Certificate2 cert)
    {
      string result = cert.FriendlyName;
      if (string.IsNullOrEmpty(result))
        if (null != cert.SubjectName)
          result = cert.SubjectName.Name;
      if (string.IsNullOrEmpty(result))
        result = cert.Subject;
      bool hasQuotes = false;
      if (!string.IsNullOrEmpty(result))
      {
        // Quoted names are split with SmartSplit so that commas inside quotes survive. The quotes
        // are removed at the end: CN="A, B" gives A, B.
        hasQuotes = result.IndexOf("\"") >= 0;
        string[] arr;
        if (hasQuotes)
          arr = SmartSplit(result, ',');
        else
          arr = result.Split(',');
        if (arr.Length > 0)
        {
          string parsed;
          foreach (string item in arr)
          {
            parsed = item.Trim();
            if (parsed.StartsWith("CN="))
            {
              result = parsed.Replace("CN=", string.Empty).Trim();
              break;
            }
          }
        }
      }
      if (hasQuotes)
        result = result.Replace("\"", string.Empty);
      return result;
    }

    /// <summary>
    /// Applies the same CN extraction as GetIssuedTo, but only to the Issuer string.
    /// </summary>
    private string GetIssuedBy(X509Certificate2 cert)
    {
      bool hasQuotes = false;
      string result = cert.Issuer;
      if (!string.IsNullOrEmpty(result))
      {
        hasQuotes = result.IndexOf("\"") >= 0;
        string[] arr;
        if (hasQuotes)
          arr = SmartSplit(result, ',');
        else
          arr = result.Split(',');
        if (arr.Length > 0)
        {
          string parsed;
          foreach (string item in arr)
          {
            parsed = item.Trim();
            if (parsed.StartsWith("CN="))
            {
              result = parsed.Replace("CN=", string.Empty).Trim();
              break;
            }
          }
        }
      }
      if (hasQuotes)
        result = result.Replace("\"", string.Empty);
      return result;
    }

    /// <summary>
    /// Returns the key usages and enhanced usage names joined by ", ". A certificate with no
    /// extensions at all is treated as supported, with an empty purpose.
    /// </summary>
    private string GetIntendedPurpose(X509Certificate2 cert, out bool supported)
    {
      string result = string.Empty;
      supported = false;
      if (cert.Extensions.Count > 0)
      {
        X509KeyUsageExtension keyUsage;
        X509EnhancedKeyUsageExtension extKeyUsage;
        X509Extension ext;
        Oid oid;
        X509ExtensionEnumerator extEnum = cert.Extensions.GetEnumerator();
        while (extEnum.MoveNext())
        {
          ext = extEnum.Current;
          if (ext is X509KeyUsageExtension)
          {
            keyUsage = ext as X509KeyUsageExtension;
            if (((keyUsage.KeyUsages & X509KeyUsageFlags.DigitalSignature) > 0))
              supported = true;
            if (!string.IsNullOrEmpty(result))
              result += ", ";
            result += keyUsage.KeyUsages.ToString();
          }
          else if (ext is X509EnhancedKeyUsageExtension)
          {
            extKeyUsage = ext as X509EnhancedKeyUsageExtension;
            OidEnumerator enKeyUse = extKeyUsage.EnhancedKeyUsages.GetEnumerator();
            while (enKeyUse.MoveNext())
            {
              oid = enKeyUse.Current;
              if (oid.FriendlyName == "Code Signing" || oid.Value == "1.3.6.1.5.5.7.3.3")
                supported = true;
              if (!string.IsNullOrEmpty(result))
                result += ", ";
              result += oid.FriendlyName;
            }
          }
          else if (ext.Oid.Value == "2.5.29.35")
          {
            // Every certificate contains an extension with the Oid 2.5.29.35, 
            // but the certificate should be ignored. 
            supported = true;
          }
        }
      }
      else
      {
        supported = true;
      }
      return result;
    }

    /// <summary>
    /// Separators inside double quotes do not split, and the quotes themselves are kept. A trailing
    /// empty segment is dropped, while empty segments in the middle stay. For example, a,"b,c",d
    /// gives a | "b,c" | d.
    /// </summary>
    private string[] SmartSplit(string text, char separator)
    {
      bool stop = false;
      string s = string.Empty;
      List<string> list = new List<string>();
      foreach (char c in text)
      {
        if (c == separator)
        {
          if (stop)
          {
            s += c;
          }
          else
          {
            list.Add(s);
            s = string.Empty;
          }
        }
        else
        {
          if (c == '"')
            stop = !stop;
          s += c;
        }
      }
      if (!string.IsNullOrEmpty(s))
        list.Add(s);
      return list.ToArray();
    }

    #endregion

    #region Buttons events

    private void btnFromFile_Click(object sender, EventArgs e)
    {
      if (openPfxDialog.ShowDialog(this) == DialogResult.OK)
      {
        // An empty password makes the loader try the file unprotected first and prompt only if
        // needed.
        if(LoadCertificateFromFile(openPfxDialog.FileName, string.Empty))
        {
          settingsChanged = true;
          RefreshState();
        }
      }
    }

    /// <summary>
    /// This never returns false; an unusable certificate throws instead. Callers' false branches
    /// are therefore reached only through exceptions.
    /// </summary>
    private bool ValidateCertificate(X509Certificate2 cert, string hashOrPath)
    {
      if (!Signer.CanSignWith(cert))
        throw new ApplicationException(String.Format("This certificate cannot be used for code signing - '{0}'", hashOrPath));
      if (!Signer.HasPrivateKey(cert))
        throw new ApplicationException(String.Format("This certificate does not contain a private key - '{0}'", hashOrPath));
      return true;
    }

    /// <summary>
    /// Creates a self-signed code-signing certificate through CryptoAPI and returns it as PFX
    /// bytes. This is used only when Signer cannot create the certificate.
    /// </summary>
    private unsafe byte[] CreateCertificate(System.Security.Cryptography.CspParameters parameters)
    {
      // The subject is read before the container may be renamed to a GUID, so the certificate
      // keeps the user name as its CN either way.
      string subjectName = parameters.KeyContainerName;
      SafeCertContextHandle certContextHandle = SafeCertContextHandle.InvalidHandle;
      SafeCryptProvHandle hProv = SafeCryptProvHandle.InvalidHandle;
      uint flags = 0;
      if ((parameters.Flags & CspProviderFlags.UseMachineKeyStore) != 0)
        flags |= CAPIBase.CRYPT_MACHINE_KEYSET;
      uint size = 0;
      // The first call only reports the provider name length in size; the second fills a buffer of
      // that size plus one.
      bool retval = CAPISafe.CryptGetDefaultProvider(CAPIBase.PROV_RSA_FULL, IntPtr.Zero, CAPIBase.CRYPT_MACHINE_DEFAULT, null, ref size);
      StringBuilder sb;
      if (retval)
      {
        sb = new StringBuilder();
        sb.Capacity = (int)size + 1;
        retval = CAPISafe.CryptGetDefaultProvider(CAPIBase.PROV_RSA_FULL, IntPtr.Zero, CAPIBase.CRYPT_MACHINE_DEFAULT, sb, ref size);
        parameters.ProviderName = sb.ToString();
      }
      if (retval)
      {
        // CRYPT_NEWKEYSET makes this fail when a container of that name already exists, which
        // leads to the retry below.
        retval = CAPI.CryptAcquireContext(ref hProv, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, flags | CAPIBase.CRYPT_NEWKEYSET);
      }
      if (!retval)
      {
        // Where a container of that name exists, it holds someone's keys: the key is made in a new one.
        parameters.KeyContainerName = Guid.NewGuid().ToString();
        retval = CAPI.CryptAcquireContext(ref hProv, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, flags | CAPIBase.CRYPT_NEWKEYSET);
      }
      if (!retval)
      {
        throw new CryptographicException(Marshal.GetLastWin32Error());
      }
      SafeCryptProvHandle lhKey = SafeCryptProvHandle.InvalidHandle;
      // The key is generated exportable so that the PFX export below can include it. Destroying
      // the handle afterwards frees only the handle; the key stays in the container.
      if (!CAPISafe.CryptGenKey(hProv, (uint)parameters.KeyNumber, CAPIBase.CRYPT_EXPORTABLE, ref lhKey))
      {
        throw new CryptographicException(Marshal.GetLastWin32Error());
      }
      CAPISafe.CryptDestroyKey(lhKey);
      // This block ties the new certificate to the container and key spec, so the export can find
      // the private key.
      CAPIBase.CRYPT_KEY_PROV_INFO kpi = new CAPIBase.CRYPT_KEY_PROV_INFO();
      kpi.pwszProvName = parameters.ProviderName;
      kpi.pwszContainerName = parameters.KeyContainerName;
      kpi.dwProvType = (uint)parameters.ProviderType;
      kpi.dwKeySpec = (uint)parameters.KeyNumber;
      kpi.dwFlags = (parameters.Flags & CspProviderFlags.UseMachineKeyStore) == CspProviderFlags.UseMachineKeyStore ? CAPIBase.CRYPT_MACHINE_KEYSET : 0;
      SafeLocalAllocHandle pKPI = CAPI.LocalAlloc(CAPIBase.LPTR, (uint)Marshal.SizeOf(typeof(CAPIBase.CRYPT_KEY_PROV_INFO)));
      Marshal.StructureToPtr(kpi, pKPI.DangerousGetHandle(), false);
      CAPIBase.CRYPT_ALGORITHM_IDENTIFIER sai = new CAPIBase.CRYPT_ALGORITHM_IDENTIFIER();
      sai.pszObjId = "1.3.14.3.2.29";
      SafeLocalAllocHandle pSAI = CAPI.LocalAlloc(CAPIBase.LPTR, (uint)Marshal.SizeOf(typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER)));
      Marshal.StructureToPtr(sai, pSAI.DangerousGetHandle(), false);
      Oid oidCS = new Oid("1.3.6.1.5.5.7.3.3");
      OidCollection usageOids = new OidCollection();
      usageOids.Add(oidCS);
      X509EnhancedKeyUsageExtension extUsageCS = new X509EnhancedKeyUsageExtension(usageOids, false);
      CAPIBase.CERT_EXTENSION extension = new CAPIBase.CERT_EXTENSION();
      extension.fCritical = extUsageCS.Critical;
      // This extension carries the encoded enhanced key usage built above. It is the only
      // extension passed in.
      extension.pszObjId = "2.5.29.37";
      extension.Value.cbData = (uint)extUsageCS.RawData.Length;
      extension.Value.pbData = Marshal.AllocHGlobal(extUsageCS.RawData.Length);
      Marshal.Copy(extUsageCS.RawData, 0, extension.Value.pbData, extUsageCS.RawData.Length);
      CAPIBase.CERT_EXTENSIONS exts = new CAPIBase.CERT_EXTENSIONS();
      exts.cExtensions = 1;
      IntPtr extPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSION)));
      Marshal.StructureToPtr(extension, extPointer, false);
      exts.rgExtension = extPointer;
      IntPtr pExts = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.CERT_EXTENSIONS)));
      Marshal.StructureToPtr(exts, pExts, false);
      // The end time is fixed. Fields not set here stay zero.
      CAPIBase.SYSTEMTIME systemTime = new CAPIBase.SYSTEMTIME();
      systemTime.wYear = 2039;
      systemTime.wMonth = 1;
      systemTime.wDay = 2;
      IntPtr pEndTime = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CAPIBase.SYSTEMTIME)));
      Marshal.StructureToPtr(systemTime, pEndTime, false);
      X500DistinguishedName x500 = new X500DistinguishedName("cn=" + subjectName);
      // RawData is pinned only for the duration of the call. The blob must not be used after this
      // block.
      fixed (byte* pData = x500.RawData)
      {
        CAPIBase.CRYPTOAPI_BLOB san = new CAPIBase.CRYPTOAPI_BLOB();
        san.cbData = (uint)x500.RawData.Length;
        san.pbData = new IntPtr((void*)pData);
        certContextHandle = CAPIUnsafe.CertCreateSelfSignCertificate(hProv, new IntPtr((void*)&san), (uint)0, pKPI.DangerousGetHandle(), pSAI.DangerousGetHandle(), IntPtr.Zero, pEndTime, pExts);
      }
      // The unmanaged buffers are released whether or not creation succeeded; failure is checked
      // only after that.
      Marshal.FreeHGlobal(pEndTime);
      Marshal.FreeHGlobal(pExts);
      Marshal.FreeHGlobal(extPointer);
      Marshal.FreeHGlobal(extension.Value.pbData);
      Marshal.DestroyStructure(pKPI.DangerousGetHandle(), typeof(CAPIBase.CRYPT_KEY_PROV_INFO));
      pKPI.Dispose();
      Marshal.DestroyStructure(pSAI.DangerousGetHandle(), typeof(CAPIBase.CRYPT_ALGORITHM_IDENTIFIER));
      pSAI.Dispose();
      if (null == certContextHandle || certContextHandle.IsInvalid)
      {
        throw new CryptographicException(Marshal.GetLastWin32Error());
      }
      X509Certificate2 cert = new X509Certificate2(certContextHandle.DangerousGetHandle());
      byte[] certData = new X509Certificate2Collection(cert).Export(X509ContentType.Pfx);
      certContextHandle.Dispose();
      // The key container is deleted only after the PFX bytes are exported. Deleting it earlier
      // would leave the export without a private key, and after this point the key exists only in
      // the returned bytes.
      if (!CAPI.CryptAcquireContext(ref hProv, parameters.KeyContainerName, parameters.ProviderName, (uint)parameters.ProviderType, flags | CAPIBase.CRYPT_DELETEKEYSET))
        throw new CryptographicException(Marshal.GetLastWin32Error());
      return certData;
    }
    #endregion

    #region Text box events
    private void tbTimestamp_TextChanged(object sender, EventArgs e)
    {
      // Text set from the options file during the first load is not counted as an edit.
      if (!firstStart)
      {
        settingsChanged = true;
        btnOk.Enabled = true;
      }
    }

    private void tbTimestampSHA256_TextChanged(object sender, EventArgs e)
    {
      if (!firstStart)
      {
        settingsChanged = true;
        btnOk.Enabled = true;
      }
    }
    #endregion
    
    #region coused button events
    private void btnDetails_Click(object sender, EventArgs e)
    {
      if (null != certificate)
      {
        try
        {
          WinAPI.DisplayCertificate(certificate, this.Handle);
        }
        catch (Exception ex)
        {
          MessageBox.Show(this, ex.Message, "ObroVik for Internet Explorer", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }

    private void btnCreateCert_Click(object sender, EventArgs e)
    {
      if (savePfxDialog.ShowDialog(this) == DialogResult.OK)
      {
        try
        {
          bool needUnsafe = false;
          try
          {
            string userName = Environment.UserName;
            // The Signer route is tried first. Any failure falls back to the CryptoAPI route
            // below, which writes the PFX itself.
            Signer.CreateSelfSignCertificatePfx("CN=" + userName, null, savePfxDialog.FileName);
          }
          catch (Exception)
          {
            needUnsafe = true;
          }
          if (needUnsafe)
          {
            CspParameters cp = new CspParameters();
            cp.KeyNumber = (int)KeyNumber.Signature;
            cp.KeyContainerName = Environment.UserName;
            cp.ProviderType = (int)CAPIBase.PROV_RSA_FULL;
            byte[] certData = CreateCertificate(cp);
            using (FileStream stream = new FileStream(savePfxDialog.FileName, FileMode.Create))
            {
              stream.Write(certData, 0, certData.Length);
            }
          }
          // The new file is loaded with an empty password; a PFX that needs one causes a prompt.
          if (LoadCertificateFromFile(savePfxDialog.FileName, string.Empty))
          {
            settingsChanged = true;
            RefreshState();
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show(this, ex.Message, "ObroVik for Internet Explorer", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }

    }
    private void btnFromStore_Click(object sender, EventArgs e)
    {
      X509Certificate2 selected = null;
      X509KeyUsageExtension keyUsage;      
      X509EnhancedKeyUsageExtension extKeyUsage;
      X509Certificate2Collection col = new X509Certificate2Collection();
      StoreName storeName = StoreName.My;
      StoreName selName;        
      // The store holding the previously chosen certificate is opened. If the lookup returns null,
      // Root is used; if it throws, the store stays My.
      if (!string.IsNullOrEmpty(certificateHash))
      {
        try
        {
          if (Signer.GetCertificateByHash(certificateHash, out selName) != null)
            storeName = selName;
          else
            storeName = StoreName.Root;
        }
        catch (Exception)
        {
        }
      }
        X509Store store = null;
        try
        {
        //To get an array of all certificates in a store you have to open the store in read mode. 
        //Then use the Certificates property of the store object.
        store = new X509Store(storeName, StoreLocation.CurrentUser);
        store.Open(OpenFlags.OpenExistingOnly);
        //The Certificates property returns a copy of the certificates in the store. Changes made to this collection
        //will not affect the certificate collection in the store.
        X509Certificate2Collection certCol = store.Certificates;
        //Now certCol variable hold all of your certificates
        //Retrieve a single certificate from collection by enumerator
        X509Certificate2Enumerator enumerator = certCol.GetEnumerator();
        X509Certificate2 c;
        bool valid;
        while (enumerator.MoveNext())
        {
          c = enumerator.Current;
          valid = true;
          // This applies the same usage filter as GetIntendedPurpose, but stops at the first
          // qualifying extension.
          if (c.Extensions.Count > 0)
          {
            valid = false;
            X509ExtensionEnumerator extEnum = c.Extensions.GetEnumerator();
            X509Extension ext;
            Oid oid;
            while (extEnum.MoveNext())
            {
              ext = extEnum.Current;
              if (ext is X509KeyUsageExtension)
              {
                keyUsage = ext as X509KeyUsageExtension;
                if (((keyUsage.KeyUsages & X509KeyUsageFlags.DigitalSignature) > 0))
                  valid = true;
              }
              else if (ext is X509EnhancedKeyUsageExtension)
              {
                extKeyUsage = ext as X509EnhancedKeyUsageExtension;
                OidEnumerator enKeyUse = extKeyUsage.EnhancedKeyUsages.GetEnumerator();
                while (enKeyUse.MoveNext())
                {
                  oid = enKeyUse.Current;
                  if (oid.FriendlyName == "Code Signing" || oid.Value == "1.3.6.1.5.5.7.3.3")
                    valid = true;
                }
              }
              else if (ext.Oid.Value == "2.5.29.35")
              {
                // Every certificate contains an extension with the Oid 2.5.29.35, 
                // but the certificate should be ignored. 
                valid = true;
              }
              if (valid) break;
            }
          }
          if (valid) col.Add(c);
        }
        if (col.Count > 0)
        {
          //Then select certificate. The user interface offers another browser.
          X509Certificate2Collection items = WinAPI.SelectFromCollection(col,
              "Windows Security", "Select a certificate to sign your ClickOnce manifests",
              X509SelectionFlag.SingleSelection, this.Handle);
          if (items.Count > 0)
          {
            // Only the first selection is used. The certificate is then reloaded by hash so that
            // it passes the same validation as a saved one.
            enumerator = items.GetEnumerator();
            enumerator.MoveNext();
            selected = enumerator.Current;
            if (LoadCertificateFromStore(selected.GetCertHashString()))
            {
              settingsChanged = true;
              RefreshState();
            }
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(this, ex.Message, "ObroVik for Internet Explorer", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      finally
      {
        if (null != store)
          store.Close();
      }
    }
    #endregion

    #region SHA checkbox events
    private void chkSHA1_CheckedChanged(object sender, EventArgs e)
    {
      if (!lockSHASelectors)
      {
        bool stateChanged = true;
        lockSHASelectors = true;
        // Checking SHA-1 where a second signature cannot be appended unchecks SHA-256.
        if (this.chkSHA1.Checked) 
        {
          if (this.sha256Enabled)
          {
            if (!this.appendCertEnabled)
            {
              if (this.chkSHA256.Checked)
                this.chkSHA256.Checked = false;
            }
          }
        }
        else
        {
          // Unchecking SHA-1 is reverted unless SHA-256 is checked and can be appended alongside,
          // so at least one digest always stays selected. A revert is not counted as a change.
          if (this.sha256Enabled)
          {
            if (!this.appendCertEnabled || !this.chkSHA256.Checked)
            {
              this.chkSHA1.Checked = true;
              stateChanged = false;
            }
          }
          else
          {
            this.chkSHA1.Checked = true;
            stateChanged = false;
          }
        }
        if (stateChanged)
        {
          settingsChanged = true;
          btnOk.Enabled = true;
        }
        lockSHASelectors = false;
      }
    }

    private void chkSHA256_CheckedChanged(object sender, EventArgs e)
    {
      if (!lockSHASelectors)
      {
        bool stateChanged = true;
        lockSHASelectors = true;
        if (this.chkSHA256.Checked)
        {
          if (!this.appendCertEnabled)
          {
            if (this.chkSHA1.Checked)
              this.chkSHA1.Checked = false;
          }
        }
        else
        {
          if (this.sha256Enabled)
          {
            // Unchecking SHA-256 is reverted unless SHA-1 is checked and appending is possible.
            if (!this.appendCertEnabled || !this.chkSHA1.Checked)
            {
              this.chkSHA256.Checked = true;
              stateChanged = false;
            }
          }
        }
        if (stateChanged)
        {
          settingsChanged = true;
          btnOk.Enabled = true;
        }
        lockSHASelectors = false;
      }
    }
    #endregion

    #region fields
    private bool updating = false;
    /// <summary>
    /// This stays true from construction until the delayed refresh, or until LoadData finds nothing
    /// to load.
    /// </summary>
    private bool firstStart = true;
    private string cryptoKey = string.Empty;
    private string culture = string.Empty;
    private string projectLocation = string.Empty;
    private EnvDTE.Project project = null;
    private string optionsFilePath = string.Empty;
    private bool settingsChanged = false;
    /// <summary>
    /// At most one of the hash and the path is non-empty once a certificate has been loaded. The
    /// password belongs to the path.
    /// </summary>
    string certificateHash = string.Empty;
    string certificatePath = string.Empty;
    string certificatePassword = string.Empty;
    private bool passwordChanged = false;
    private bool initiallyEnabled = false;
    private bool sha256Enabled = true;
    private bool appendCertEnabled = true;
    private bool lockSHASelectors = false;
    private X509Certificate2 certificate = null;

    private string issuedTo = string.Empty;
    private string issuedBy = string.Empty;
    private string intendedPurpose = string.Empty;
    private string expirationDate = string.Empty;
    private string signatureAlgorithm = string.Empty;
    private ListViewItem issuedToItem = null;
    private ListViewItem issuedByItem = null;
    private ListViewItem intendedPurposeItem = null;
    private ListViewItem expirationDateItem = null;
    private ListViewItem signatureAlgorithmItem = null;
    #endregion
  }
}
