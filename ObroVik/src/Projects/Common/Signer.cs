using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace ObroVik.Projects.Common
{
	/// <summary>Finds, checks and makes the certificates that the product signs with.</summary>
	internal static class Signer
	{
		/// <summary>
		/// Signs an XML file in place with an enveloped XML signature (RSA-SHA256) that carries the
		/// certificate; an earlier signature is replaced.
		/// </summary>
		public static void SignXMLFile(X509Certificate2 cert, string path)
		{
			RemoveSignatureFromXMLFile(path);
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.Load(path);
			SignedXml signed = new SignedXml(doc);
			signed.SigningKey = cert.PrivateKey;
			signed.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
			Reference reference = new Reference(String.Empty);
			reference.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
			reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
			signed.AddReference(reference);
			KeyInfo keyInfo = new KeyInfo();
			keyInfo.AddClause(new KeyInfoX509Data(cert));
			signed.KeyInfo = keyInfo;
			signed.ComputeSignature();
			doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
			doc.Save(path);
		}

		/// <summary>Removes the XML signatures from the root of an XML file.</summary>
		public static void RemoveSignatureFromXMLFile(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.Load(path);
			XmlNodeList signatures = doc.DocumentElement.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
			if (signatures.Count == 0)
				return;
			for (int i = signatures.Count - 1; i >= 0; i--)
				signatures[i].ParentNode.RemoveChild(signatures[i]);
			doc.Save(path);
		}

		/// <summary>
		/// Authenticode-signs a PE file or an MSI database in place: with SHA-1 (also when neither
		/// is chosen), with SHA-256, or with both (the SHA-256 signature nested beside the SHA-1
		/// one), each countersigned by its timestamp server when one is given. The signing itself
		/// is the stand-in Stubs.Authenticode's (Windows' mssign32 is not here).
		/// </summary>
		public static void SignBinaryFile(X509Certificate2 cert, string path, bool sha1, bool sha256, string timestampUrl, string timestampUrlSHA256)
		{
			if (sha1 || !sha256)
				Stubs.Authenticode.Authenticode.Sign(cert, path, "sha1", timestampUrl, false);
			if (sha256)
				Stubs.Authenticode.Authenticode.Sign(cert, path, "sha256", timestampUrlSHA256, sha1);
		}

		/// <summary>Stores the MD5 hash of the XML file in the program, as its RCDATA resource HASH.</summary>
		public static void SaveHash(string xmlPath, string exePath, string resourceName)
		{
			SaveData(exePath, "HASH", Crypto.GetMD5FileHash(xmlPath));
		}

		/// <summary>Stores the component id of the add-in in the program, as its RCDATA resource COMPONENTID.</summary>
		public static void SaveComponentRef(string exePath, string resourceName, string componentId)
		{
			SaveData(exePath, "COMPONENTID", componentId);
		}

		private static void SaveData(string exePath, string name, string text)
		{
			GenericResource resource = new GenericResource(new ResourceId(10u), new ResourceId(name), ResourceUtil.NEUTRALLANGID);
			resource.Data = System.Text.Encoding.Unicode.GetBytes(text ?? String.Empty);
			resource.SaveTo(exePath);
		}

		private const string CodeSigningOid = "1.3.6.1.5.5.7.3.3";

		public static X509Certificate2 GetCertificateByHash(string certHash, out StoreName storeName)
		{
			return StoreCertificates.GetCertificateByHash(certHash, out storeName);
		}

		/// <summary>
		/// A certificate can sign code when it has no usage restriction, when its key usage allows
		/// digital signatures, or when its enhanced key usage names code signing.
		/// </summary>
		public static bool CanSignWith(X509Certificate2 cert)
		{
			if (cert == null)
				return false;
			bool restricted = false;
			foreach (System.Security.Cryptography.X509Certificates.X509Extension ext in cert.Extensions)
			{
				X509KeyUsageExtension keyUsage = ext as X509KeyUsageExtension;
				if (keyUsage != null)
				{
					if ((keyUsage.KeyUsages & X509KeyUsageFlags.DigitalSignature) != 0)
						return true;
					restricted = true;
				}
				X509EnhancedKeyUsageExtension enhancedUsage = ext as X509EnhancedKeyUsageExtension;
				if (enhancedUsage != null)
				{
					foreach (System.Security.Cryptography.Oid usage in enhancedUsage.EnhancedKeyUsages)
						if (usage.Value == CodeSigningOid)
							return true;
					restricted = true;
				}
			}
			return !restricted;
		}

		public static bool HasPrivateKey(X509Certificate2 cert)
		{
			return cert != null && cert.HasPrivateKey;
		}

		/// <summary>
		/// Makes a self-signed code-signing certificate (RSA 2048, SHA256, valid from yesterday to
		/// 2039-01-02) for the given X.500 name and saves it with its private key as a PFX file,
		/// protected by the password (none when it is null).
		/// </summary>
		public static void CreateSelfSignCertificatePfx(string x500, string password, string pfxPath)
		{
			SecureRandom random = new SecureRandom();
			RsaKeyPairGenerator keyGenerator = new RsaKeyPairGenerator();
			keyGenerator.Init(new KeyGenerationParameters(random, 2048));
			AsymmetricCipherKeyPair keys = keyGenerator.GenerateKeyPair();

			X509Name name = new X509Name(x500);
			Org.BouncyCastle.X509.X509V3CertificateGenerator generator = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
			generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
			generator.SetIssuerDN(name);
			generator.SetSubjectDN(name);
			generator.SetNotBefore(DateTime.UtcNow.Date.AddDays(-1));
			generator.SetNotAfter(new DateTime(2039, 1, 2, 0, 0, 0, DateTimeKind.Utc));
			generator.SetPublicKey(keys.Public);
			generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_codeSigning));
			Org.BouncyCastle.X509.X509Certificate cert = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random));

			Pkcs12Store store = new Pkcs12StoreBuilder().Build();
			string alias = name.ToString();
			store.SetKeyEntry(alias, new AsymmetricKeyEntry(keys.Private), new X509CertificateEntry[] { new X509CertificateEntry(cert) });
			using (FileStream stream = new FileStream(pfxPath, FileMode.Create))
				store.Save(stream, (password ?? String.Empty).ToCharArray(), random);
		}
	}
}
