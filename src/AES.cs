/*
 * Turns a UTF-8 key string into a CBC/PKCS7 Aes object, which the byte overloads use to encrypt or
 * decrypt the first len bytes in one call; the string overloads wrap these with UTF-8 and base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

// AES-256 (CBC, PKCS7) with a 32-byte key; the IV is the key's first 16 bytes. String forms take
// and give base64. A string that does not decrypt gives string.Empty.
public static class AES
{
	static Aes Create(string key)
	{
		byte[] keyBytes = Encoding.UTF8.GetBytes(key);
		// The byte count is checked, not the character count, so a 32-character key with non-ASCII
		// characters is rejected.
		if (keyBytes.Length != 32)
			throw new ArgumentException("AES key must be 32 bytes");

		Aes aes = Aes.Create();
		aes.Mode = CipherMode.CBC;
		aes.Padding = PaddingMode.PKCS7;
		aes.Key = keyBytes;
		aes.IV = new ArraySegment<byte>(keyBytes, 0, 16).ToArray();
		return aes;
	}

	public static byte[] AESEncrypt256(byte[] data, int len, string key)
	{
		using (Aes aes = Create(key))
		using (ICryptoTransform enc = aes.CreateEncryptor())
		{
			// PKCS7 always adds padding: 20 bytes give 32, and 16 bytes give 32.
			return enc.TransformFinalBlock(data, 0, len);
		}
	}

	public static byte[] AESDecrypt256(byte[] data, int len, string key)
	{
		using (Aes aes = Create(key))
		using (ICryptoTransform dec = aes.CreateDecryptor())
		{
			return dec.TransformFinalBlock(data, 0, len);
		}
	}

	public static string AESEncrypt256(string input, string key)
	{
		byte[] data = Encoding.UTF8.GetBytes(input ?? string.Empty);
		return Convert.ToBase64String(AESEncrypt256(data, data.Length, key));
	}

	public static string AESDecrypt256(string input, string key)
	{
		try
		{
			// Bad base64 or a failed decryption gives an empty string, but a key of the wrong
			// length still throws.
			byte[] data = Convert.FromBase64String(input);
			return Encoding.UTF8.GetString(AESDecrypt256(data, data.Length, key));
		}
		catch (FormatException)
		{
			return string.Empty;
		}
		catch (CryptographicException)
		{
			return string.Empty;
		}
	}
}
