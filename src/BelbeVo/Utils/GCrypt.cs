using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BelbeVo.Utils
{
	/// <summary>
	/// Encrypts the stored settings: AES with a key and IV derived from the passphrase and salt
	/// (PBKDF2), text in UTF-8, cipher text in Base64.
	/// </summary>
	public class GCrypt
	{
		private byte[] key;
		private byte[] iv;

		public GCrypt(string passphrase, string salt)
		{
			Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(passphrase, Encoding.UTF8.GetBytes(salt), 1000);
			key = derive.GetBytes(32);
			iv = derive.GetBytes(16);
		}

		public string Encrypt(string plain)
		{
			if (plain == null)
			{
				throw new ArgumentNullException("plain");
			}
			using (Aes aes = Aes.Create())
			using (ICryptoTransform t = aes.CreateEncryptor(key, iv))
			{
				byte[] data = Encoding.UTF8.GetBytes(plain);
				return Convert.ToBase64String(t.TransformFinalBlock(data, 0, data.Length));
			}
		}

		/// <summary>
		/// Returns null for null and for what is not a value this class encrypted.
		/// </summary>
		public string Decrypt(string cipher)
		{
			if (cipher == null)
			{
				return null;
			}
			try
			{
				using (Aes aes = Aes.Create())
				using (ICryptoTransform t = aes.CreateDecryptor(key, iv))
				{
					byte[] data = Convert.FromBase64String(cipher);
					return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
				}
			}
			catch (FormatException)
			{
				return null;
			}
			catch (CryptographicException)
			{
				return null;
			}
		}
	}
}
