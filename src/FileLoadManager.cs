using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Forms download and local file URLs, and fetches files through a limited number of download
/// slots.
/// </summary>
public class FileLoadManager : MonoBehaviour
{
	public static FileLoadManager Instance;
	public int maxDownloads = 4;
	int downloads;

	void Awake()
	{
		Instance = this;
	}

	public bool HasDownloadSlot { get { return downloads < maxDownloads; } }

	public string FormDownLoadFileString(string folder, string file, bool uncacheable) { return FormDownLoadFileString(folder + file, uncacheable); }

	/// <summary>
	/// Files are found under StateController.dataPath.
	/// </summary>
	public string FormDownLoadFileString(string file, bool uncacheable)
	{
		string url = StateController.Instance.dataPath + file;
		return uncacheable ? getUncacheable(url) : url;
	}

	public string FormatFolderString(string localPath) { return "file://" + localPath; }

	public string getUncacheable(string url) { return url + (url.Contains("?") ? "&" : "?") + "t=" + DateTime.Now.Ticks; }

	/// <summary>
	/// The callback gets null when the file can't be had.
	/// </summary>
	public void GetFile(FileType type, string path, Action<WWW, object> onLoaded, object arg)
	{
		StartCoroutine(fetch(FormDownLoadFileString(path, false), onLoaded, arg));
	}

	IEnumerator fetch(string url, Action<WWW, object> onLoaded, object arg)
	{
		downloads++;
		WWW www = new WWW(url);
		yield return www;
		downloads--;
		onLoaded(www.error == null ? www : null, arg);
	}
}
