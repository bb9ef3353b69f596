using UnityEngine;

/// <summary>
/// Storage paths. On this host internal storage is the persistent data path and external
/// storage the temporary cache path.
/// </summary>
public static class AndroidTools
{
	public static string GetInternalStoragePath()
	{
		return Application.persistentDataPath;
	}

	public static string GetExternalStoragePath()
	{
		return Application.temporaryCachePath;
	}
}
