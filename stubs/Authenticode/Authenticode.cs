// Stand-in for Windows' Authenticode signing of files (mssign32's SignerSignEx, as signtool
// uses it): it hands on to Debian's osslsigncode, which signs PE files and MSI databases. The
// certificate and its private key are given to it as PEM files in a temporary folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Stubs.Authenticode
{
	public static class Authenticode
	{
		/// <summary>
		/// Signs the file in place with the certificate, the file digest made with the hash
		/// algorithm ("sha1" or "sha256"); nested adds the signature beside one that is there.
		/// A timestamp server, when given, countersigns (RFC 3161 for SHA-256).
		/// </summary>
		public static void Sign(X509Certificate2 cert, string path, string hashAlgorithm, string timestampUrl, bool nested)
		{
			string dir = Path.Combine(Path.GetTempPath(), "authenticode-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string certPem = Path.Combine(dir, "cert.pem"), keyPem = Path.Combine(dir, "key.pem"), signed = Path.Combine(dir, "signed" + Path.GetExtension(path));
				File.WriteAllText(certPem, "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(cert.RawData, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
				using (StreamWriter writer = new StreamWriter(keyPem))
					new PemWriter(writer).WriteObject(DotNetUtilities.GetRsaKeyPair((RSA)cert.PrivateKey).Private);
				string arguments = "sign -certs \"" + certPem + "\" -key \"" + keyPem + "\" -h " + hashAlgorithm + (nested ? " -nest" : "");
				if (!String.IsNullOrEmpty(timestampUrl))
					arguments += (hashAlgorithm == "sha1" ? " -t \"" : " -ts \"") + timestampUrl + "\"";
				Run(arguments + " -in \"" + path + "\" -out \"" + signed + "\"");
				File.Copy(signed, path, true);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		static void Run(string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("osslsigncode", arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process process = Process.Start(info))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new CryptographicException("osslsigncode " + arguments + ": " + output.Result + error);
			}
		}
	}
}
