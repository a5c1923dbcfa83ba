// Stand-in for the manifest signing of ManifestUtilities (SecurityUtilities.SignFile), which
// needs the Windows CryptoAPI key containers and fails under Mono. It signs a ClickOnce
// application or deployment manifest in place with a managed enveloped XML digital signature
// (System.Security.Cryptography.Xml): the manifest's own assemblyIdentity gets the public key
// token of the signing key, a publisherIdentity element names the certificate's subject, and a
// Signature element (RSA-SHA256 or RSA-SHA1, with the key and the certificate) covers the whole
// document. It does not reach timestamp servers: the signature carries no timestamp.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Stubs
{
	public static class ManifestSigner
	{
		const string AsmV1 = "urn:schemas-microsoft-com:asm.v1";
		const string AsmV2 = "urn:schemas-microsoft-com:asm.v2";

		public static void SignFile(X509Certificate2 cert, Uri timestampUrl, string path, bool sha256)
		{
			RSA key = cert.GetRSAPrivateKey();
			if (key == null)
				throw new CryptographicException("The certificate '" + cert.Subject + "' has no RSA private key.");

			XmlDocument manifest = new XmlDocument();
			manifest.PreserveWhitespace = true;
			manifest.Load(path);
			XmlElement root = manifest.DocumentElement;
			XmlNamespaceManager ns = new XmlNamespaceManager(manifest.NameTable);
			ns.AddNamespace("asmv1", AsmV1);
			ns.AddNamespace("asmv2", AsmV2);
			ns.AddNamespace("dsig", SignedXml.XmlDsigNamespaceUrl);

			foreach (XmlNode old in root.SelectNodes("asmv2:publisherIdentity|dsig:Signature", ns))
				root.RemoveChild(old);

			XmlElement identity = (XmlElement)root.SelectSingleNode("asmv1:assemblyIdentity", ns);
			if (identity != null)
				identity.SetAttribute("publicKeyToken", PublicKeyToken(key));

			XmlElement publisher = manifest.CreateElement("publisherIdentity", AsmV2);
			publisher.SetAttribute("name", cert.SubjectName.Name);
			publisher.SetAttribute("issuerKeyHash", IssuerKeyHash(cert));
			root.AppendChild(publisher);

			SignedXml signed = new SignedXml(manifest);
			signed.SigningKey = key;
			signed.Signature.Id = "StrongNameSignature";
			signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
			signed.SignedInfo.SignatureMethod = sha256 ? "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256" : SignedXml.XmlDsigRSASHA1Url;
			Reference whole = new Reference("");
			whole.DigestMethod = sha256 ? "http://www.w3.org/2001/04/xmlenc#sha256" : SignedXml.XmlDsigSHA1Url;
			whole.AddTransform(new XmlDsigEnvelopedSignatureTransform());
			whole.AddTransform(new XmlDsigExcC14NTransform());
			signed.AddReference(whole);
			signed.KeyInfo = new KeyInfo();
			signed.KeyInfo.AddClause(new RSAKeyValue(RSA.Create(key.ExportParameters(false))));
			signed.KeyInfo.AddClause(new KeyInfoX509Data(cert));
			signed.ComputeSignature();
			root.AppendChild(manifest.ImportNode(signed.GetXml(), true));
			manifest.Save(path);
		}

		// The strong-name token: the last 8 bytes, reversed, of the SHA1 of the public key blob.
		static string PublicKeyToken(RSA key)
		{
			RSAParameters p = key.ExportParameters(false);
			byte[] blob = new byte[12 + 20 + p.Modulus.Length];
			byte[] header = { 0x00, 0x24, 0x00, 0x00, 0x04, 0x80, 0x00, 0x00 };
			Array.Copy(header, blob, 8);
			BitConverter.GetBytes(20 + p.Modulus.Length).CopyTo(blob, 8);
			byte[] rsaHeader = { 0x06, 0x02, 0x00, 0x00, 0x00, 0x24, 0x00, 0x00, 0x52, 0x53, 0x41, 0x31 };
			Array.Copy(rsaHeader, 0, blob, 12, 12);
			BitConverter.GetBytes(p.Modulus.Length * 8).CopyTo(blob, 24);
			byte[] exponent = new byte[4];
			for (int i = 0; i < p.Exponent.Length; i++)
				exponent[i] = p.Exponent[p.Exponent.Length - 1 - i];
			exponent.CopyTo(blob, 28);
			for (int i = 0; i < p.Modulus.Length; i++)
				blob[32 + i] = p.Modulus[p.Modulus.Length - 1 - i];
			byte[] hash;
			using (SHA1 sha1 = SHA1.Create())
				hash = sha1.ComputeHash(blob);
			char[] token = new char[16];
			for (int i = 0; i < 8; i++)
			{
				string b = hash[hash.Length - 1 - i].ToString("x2");
				token[2 * i] = b[0];
				token[2 * i + 1] = b[1];
			}
			return new string(token);
		}

		// The SHA1 of the certificate's public key, as ClickOnce names the publisher's issuer.
		static string IssuerKeyHash(X509Certificate2 cert)
		{
			using (SHA1 sha1 = SHA1.Create())
				return BitConverter.ToString(sha1.ComputeHash(cert.GetPublicKey())).Replace("-", string.Empty).ToLowerInvariant();
		}
	}
}
