/*
 * Encrypts objects to a stream and reads them back. The stored layout is a 16-byte salt, a 16-byte
 * IV, then the AES-CBC/PKCS7 ciphertext of the BinaryFormatter serialisation. The key is derived
 * from the passphrase and the salt with PBKDF2 at 1000 iterations, so Decrypt must read the salt
 * and IV in the same order and use the same passphrase.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

public static class Cipher
{
	private const int Keysize = 128;
	/// <summary>
	/// 16 bytes serves as the salt length, the IV length and the derived key length (AES-128).
	/// </summary>
	private const int KeysizeInByte = Keysize / 8;
	private const int DerivationIterations = 1000;

	public static void Encrypt(object t, string passPhrase, Stream outStream)
	{
		byte[] entropy = GenerateRandomEntropy();
		byte[] iv = GenerateRandomEntropy();
		var key = new Rfc2898DeriveBytes(passPhrase, entropy, DerivationIterations);
		byte[] keyBytes = key.GetBytes(KeysizeInByte);

		using (var crypto = new RijndaelManaged())
		{
			crypto.Mode = CipherMode.CBC;
			crypto.Padding = PaddingMode.PKCS7;

			using (ICryptoTransform encryptor = crypto.CreateEncryptor(keyBytes, iv))
			{
				// Salt and IV go out in plain form ahead of the ciphertext, because Decrypt needs
				// them before it can derive the key.
				outStream.Write(entropy, 0, entropy.Length);
				outStream.Write(iv, 0, iv.Length);

				using (var cryptoStream = new CryptoStream(outStream, encryptor, CryptoStreamMode.Write))
				{
					var formatter = new BinaryFormatter();
					formatter.Serialize(cryptoStream, t);
					// Writes the last padded block before the length is fixed; calling SetLength
					// earlier would cut off the final block.
					cryptoStream.FlushFinalBlock();
					// Cuts off any bytes left over from a longer earlier file, since the stream
					// may be an overwrite of existing data.
					outStream.SetLength(outStream.Position);
				}
			}
		}
	}

	public static object Decrypt(Stream inStream, string passPhrase)
	{
		var entropy = new byte[KeysizeInByte];
		var iv = new byte[KeysizeInByte];
		inStream.Read(entropy, 0, KeysizeInByte);
		inStream.Read(iv, 0, KeysizeInByte);

		var key = new Rfc2898DeriveBytes(passPhrase, entropy, DerivationIterations);
		byte[] keyBytes = key.GetBytes(KeysizeInByte);

		using (var crypto = new RijndaelManaged())
		{
			crypto.Mode = CipherMode.CBC;
			crypto.Padding = PaddingMode.PKCS7;

			using (ICryptoTransform decryptor = crypto.CreateDecryptor(keyBytes, iv))
			{
				using (var cryptoStream = new CryptoStream(inStream, decryptor, CryptoStreamMode.Read))
				{
					var formatter = new BinaryFormatter();
					return formatter.Deserialize(cryptoStream);
				}
			}
		}
	}

	public static byte[] GenerateRandomEntropy()
	{
		// Fresh random bytes from the OS crypto generator serve for each salt, IV and generated
		// password.
		var randomBytes = new byte[KeysizeInByte];
		using (var rng = new RNGCryptoServiceProvider())
		{
			rng.GetBytes(randomBytes);
		}
		return randomBytes;
	}
}
