using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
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
