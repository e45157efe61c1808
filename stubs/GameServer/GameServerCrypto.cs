// Stand-in for the game server: session tokens, their DES key (as Remote.K computes it) and the client's DES scheme.
using System;
using System.Security.Cryptography;
using System.Text;

public static class GameServerCrypto
{
	/// <summary>Remote.IV; newGame also uses it as the key.</summary>
	public static readonly byte[] IV = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

	private static readonly Encoding StrictUtf8 = new UTF8Encoding(false, true);

	/// <summary>Random lowercase hex of the given length (even).</summary>
	public static string RandomHex(int length) => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(length / 2));

	/// <summary>A new session token: 56 hex characters whose key DES accepts (not weak or semi-weak).</summary>
	public static string NewSession()
	{
		string session;
		do session = RandomHex(56); while (DES.IsWeakKey(K(session)) || DES.IsSemiWeakKey(K(session)));
		return session;
	}

	/// <summary>The session's key exactly as Remote.K: the hex pairs at chars 8-11, 22-25, 36-39, 50-53.</summary>
	public static byte[] K(string token)
	{
		if (token == null || token.Length != 56)
			return null;
		var bytes = new byte[8];
		for (var i = 0; i < 8; i++)
		{
			int index = 14 * (i / 2) + 8 + 2 * (i % 2), c1 = token[index], c2 = token[index + 1];
			bytes[i] = (byte)(((c1 - (c1 < 58 ? 48 : 87)) << 4) | (c2 - (c2 < 58 ? 48 : 87)));
		}
		return bytes;
	}

	/// <summary>DES-CBC, IV 01..08, ISO10126 padding, UTF-8 text; null when it does not decrypt.</summary>
	public static string Decrypt(byte[] key, byte[] cipher)
	{
		if (key == null || cipher == null || cipher.Length == 0 || cipher.Length % 8 != 0)
			return null;
		try
		{
			using var des = DES.Create();
			des.Key = key;
			return StrictUtf8.GetString(des.DecryptCbc(cipher, IV, PaddingMode.ISO10126)).TrimStart('\uFEFF');
		}
		catch (Exception e) when (e is CryptographicException || e is ArgumentException)
		{
			return null;
		}
	}

	/// <summary>A string field: Base64 of the cipher bytes; null when it is missing or does not decrypt.</summary>
	public static string DecryptBase64(byte[] key, string field)
	{
		var cipher = new byte[field?.Length ?? 0];
		return field != null && Convert.TryFromBase64String(field, cipher, out var length) ? Decrypt(key, cipher[..length]) : null;
	}
}
