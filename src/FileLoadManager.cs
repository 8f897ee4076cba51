using UnityEngine;
using System;

/// <summary>
/// Forms download and local file URLs, and fetches files through a limited number of download
/// slots.
/// </summary>
public class FileLoadManager : MonoBehaviour
{
	public static FileLoadManager Instance;
	public bool HasDownloadSlot;

	void Awake()
	{
		Instance = this;
	}

	public string FormDownLoadFileString(string folder, string file, bool uncacheable) { return null; }
	public string FormDownLoadFileString(string file, bool uncacheable) { return null; }
	public string FormatFolderString(string localPath) { return null; }
	public string getUncacheable(string url) { return null; }
	public void GetFile(FileType type, string path, Action<WWW, object> onLoaded, object arg) { }
}
