using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ObroVik.Projects.Common
{
	/// <summary>The symmetric algorithms that a Crypto instance can use.</summary>
	internal enum SymmProvEnum { DES, RC2, Rijndael, TripleDES }

	/// <summary>
	/// Hashing and the symmetric encryption of the secrets that the product keeps in its option
	/// files (the certificate password of a .sign file, the FTP password of a .publish file).
	/// </summary>
	internal class Crypto : IDisposable
	{
		private SymmetricAlgorithm algorithm;

		public Crypto(SymmProvEnum provider)
		{
			switch (provider)
			{
				case SymmProvEnum.DES: algorithm = DES.Create(); break;
				case SymmProvEnum.RC2: algorithm = RC2.Create(); break;
				case SymmProvEnum.TripleDES: algorithm = TripleDES.Create(); break;
				default: algorithm = Rijndael.Create(); break;
			}
		}

		/// <summary>Encrypts the text with a key and vector taken from the SHA-512 hash of key; Base64 out.</summary>
		public string Encrypting(string text, string key)
		{
			SetKey(key);
			using (ICryptoTransform transform = algorithm.CreateEncryptor())
			{
				byte[] data = Encoding.UTF8.GetBytes(text ?? String.Empty);
				return Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
			}
		}

		public string Decrypting(string text, string key)
		{
			SetKey(key);
			using (ICryptoTransform transform = algorithm.CreateDecryptor())
			{
				byte[] data = Convert.FromBase64String(text);
				return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
			}
		}

		private void SetKey(string key)
		{
			byte[] hash;
			using (SHA512 sha = SHA512.Create())
				hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? String.Empty));
			byte[] k = new byte[algorithm.LegalKeySizes[0].MaxSize / 8];
			byte[] iv = new byte[algorithm.BlockSize / 8];
			Array.Copy(hash, k, Math.Min(k.Length, hash.Length));
			Array.Copy(hash, hash.Length - iv.Length, iv, 0, iv.Length);
			algorithm.Key = k;
			algorithm.IV = iv;
		}

		public void Dispose()
		{
			if (algorithm != null)
				algorithm.Dispose();
			algorithm = null;
		}

		/// <summary>The MD5 hash of a file's content, as upper-case hex.</summary>
		public static string GetMD5FileHash(string path)
		{
			using (MD5 md5 = MD5.Create())
			using (FileStream stream = File.OpenRead(path))
				return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", String.Empty);
		}

		private static byte[] salt = Encoding.UTF8.GetBytes("ObroVik");

		/// <summary>Sets the salt from which Encrypt and Decrypt derive their key and vector.</summary>
		public static void Initialize(string seed)
		{
			salt = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(seed ?? String.Empty));
		}

		/// <summary>The SHA1 hash of the text, as Base64 or as upper-case hex.</summary>
		public static string GetSHA1HashData(string data, bool base64)
		{
			byte[] hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(data ?? String.Empty));
			return base64 ? Convert.ToBase64String(hash) : BitConverter.ToString(hash).Replace("-", String.Empty);
		}

		public static string Encrypt(string text, string key)
		{
			if (String.IsNullOrEmpty(text))
				return String.Empty;
			using (SymmetricAlgorithm algorithm = CreateAlgorithm(key))
			using (ICryptoTransform transform = algorithm.CreateEncryptor())
			{
				byte[] data = Encoding.UTF8.GetBytes(text);
				return Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
			}
		}

		public static string Decrypt(string text, string key)
		{
			if (String.IsNullOrEmpty(text))
				return String.Empty;
			using (SymmetricAlgorithm algorithm = CreateAlgorithm(key))
			using (ICryptoTransform transform = algorithm.CreateDecryptor())
			{
				byte[] data = Convert.FromBase64String(text);
				return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
			}
		}

		private static SymmetricAlgorithm CreateAlgorithm(string key)
		{
			Rijndael algorithm = Rijndael.Create();
			using (Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(key ?? String.Empty, salt, 1000))
			{
				algorithm.Key = derived.GetBytes(32);
				algorithm.IV = derived.GetBytes(16);
			}
			return algorithm;
		}
	}
}
