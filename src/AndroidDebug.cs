/*
 * Builds an in-memory text log of device and storage details for Android debugging. The static
 * constructor fills the log once. It writes a header of times, version and system fields, then a
 * listing of several storage directories. Last come three app directories, each packed into a
 * binary stream, compressed with CLZF and written as Base64. Indentation comes from a shared tab
 * depth that the logging methods read and the walkers raise and lower.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public static class AndroidDebug
{
	/// <summary>
	/// Holds every logged line; GetLog returns its contents, and nothing here ever clears it.
	/// </summary>
	private static StringBuilder debugLog;
	
	/// <summary>
	/// As a static constructor this runs once, before the first use of any member, so the first
	/// Log, LogLine or GetLog call pays for the whole directory walk and packaging.
	/// </summary>
	static AndroidDebug()
	{
		debugLog = new StringBuilder();
		DebugHeader();
		DebugStorage();
	}
	
	private static int tabDepth;
	private static string tabDepthCache = string.Empty;
	/// <summary>
	/// Rebuilds the cached prefix only when its length no longer matches tabDepth, so a depth of 2
	/// yields two tabs and a depth at or below zero yields an empty prefix.
	/// </summary>
	private static string BaseTabs
	{
		get
		{
			if(tabDepthCache == null || tabDepthCache.Length != tabDepth)
				tabDepthCache = tabDepth <= 0 ? string.Empty : new string('\t', tabDepth);
			return tabDepthCache;
		}
	}
	
	/// <summary>
	/// One tab-separated line per file: a read-only or read-write flag, the numeric attribute
	/// flags, name, size in bytes, then last access, creation and last write times in UTC.
	/// </summary>
	private static void LogFileInfo(FileInfo file)
	{
		LogLine(
			(file.IsReadOnly ? "[RO]" : "[RW]") + "\t" + 
			(int)file.Attributes + "\t" + 
			file.Name + "\t" + 
			file.Length.ToString() + "\t" +
			file.LastAccessTimeUtc + "\t" +
			file.CreationTimeUtc + "\t" +
			file.LastWriteTimeUtc
		);
	}
	
	/// <summary>
	/// Full names already listed in the current walk, so a directory reached twice is listed once;
	/// set back to null after each top-level walk so the next root starts fresh.
	/// </summary>
	private static List<string> recursiveDirCheck;
	private static void LogDirectoryInfoRecursive(string path)
	{
		if(string.IsNullOrEmpty(path))
			return;
		
		DirectoryInfo dirInfo = new DirectoryInfo(path);
		LogDirectoryInfoRecursive(dirInfo);
		recursiveDirCheck = null;
	}
	
	/// <summary>
	/// Depth-first: logs the directory, raises the indent, lists its files, recurses into
	/// subdirectories, then lowers the indent, so a root at depth 1 lists its files at depth 2.
	/// </summary>
	private static void LogDirectoryInfoRecursive(DirectoryInfo dirInfo)
	{
		if(recursiveDirCheck == null)
			recursiveDirCheck = new List<string>();
		try{
			if(recursiveDirCheck.Contains(dirInfo.FullName))
				return;
			recursiveDirCheck.Add(dirInfo.FullName);
			LogLine("[DIR] "+dirInfo.FullName);
			tabDepth++;
			
			FileInfo[] infos = dirInfo.GetFiles();
			foreach (FileInfo fi in infos)
			{
				LogFileInfo(fi);
			}
			
			DirectoryInfo[] subDirs = dirInfo.GetDirectories();
			foreach (DirectoryInfo subDir in subDirs)
			{
				LogDirectoryInfoRecursive(subDir);
			}
			tabDepth--;
		}
		catch(Exception e)
		{
			// A failure is logged, and the walk carries on with the caller's next entry at the
			// caller's depth.
			LogLine("\tFailed - "+e.Message);
			tabDepth--;
		}
	}
	
	private static void DebugHeader()
	{
		LogLine("Log started -- "+ System.DateTime.Now.ToUniversalTime().ToString());
		LogLine("Local time\t" + System.DateTime.Now.ToString());
		LogLine("Version\t" + GameGlobals.Version);
		LogLine("LastSolve\t" + UserData.SolvesCollected);
		LogLine("SystemInfo --");
		tabDepth++;
		LogLine("SystemInfo.deviceName\t" + SystemInfo.deviceName);
		LogLine("SystemInfo.deviceModel\t"  + SystemInfo.deviceModel);
		LogLine("SystemInfo.deviceType\t" + SystemInfo.deviceType);
		LogLine("DataSecurity.DeviceID\t" + DataSecurity.DeviceID);
		LogLine("DataSecurity.SyncID\t" + DataSecurity.SyncID);
		LogLine("SystemInfo.operatingSystem\t" + SystemInfo.operatingSystem);
		LogLine("SystemInfo.systemMemorySize\t" + SystemInfo.systemMemorySize);
		
		tabDepth--;
	}
	
	private static void DebugStorage()
	{
		string internalPath = AndroidTools.GetInternalStoragePath();
		string externalPath = AndroidTools.GetExternalStoragePath();
		string localAppData = Application.persistentDataPath;
		
		string extraInternalPath = "/data/data/com.mitara.blendoku/files";
		string extraExternalPath = "/mnt/sdcard/Android/data/com.mitara.blendoku/files";
		string sharedPrefsPath = internalPath+"/../shared_prefs";
		
		LogLine("Storage --");
		tabDepth++;
		LogLine("Application.dataPath\t" + Application.dataPath);
		LogLine("Application.persistentDataPath\t" + localAppData);
		LogLine("Application.internetReachability\t" + Application.internetReachability);
		LogLine("Application.platform\t" + Application.platform);
		LogLine("Application.temporaryCachePath\t" + Application.temporaryCachePath);
		LogLine("AndroidTools.GetInternalStoragePath()\t" + internalPath);
		LogLine("AndroidTools.GetExternalStoragePath()\t" + externalPath);
		
		tabDepth--;
		
		// Roots that duplicate another are set to null and skipped below: the fixed extra paths
		// drop out when they match the reported ones, the external path when it matches the
		// internal one, and the persistent data path when it matches either.
		if(extraInternalPath.Equals(internalPath, StringComparison.InvariantCulture))
			extraInternalPath = null;
		
		if(extraExternalPath.Equals(externalPath, StringComparison.InvariantCulture))
			extraExternalPath = null;
		
		if(externalPath.Equals(internalPath, StringComparison.InvariantCulture))
			externalPath = null;
		
		if(localAppData.Equals(internalPath, StringComparison.InvariantCulture) || localAppData.Equals(externalPath, StringComparison.InvariantCulture))
			localAppData = null;
		
		// The application data path and the shared_prefs directory beside the internal path are
		// walked in every case; the others only while still set.
		LogDirectoryInfoRecursive(Application.dataPath);
		if(!string.IsNullOrEmpty(localAppData))
			LogDirectoryInfoRecursive(localAppData);
		if(!string.IsNullOrEmpty(internalPath))
			LogDirectoryInfoRecursive(internalPath);
		if(!string.IsNullOrEmpty(externalPath))
			LogDirectoryInfoRecursive(externalPath);
		if(!string.IsNullOrEmpty(extraInternalPath))
			LogDirectoryInfoRecursive(extraInternalPath);
		if(!string.IsNullOrEmpty(extraExternalPath))
			LogDirectoryInfoRecursive(extraExternalPath);
		LogDirectoryInfoRecursive(sharedPrefsPath);
		
		// Each package has its own try, so a failure is logged and the next package is still
		// attempted.
		LogLine("packages -- ");
		try{
			LogLine("Internal \""+System.Convert.ToBase64String(CLZF.Compress(PackageAppData(internalPath)))+"\"");
		}catch(Exception e){LogLine("Failed package [internal] - "+e.Message);}
		try{
			LogLine("Shared Prefs \""+System.Convert.ToBase64String(CLZF.Compress(PackageAppData(sharedPrefsPath)))+"\"");
		}catch(Exception e){LogLine("Failed package [shared_prefs] - "+e.Message);}
		try{
			LogLine("External \""+System.Convert.ToBase64String(CLZF.Compress(PackageAppData(externalPath)))+"\"");
		}catch(Exception e){LogLine("Failed package [external] - "+e.Message);}
	}
	
	/// <summary>
	/// Tags written ahead of each record in the package stream; as int fields each takes four
	/// bytes.
	/// </summary>
	public static class BinaryEntryType
	{
		public static readonly int Dir = 0;
		public static readonly int File = 1;
	}
	
	/// <summary>
	/// Packs the tree under path into a byte array, or returns null for a null or empty path.
	/// </summary>
	private static byte[] PackageAppData(string path)
	{
		if(string.IsNullOrEmpty(path)) return null;
		DirectoryInfo dirInfo = new DirectoryInfo(path);
		using (MemoryStream memStream = new MemoryStream())
		{
			using(BinaryWriter binaryWriter = new BinaryWriter(memStream))
			{
				List<string> parsedDirs = new List<string>();
				List<string> parsedFiles = new List<string>();
				PackageAppData(dirInfo, binaryWriter, ref parsedDirs, ref parsedFiles);
				
				binaryWriter.Flush();
				binaryWriter.Close();
			}
			memStream.Flush();
			return memStream.ToArray();
		}
	}
	
	/// <summary>
	/// Writes a directory record (Dir tag, full name), then per file a File tag, name, length as a
	/// long and the raw bytes, then each subdirectory in turn. Directories are matched with
	/// trailing backslashes trimmed; a missing one writes nothing.
	/// </summary>
	private static void PackageAppData(DirectoryInfo dirInfo, BinaryWriter binaryWriter, ref List<string> parsedDirs, ref List<string> parsedFiles)
	{
		if(parsedDirs == null) parsedDirs = new List<string>();
		if(parsedFiles == null) parsedFiles = new List<string>();
		if(binaryWriter == null || dirInfo == null || !dirInfo.Exists) return;
		
		string fullName = dirInfo.FullName.TrimEnd(new char[]{'\\'});
		
		if(parsedDirs.Contains(fullName)) return; // symlink fix
		
		parsedDirs.Add(fullName);
		
		binaryWriter.Write(BinaryEntryType.Dir);
		binaryWriter.Write(dirInfo.FullName);
		
		
		foreach (FileInfo fi in dirInfo.GetFiles())
		{
			string fileFullName = fi.FullName;
			if(parsedFiles.Contains(fileFullName)) continue; // symlink fix
			
			parsedFiles.Add(fileFullName);
			
			binaryWriter.Write(BinaryEntryType.File);
			binaryWriter.Write(fi.Name);
			binaryWriter.Write(fi.Length);
			
			
			using(FileStream stream = fi.OpenRead())
			{
				// Copies in chunks of up to 1024 bytes, so a 2500-byte file goes as 1024, 1024 and
				// 452.
				long bytes = stream.Length;
				
				while(stream.Position != stream.Length)
				{
					byte[] buffer = new byte[Math.Min(1024, bytes)];
					stream.Read(buffer, 0, buffer.Length);
					binaryWriter.BaseStream.Write(buffer, 0, buffer.Length);
					bytes -= buffer.Length;
				}
			}
		}
		
		
		foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
		{
			PackageAppData(subDir, binaryWriter, ref parsedDirs, ref parsedFiles);
		}
	}
	
	public static void Log(object debugObject)
	{
		debugLog.Append(BaseTabs + debugObject);
	}
	
	public static void LogLine(object debugObject)
	{
		debugLog.AppendLine(BaseTabs + debugObject);
	}
	
	public static string GetLog()
	{
		return debugLog.ToString();
	}
}
