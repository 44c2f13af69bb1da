// Stand-in for SimpleAES (community helper): AES-CBC with a key from SHA-256 of the password, a random IV in front and an HMAC-SHA256 tag behind, so a wrong password or changed data always throws CryptographicException.
using System.Security.Cryptography;
using System.Text;

public static class SimpleAES
{
	private const int IvSize = 16;
	private const int TagSize = 32;

	public static byte[] Encrypt(byte[] data, string password)
	{
		byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
		using (Aes aes = Aes.Create())
		{
			aes.Key = key;
			byte[] iv = RandomNumberGenerator.GetBytes(IvSize);
			byte[] cipher = aes.EncryptCbc(data, iv);
			byte[] result = new byte[IvSize + cipher.Length + TagSize];
			iv.CopyTo(result, 0);
			cipher.CopyTo(result, IvSize);
			// The HMAC key is the hash of the AES key, so the two keys differ.
			byte[] tag = HMACSHA256.HashData(SHA256.HashData(key), new System.ReadOnlySpan<byte>(result, 0, IvSize + cipher.Length));
			tag.CopyTo(result, IvSize + cipher.Length);
			return result;
		}
	}

	public static byte[] Decrypt(byte[] data, string password)
	{
		if (data == null || data.Length < IvSize + 16 + TagSize)
		{
			throw new CryptographicException("SimpleAES: data too short");
		}
		byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
		int signedLength = data.Length - TagSize;
		byte[] tag = HMACSHA256.HashData(SHA256.HashData(key), new System.ReadOnlySpan<byte>(data, 0, signedLength));
		if (!CryptographicOperations.FixedTimeEquals(tag, new System.ReadOnlySpan<byte>(data, signedLength, TagSize)))
		{
			throw new CryptographicException("SimpleAES: wrong password or changed data");
		}
		using (Aes aes = Aes.Create())
		{
			aes.Key = key;
			return aes.DecryptCbc(new System.ReadOnlySpan<byte>(data, IvSize, signedLength - IvSize), new System.ReadOnlySpan<byte>(data, 0, IvSize));
		}
	}
}
