/*
 * Turns file-style calls into Unity and platform calls. TitleContainer drops the extension from a
 * path, loads it as a TextAsset from Resources and returns its bytes as a MemoryStream, or logs an
 * error and returns null. IsolatedStorageFile prefixes each name with a save directory that it
 * reads once from a static field of an Android Java class, caches, and hands to FileStream and
 * File.
 */
using UnityEngine;
using System.IO;

public class TitleContainer
{
	public static Stream OpenStream(string _name)
	{
		string resourceName = _name;
		// Resources.Load takes names without extensions, so "Trails/a.xml" becomes "Trails" + "/"
		// + "a".
		if (Path.HasExtension(_name))
			resourceName = Path.GetDirectoryName(_name) + "/" + Path.GetFileNameWithoutExtension(_name);
		TextAsset text = Resources.Load(resourceName) as TextAsset;
		if (text)
		{
			Dbg.Log("TitleContainer.OpenStream:OK:" + _name);
			return new MemoryStream(text.bytes);
		}
		Debug.LogError("TitleContainer.OpenStream:Fail:" + _name);
		return null;
	}
}



// A simple class to simulate isolated storage with our own save location
public class IsolatedStorageFile
{
	static string s_internalSavePath = null;
	static string GetSavePath()
	{
		// The Java lookup happens only on the first call; the cached path ends in "/" so names can
		// be appended directly.
		if (s_internalSavePath == null)
		{
			AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.TrueColorActivity");
			s_internalSavePath = ajc.GetStatic<string>("mSaveDir") + "/";
		}
		return s_internalSavePath;
	}

	public static IsolatedStorageFile GetUserStoreForApplication()
	{
		// just make an instance for now
		Dbg.Log(GetSavePath());
		return new IsolatedStorageFile();
	}

	public Stream CreateFile(string _name)
	{
		// FileMode.Create truncates an existing file of that name.
		return new FileStream(GetSavePath()+_name, FileMode.Create);
	}

	public Stream OpenFile(string _name, FileMode _mode)
	{
		return new FileStream(GetSavePath()+_name, _mode);
	}
	public void DeleteFile(string _name)
	{
		File.Delete(GetSavePath()+_name);
	}
	public bool FileExists(string _name)
	{
		return File.Exists(GetSavePath() + _name);
	}
	/// <summary>
	/// The destination comes first. File.Move throws if the destination exists, so it is deleted
	/// beforehand.
	/// </summary>
	public void MoveFile(string _destName, string _sourceName)
	{
		string destPath = GetSavePath()+_destName;
		if (File.Exists(destPath))
			File.Delete(destPath);
		File.Move(GetSavePath() + _sourceName, destPath);
	}
	public void CopyFile(string _destName, string _sourceName)
	{
		string destPath = GetSavePath()+_destName;
		// File.Copy is called without overwrite, which throws on an existing destination, so it is
		// deleted first.
		if (File.Exists(destPath))
			File.Delete(destPath);
		File.Copy(GetSavePath() + _sourceName, destPath);
	}
}
