using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Device and sync ids, data keys and decryption of saved or synced data. Encrypted text is
/// Base64 of the UTF-8 bytes XOR-ed with the key prefix (cycled).
/// </summary>
public static class DataSecurity
{
	private const string BuildKey = "swatches_build_7c1e";
	private const string SyncIDPrefKey = "SyncID";

	public static string DeviceID
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}

	// The device id until the server gives a sync id.
	public static string SyncID
	{
		get { return PlayerPrefs.GetString(SyncIDPrefKey, DeviceID); }
		set
		{
			PlayerPrefs.SetString(SyncIDPrefKey, value);
			PlayerPrefs.Save();
		}
	}

	public static string BuildKeyPrefix()
	{
		return BuildKey;
	}

	// lower-case hex md5 of the UTF-8 text
	public static string Md5Sum(string p_text)
	{
		StringBuilder hex = new StringBuilder();
		foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(p_text)))
			hex.Append(b.ToString("x2"));
		return hex.ToString();
	}

	public static string GetDataKey(string p_data)
	{
		return Md5Sum(BuildKeyPrefix() + p_data);
	}

	public static string Decrypt(string p_data)
	{
		if (string.IsNullOrEmpty(p_data))
			return string.Empty;

		byte[] bytes = Convert.FromBase64String(p_data);
		byte[] key = Encoding.UTF8.GetBytes(BuildKeyPrefix());
		for (int i = 0; i < bytes.Length; i++)
			bytes[i] ^= key[i % key.Length];
		return Encoding.UTF8.GetString(bytes);
	}
}
