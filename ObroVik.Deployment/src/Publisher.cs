using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Build.Tasks.Deployment.Bootstrapper;
using ObroVik.Projects.Common;

namespace ObroVik.Deployment
{
    /// <summary>
    /// What the ClickOnce and ClickTwice publishers share: the folders, the signing certificate
    /// and hash algorithms, and the prerequisites that setup.exe installs.
    /// </summary>
    internal abstract class Publisher
    {
        public string ExeDirectory;
        public string BootstrapperDirectory;

        public string CertificateFilePath;
        public string CertificatePassword;
        public string CertificateSubjectName;
        public string CertificateThumbprint;
        public X509Certificate2 CertificateObject;
        public bool CertificateFromStore;
        public string CertificateHash;
        public string CertificateStoreName;
        public string TimestampUrl;
        public string TimestampSHA256Url;
        public bool SHA1Enabled = true;
        public bool SHA256Enabled;

        public bool ShowRunningApplicationsWarning = true;
        public bool CreateSetupExe;
        public bool DownloadFromVendor;
        public bool DownloadFromCustomLocation;
        public string PrerequisitesCustomLocation;
        /// <summary>The prerequisites by the name given; LoadPrerequisites sets each one's product code.</summary>
        public Dictionary<string, string> Prerequisites = new Dictionary<string, string>();

        protected BootstrapperBuilder bootstrapper;

        public abstract void Run();

        /// <summary>Finds the certificate by its hash in the current user's My, then Root store.</summary>
        public X509Certificate2 GetCertificateByThumbprint(string thumbprint, out StoreName storeName)
        {
            return StoreCertificates.GetCertificateByHash(thumbprint, out storeName);
        }

        /// <summary>
        /// Finds the certificate that the publish dialog describes ("Issued To: name; Expiration
        /// Date: date") in the current user's My, then Root store.
        /// </summary>
        public X509Certificate2 GetCertificateBySubject(string subject, out StoreName storeName)
        {
            return StoreCertificates.GetCertificateByDescription(subject, out storeName);
        }

        /// <summary>
        /// Reads the packages of the bootstrapper directory and finds each prerequisite among
        /// them, by product code or by name.
        /// </summary>
        public void LoadPrerequisites()
        {
            bootstrapper = new BootstrapperBuilder();
            bootstrapper.Path = BootstrapperDirectory;
            foreach (string name in new List<string>(Prerequisites.Keys))
            {
                Product found = null;
                foreach (Product product in bootstrapper.Products)
                    if (Utilities.CompareOBDELIXStrings(product.ProductCode, name) || Utilities.CompareOBDELIXStrings(product.Name, name))
                    {
                        found = product;
                        break;
                    }
                if (found == null)
                    throw new ApplicationException("The prerequisite '" + name + "' is not found in the bootstrapper's directory.");
                Prerequisites[name] = found.ProductCode;
            }
        }

        /// <summary>setup.exe in the output folder installs the prerequisites, then the application.</summary>
        protected void BuildSetup(string applicationFile, string applicationName, string outputPath, string supportUrl)
        {
            if (bootstrapper == null)
            {
                bootstrapper = new BootstrapperBuilder();
                bootstrapper.Path = BootstrapperDirectory;
            }
            BuildSettings settings = new BuildSettings();
            settings.ApplicationFile = applicationFile;
            settings.ApplicationName = applicationName;
            settings.OutputPath = outputPath;
            settings.SupportUrl = supportUrl;
            settings.CopyComponents = !DownloadFromVendor && !DownloadFromCustomLocation;
            if (DownloadFromVendor)
                settings.ComponentsLocation = ComponentsLocation.HomeSite;
            else if (DownloadFromCustomLocation)
            {
                settings.ComponentsLocation = ComponentsLocation.Absolute;
                settings.ComponentsUrl = PrerequisitesCustomLocation;
            }
            else
                settings.ComponentsLocation = ComponentsLocation.Relative;
            foreach (string productCode in Prerequisites.Values)
                if (!string.IsNullOrEmpty(productCode))
                    settings.ProductBuilders.Add(bootstrapper.Products.Product(productCode).ProductBuilder);
            BuildResults results = bootstrapper.Build(settings);
            if (!results.Succeeded)
            {
                foreach (BuildMessage message in results.Messages)
                    if (message.Severity == BuildMessageSeverity.Error)
                        throw new ApplicationException("setup.exe can't be built. " + message.Message);
                throw new ApplicationException("setup.exe can't be built.");
            }
        }
    }
}
