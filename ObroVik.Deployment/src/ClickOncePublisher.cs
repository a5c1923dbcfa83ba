using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Build.Tasks.Deployment.Bootstrapper;
using Microsoft.Build.Tasks.Deployment.ManifestUtilities;
using ObroVik.Projects.Common;
using ManifestFileReference = Microsoft.Build.Tasks.Deployment.ManifestUtilities.FileReference;

namespace ObroVik.Deployment
{
    /// <summary>
    /// Publishes a project output folder with ClickOnce: the files go to
    /// "Application Files\&lt;name&gt;_&lt;version&gt;" under the publishing location with the
    /// signed application manifest, and the signed deployment manifest
    /// (&lt;name&gt;.application) goes to the publishing location itself, with setup.exe when
    /// asked for.
    /// </summary>
    internal class ClickOncePublisher : Publisher
    {
        public string SourceDirectory;
        public string OutputDirectory;
        /// <summary>The add-in's assembly in the project output folder; its version is the publication's.</summary>
        public string AssemblyFileName;
        public string ProviderUrl;
        public string MinimumRequiredVersion;
        public string SupportLocationUrl;
        public string ApplicationIconName;
        /// <summary>';'-separated files of the output folder whose COM classes go into the application manifest.</summary>
        public string COMLibraryList;
        public string DeploymentManifestName;
        public string ApplicationManifestName;
        /// <summary>Files, relative to the project output folder, that are not published.</summary>
        public List<string> ExcludeFilesList = new List<string>();

        public bool ShowInstallErrors = true;
        public bool ShowUIAfterInstalling;
        public bool ShowRegistrationMessage = true;
        public bool ShowCustomUI;

        const string TargetFrameworkVersion = "v4.0";

        public override void Run()
        {
            // A certificate object given by the caller is used as it is; only without one is the
            // file loaded. Both manifests are signed with this certificate, so it is checked for a
            // private key before any file is copied.
            X509Certificate2 cert = CertificateObject;
            if (cert == null)
                cert = new X509Certificate2(CertificateFilePath, CertificatePassword, X509KeyStorageFlags.Exportable);
            if (!cert.HasPrivateKey)
                throw new CryptographicException("The certificate '" + cert.Subject + "' has no private key.");

            string assemblyPath = Path.Combine(SourceDirectory, AssemblyFileName);
            if (!File.Exists(assemblyPath))
                throw new FileNotFoundException("The assembly '" + AssemblyFileName + "' is not found in the project output directory.");
            AssemblyName mainName = AssemblyName.GetAssemblyName(assemblyPath);
            string version = mainName.Version.ToString();
            string versionFolder = Path.Combine("Application Files", DeploymentManifestName + "_" + version.Replace('.', '_'));
            string applicationDirectory = Path.Combine(OutputDirectory, versionFolder);
            // The manifest utilities pick the digest from this framework version: "v4.5" gives
            // SHA256 digests and "v4.0" gives SHA1. The same value is used for hashing and writing
            // both manifests.
            string hashVersion = SHA256Enabled ? "v4.5" : TargetFrameworkVersion;

            // The application manifest: every file of the output folder but the excluded ones.
            ApplicationManifest application = new ApplicationManifest(TargetFrameworkVersion);
            application.AssemblyIdentity = new AssemblyIdentity(AssemblyFileName, version, null, "neutral", Architecture(mainName));
            application.AssemblyIdentity.Type = "win32";
            application.SupportUrl = SupportLocationUrl;
            FileReferenceCollection files = new FileReferenceCollection(application.FileReferences);
            foreach (string file in Directory.GetFiles(SourceDirectory, "*", SearchOption.AllDirectories))
            {
                // Paths are made relative and use backslashes, so they match the exclusion list
                // and AssemblyFileName. For example, "C:\out" and "C:\out\sub/x.dll" give
                // "sub\x.dll".
                string targetPath = file.Substring(SourceDirectory.Length).TrimStart('\\', '/').Replace('/', '\\');
                if (IsExcluded(targetPath))
                    continue;
                string published = Path.Combine(applicationDirectory, targetPath);
                Directory.CreateDirectory(Path.GetDirectoryName(published));
                // Existing files are overwritten, so publishing the same version again replaces
                // its files.
                File.Copy(file, published, true);

                AssemblyName name = null;
                // Native DLLs and non-PE files throw BadImageFormatException and become plain file
                // references. Any other exception from reading the file stops the publication.
                try
                {
                    name = AssemblyName.GetAssemblyName(file);
                }
                catch (BadImageFormatException)
                {
                }
                if (name != null)
                {
                    AssemblyReference reference = new AssemblyReference(published);
                    reference.ReferenceType = AssemblyReferenceType.ManagedAssembly;
                    reference.TargetPath = targetPath;
                    reference.ResolvedPath = published;
                    // An empty culture becomes "neutral". The token is uppercase hex without
                    // dashes, e.g. bytes 01 AB give "01AB", and it is null for an unsigned
                    // assembly.
                    reference.AssemblyIdentity = new AssemblyIdentity(name.Name, name.Version.ToString(), Token(name), string.IsNullOrEmpty(name.CultureName) ? "neutral" : name.CultureName, Architecture(name));
                    application.AssemblyReferences.Add(reference);
                    // If AssemblyFileName was excluded, no reference matches, and the check after
                    // the loop throws.
                    if (Utilities.CompareOBDELIXStrings(targetPath, AssemblyFileName))
                        application.EntryPoint = reference;
                }
                else
                {
                    ManifestFileReference reference = new ManifestFileReference(published);
                    reference.TargetPath = targetPath;
                    reference.ResolvedPath = published;
                    files.Add(new FileReference(reference));
                }
            }
            if (application.EntryPoint == null)
                throw new FileNotFoundException("The assembly '" + AssemblyFileName + "' is excluded from the publication.");

            if (!string.IsNullOrEmpty(ApplicationIconName))
            {
                // The icon is looked for among the copied files, so an excluded icon fails here.
                if (!File.Exists(Path.Combine(applicationDirectory, ApplicationIconName)))
                    throw new FileNotFoundException("The icon file '" + ApplicationIconName + "' is not found in the published files.");
                application.IconFile = ApplicationIconName;
            }

            if (!string.IsNullOrEmpty(COMLibraryList))
            {
                OutputMessageCollection messages = new OutputMessageCollection(application.OutputMessages);
                // Empty items, such as those from ";;" or a trailing ';', are skipped. A library
                // is searched only among the non-assembly files; if several match, the last one is
                // used.
                foreach (string item in COMLibraryList.Split(';'))
                {
                    string library = item.Trim();
                    if (library.Length == 0)
                        continue;
                    FileReference comFile = null;
                    foreach (FileReference file in files)
                        if (Utilities.CompareOBDELIXStrings(file.TargetPath, library))
                            comFile = file;
                    if (comFile == null)
                        throw new FileNotFoundException("The COM library '" + library + "' is not found in the published files.");
                    if (!comFile.ImportComComponent(Path.Combine(applicationDirectory, comFile.TargetPath), messages, library))
                        ThrowOnErrors(messages, "The COM library '" + library + "' can't be registered.");
                }
            }

            // Hashes and sizes are taken from the copies in the version folder, so this must
            // follow all copying. Errors are thrown before anything is written.
            application.ResolveFiles(new string[] { applicationDirectory });
            application.UpdateFileInfo(hashVersion);
            ThrowOnErrors(new OutputMessageCollection(application.OutputMessages), "The application manifest can't be generated.");
            string applicationManifestPath = Path.Combine(applicationDirectory, AssemblyFileName + ".manifest");
            ManifestWriter.WriteManifest(application, applicationManifestPath, hashVersion);
            // The application manifest is signed before the deployment manifest is built. The
            // deployment manifest's reference and identity are then read from the signed file.
            SignManifest(cert, applicationManifestPath);

            // The deployment manifest points at the signed application manifest.
            DeployManifest deployment = new DeployManifest();
            string deploymentFileName = DeploymentManifestName + ".application";
            deployment.AssemblyIdentity = new AssemblyIdentity(deploymentFileName, version, null, "neutral", Architecture(mainName));
            deployment.Install = true;
            deployment.DeploymentUrl = ProviderUrl;
            // An empty value is stored as null, so no minimum version is written.
            deployment.MinimumRequiredVersion = string.IsNullOrEmpty(MinimumRequiredVersion) ? null : MinimumRequiredVersion;
            deployment.SupportUrl = SupportLocationUrl;
            deployment.Product = string.IsNullOrEmpty(ApplicationManifestName) ? DeploymentManifestName : ApplicationManifestName;
            deployment.Publisher = cert.GetNameInfo(X509NameType.SimpleName, false);
            deployment.CompatibleFrameworks.Add(new CompatibleFramework() { Version = "4.0", SupportedRuntime = "4.0.30319", Profile = "Full" });
            AssemblyReference manifestReference = new AssemblyReference(applicationManifestPath);
            manifestReference.ReferenceType = AssemblyReferenceType.ClickOnceManifest;
            // This path is relative to OutputDirectory, where the deployment manifest is resolved,
            // e.g. "Application Files\AddIn_1_2_3_4\AddIn.dll.manifest".
            manifestReference.TargetPath = Path.Combine(versionFolder, AssemblyFileName + ".manifest").Replace('/', '\\');
            manifestReference.ResolvedPath = applicationManifestPath;
            manifestReference.AssemblyIdentity = AssemblyIdentity.FromManifest(applicationManifestPath);
            deployment.AssemblyReferences.Add(manifestReference);
            deployment.EntryPoint = manifestReference;
            deployment.ResolveFiles(new string[] { OutputDirectory });
            deployment.UpdateFileInfo(hashVersion);
            ThrowOnErrors(new OutputMessageCollection(deployment.OutputMessages), "The deployment manifest can't be generated.");
            string deploymentManifestPath = Path.Combine(OutputDirectory, deploymentFileName);
            ManifestWriter.WriteManifest(deployment, deploymentManifestPath, hashVersion);
            SignManifest(cert, deploymentManifestPath);

            // setup.exe is built last because it refers to the finished deployment manifest.
            if (CreateSetupExe)
                BuildSetup(deploymentFileName, DeploymentManifestName, OutputDirectory, SupportLocationUrl);
        }

        bool IsExcluded(string targetPath)
        {
            foreach (string excluded in ExcludeFilesList)
                if (Utilities.CompareOBDELIXStrings(excluded.Replace('/', '\\'), targetPath))
                    return true;
            return false;
        }

        /// <summary>
        /// Signs a manifest in place with the certificate, SHA256 when it is enabled and SHA1
        /// otherwise, timestamped by the matching server when one is given.
        /// </summary>
        void SignManifest(X509Certificate2 cert, string path)
        {
            // The SHA256 timestamp server is used only when SHA256 is enabled and its URL is set.
            // Otherwise TimestampUrl is used, and if that is empty the signature gets no
            // timestamp.
            string timestamp = SHA256Enabled && !string.IsNullOrEmpty(TimestampSHA256Url) ? TimestampSHA256Url : TimestampUrl;
            Uri timestampUri = string.IsNullOrEmpty(timestamp) ? null : new Uri(timestamp);
            // Off Windows the stub signer is used, and it is told the digest explicitly.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SecurityUtilities.SignFile(cert, timestampUri, path);
            else
                Stubs.ManifestSigner.SignFile(cert, timestampUri, path, SHA256Enabled);
        }

        static void ThrowOnErrors(OutputMessageCollection messages, string text)
        {
            // Warnings alone never throw. The error texts are appended to the message.
            if (messages.ErrorCount == 0)
                return;
            foreach (OutputMessage message in messages)
                if (message.Type == OutputMessageType.Error)
                    text += " " + message.Text;
            throw new ApplicationException(text);
        }

        static string Architecture(AssemblyName name)
        {
            switch (name.ProcessorArchitecture)
            {
                case ProcessorArchitecture.X86: return "x86";
                case ProcessorArchitecture.Amd64: return "amd64";
                case ProcessorArchitecture.IA64: return "ia64";
                // Every architecture other than x86, amd64 and ia64, including None and MSIL, is
                // written as "msil".
                default: return "msil";
            }
        }

        static string Token(AssemblyName name)
        {
            byte[] token = name.GetPublicKeyToken();
            if ((token == null) || (token.Length == 0))
                return null;
            return BitConverter.ToString(token).Replace("-", string.Empty);
        }
    }
}
