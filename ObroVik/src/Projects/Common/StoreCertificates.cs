using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Finds signing certificates in the current user's My and Root stores, by hash or by the
	/// description that the publish dialog writes ("Issued To: name; Expiration Date: date").
	/// The publish dialog's and the command-line publisher's lookups are these.
	/// A store that does not exist holds no certificates.
	/// </summary>
	internal static class StoreCertificates
	{
		/// <summary>
		/// Reads the name (after "Issued By:" or "Issued To:") and the expiration date (after
		/// "Expiration Date:") from a ';'-separated description. True when a name was found.
		/// </summary>
		public static bool ExtractCertificateIssuer(String certDescription, out String issuer, out String expirationDate)
		{
			issuer = String.Empty;
			expirationDate = String.Empty;
			String[] certParts = certDescription.Split(new Char[] { ';' });
			String trimPart;
			foreach (String p in certParts) {
				trimPart = p.Trim();
				if (trimPart.StartsWith("Issued By:", StringComparison.OrdinalIgnoreCase) || trimPart.StartsWith("Issued To:", StringComparison.OrdinalIgnoreCase)) {
					issuer = trimPart.Substring(10).Trim();
				}
				else if (trimPart.StartsWith("Expiration Date:", StringComparison.OrdinalIgnoreCase)) {
					expirationDate = trimPart.Substring(16).Trim();
				}
			}
			return !String.IsNullOrEmpty(issuer);
		}

		/// <summary>
		/// Looks in the current user's My store first, then Root. A certificate with no extensions
		/// is always a candidate. One with extensions must allow digital signature, carry the
		/// code-signing usage or the Authority Key Identifier. It matches when its friendly name (or CN, if there is none) and its
		/// expiration string both equal the description, ignoring case. Returns null without
		/// opening a store when the description has no issuer. When nothing matches, storeName is
		/// left as Root.
		/// </summary>
		public static X509Certificate2 GetCertificateByDescription(String certDescription, out StoreName storeName) {
			storeName = StoreName.My;
			X509Certificate2 result = null;
			X509KeyUsageExtension keyUsage;
			X509EnhancedKeyUsageExtension enhancedUsage;
			String issuer = String.Empty;
			String expirationDate = String.Empty;
			X509Certificate2Collection filteredCerts = new X509Certificate2Collection();
			if (!ExtractCertificateIssuer(certDescription, out issuer, out expirationDate))
				return null;
			X509Store store = null;
			do {
				try {
					store = new X509Store(storeName, StoreLocation.CurrentUser);
					store.Open(OpenFlags.OpenExistingOnly);
					X509Certificate2Collection certs = store.Certificates;
					foreach (X509Certificate2 c in certs) {
						bool keepCert = true;
						if (c.Extensions.Count > 0) {
							keepCert = false;
							foreach (X509Extension ext in c.Extensions) {
								if (ext is X509KeyUsageExtension) {
									keyUsage = ext as X509KeyUsageExtension;
									if ((keyUsage.KeyUsages & X509KeyUsageFlags.DigitalSignature) > 0)
										keepCert = true;
								}
								else if (ext is X509EnhancedKeyUsageExtension) {
									enhancedUsage = ext as X509EnhancedKeyUsageExtension;
									foreach (Oid usage in enhancedUsage.EnhancedKeyUsages) {
										if ((usage.FriendlyName == "Code Signing") || (usage.Value == "1.3.6.1.5.5.7.3.3"))
											keepCert = true;
									}
								}
								// The Authority Key Identifier (2.5.29.35), as the publish dialog's store
								// selection takes it, so that the certificate chosen there is found.
								else if (ext.Oid.Value == "2.5.29.35") {
									keepCert = true;
								}
								if (keepCert)
									break;
							}
						}
						if (keepCert)
							filteredCerts.Add(c);
					}
					if (filteredCerts.Count > 0) {
						foreach (X509Certificate2 c in filteredCerts) {
							string certName = c.FriendlyName;
							if (String.IsNullOrEmpty(certName)) {
								String[] fullCertName = c.Subject.Split(new Char[] { ',' });
								if (fullCertName.Length > 0) {
									foreach (String s in fullCertName) {
										String st = s.Trim();
										if (st.StartsWith("CN=")) {
											certName = st.Replace("CN=", String.Empty).Trim();
											break;
										}
									}
								}
							}
							if (!String.IsNullOrEmpty(certName)) {
								if ((certName.Equals(issuer, StringComparison.OrdinalIgnoreCase)) && (c.GetExpirationDateString().Equals(expirationDate, StringComparison.OrdinalIgnoreCase))) {
									result = new X509Certificate2(c);
									break;
								}
							}
						}
					}
				}
				catch (CryptographicException) {
				}
				finally {
					if (store != null)
						store.Close();
				}
				if (storeName == StoreName.Root)
					break;
				if (result == null)
					storeName = StoreName.Root;
			} while (result == null);
			return result;
		}

		/// <summary>
		/// The hash is compared ignoring case, so upper- and lower-case hex both match. My is
		/// searched before Root. storeName is Root only when the match came from Root. A null or
		/// empty hash returns null and leaves storeName as My.
		/// </summary>
		public static X509Certificate2 GetCertificateByHash(String certHash, out StoreName storeName) {
			storeName = StoreName.My;
			X509Certificate2 result = null;
			if (!String.IsNullOrEmpty(certHash)) {
				X509Store store = null;
				try {
					store = new X509Store(storeName, StoreLocation.CurrentUser);
					store.Open(OpenFlags.OpenExistingOnly);
					foreach (X509Certificate2 c in store.Certificates) {
						String s = c.GetCertHashString();
						if (certHash.Equals(s, StringComparison.OrdinalIgnoreCase)) {
							result = new X509Certificate2(c);
							break;
						}
					}
				}
				catch (CryptographicException) {
				}
				finally {
					if (store != null) {
						store.Close();
						store = null;
					}
				}
				if (result == null) {
					try {
						store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
						store.Open(OpenFlags.OpenExistingOnly);
						foreach (X509Certificate2 c in store.Certificates) {
							String s = c.GetCertHashString();
							if (certHash.Equals(s, StringComparison.OrdinalIgnoreCase)) {
								result = new X509Certificate2(c);
								storeName = StoreName.Root;
								break;
							}
						}
					}
					catch (CryptographicException) {
					}
					finally {
						if (store != null)  store.Close();
					}
				}
			}
			return result;
		}
	}
}
