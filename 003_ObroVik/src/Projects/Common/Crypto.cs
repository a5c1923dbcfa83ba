using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// Hashing and the symmetric encryption of the secrets that the product keeps in its option
	/// files (the certificate password of a .sign file).
	/// </summary>
	internal class Crypto
	{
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
