/*
 * Loads textures, sprites, terrain archives and asset bundles inside coroutines. Each one tries
 * the Resources folder, then a copy under Application.persistentDataPath, then a download whose
 * bytes are saved to that persistent path. Results are stored in public fields (thisTex,
 * thisSprite, zipFile, thisAssetBundle) instead of being returned, so the caller runs the
 * coroutine to its end and then reads the field. bIsDone, error and the result fields are shared
 * by every load on one instance, so overlapping loads overwrite each other. Terrain and bundle
 * cache names carry a version prefix, and older versions are deleted after a save.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;


public class ResourceLoader
{
	/// <summary>
	/// Result slot of both findTexture overloads; each sets it to null at its start, so it stays
	/// null when no source yields a texture.
	/// </summary>
	public Texture2D thisTex;
	public Sprite thisSprite;
	public AssetBundle thisAssetBundle;

	public float progress = 0;
	/// <summary>
	/// Raw bytes of the terrain archive from findUniversalTerrain; a zero length is how that method
	/// tells that nothing has been stored yet in the current call.
	/// </summary>
	public byte[] zipFile = new byte[]{};

	/// <summary>
	/// Completion flag for callers to poll; it starts true and is set false only in
	/// findUniversalTerrain and findAssetBundle (at their start and when their cached-file read
	/// fails).
	/// </summary>
	public bool bIsDone = true;
	/// <summary>
	/// Download error text from the last terrain or bundle load; cleared at their start, so it is
	/// empty after completion unless the server request failed.
	/// </summary>
	public string error = string.Empty;


	/// <summary>
	/// Looks the texture up by bare file name in Resources, then at the same relative path under
	/// persistentDataPath, and only then downloads StateController.Instance.dataPath plus thisItem;
	/// for "boats/hull.png" it tries Resources.Load("hull") and then
	/// persistentDataPath/boats/hull.png.
	/// </summary>
	public IEnumerator findTexture(string thisItem)
	{
		thisTex = null;
		string fileSimple = Path.GetFileNameWithoutExtension(thisItem);

		Texture2D resObj = Resources.Load(fileSimple, typeof(Texture2D)) as Texture2D;

		if(resObj != null)
		{
			thisTex = resObj;
			yield return null;
			bIsDone = true;
			yield break;
		}
		else
		{
			string persistentPath = Path.Combine(Application.persistentDataPath,thisItem);
			Texture2D newTex;

			if(File.Exists(persistentPath))
			{
				WWW  filewww = new WWW(FileLoadManager.Instance.FormatFolderString(persistentPath));
				// The cached file is polled frame by frame until finished, and one more frame
				// passes before the result is read.
				while(!filewww.isDone){
					yield return null;
				}
				yield return null;
				
				// A failed read or a null texture from the cache falls through to the download
				// below instead of ending the coroutine.
				if (filewww.error != null) {
					Debug.Log("E:\tthisItem persistent download error: "+filewww.error);
					filewww.Dispose();
					bIsDone = true;
				}
				else
				{
					newTex = filewww.texture;
					
					if(newTex != null)
					{
						thisTex = newTex;
						bIsDone = true;
						yield break;
					}
				}				
			}
		
			WWW  newfilewww = new WWW(StateController.Instance.dataPath+thisItem);
			yield return newfilewww;

			
			if (newfilewww.error != null) {
				Debug.LogError("E:\tthisItem download error: "+newfilewww.error);
				Debug.LogError(newfilewww.url);

				Debug.LogError("FilePath: "+StateController.Instance.dataPath+thisItem);
				// On download failure the coroutine stops here with thisTex still null.
				yield break;
			}
	
			// textureNonReadable gives a texture whose pixels cannot be read back from script,
			// unlike the texture property used for the cached copy above.
			newTex = newfilewww.textureNonReadable;
	 
			// CACHE
			if(newfilewww.bytes.Length>0)
			{
				// CreateDirectory makes any subfolders named in the relative item path, and
				// FileMode.Create overwrites an older cached copy.
				Directory.CreateDirectory(Path.GetDirectoryName(persistentPath));
				FileStream objfilestream = new FileStream(persistentPath,FileMode.Create);
				objfilestream.Write(newfilewww.bytes, 0, newfilewww.bytes.Length);
				objfilestream.Close();
			}
	 
	
			thisTex = newTex;
		}

		bIsDone = true;
		yield return null;

	}



	/// <summary>
	/// Uses the same Resources, cache, download order as the one-argument overload, but downloads
	/// basePath passed through getUncacheable. thisItem only names the Resources entry and the
	/// cache path, and the download is read with the readable texture property.
	/// </summary>
	public IEnumerator findTexture(string basePath,string thisItem)
	{
		thisTex = null;
		string fileSimple = Path.GetFileNameWithoutExtension(thisItem);
		Texture2D resObj = Resources.Load(fileSimple, typeof(Texture2D)) as Texture2D;
		
		if(resObj != null)
		{
			thisTex = resObj;
			yield break;
		}
		else
		{
			string persistentPath = Path.Combine(Application.persistentDataPath,thisItem);
			Texture2D newTex;
			
			if(File.Exists(persistentPath))
			{
				WWW  filewww = new WWW(FileLoadManager.Instance.FormatFolderString(persistentPath));
				while(!filewww.isDone){
					yield return null;
				}
				yield return null;
				
				if (filewww.error != null) {
					Debug.LogError("E:\tthisItem persistent download error: "+filewww.error);
					filewww.Dispose();
					bIsDone = true;
				}
				else
				{
					newTex = filewww.texture;
					
					if(newTex != null)
					{
						thisTex = newTex;
						bIsDone = true;
						yield break;
					}
				}				
			}
		
			WWW  newfilewww = new WWW(FileLoadManager.Instance.getUncacheable(basePath));
		
			yield return newfilewww;
			
			if (newfilewww.error != null) {
				Debug.Log("E:\tthisItem download error: "+newfilewww.error);
				Debug.Log(newfilewww.url);
				yield break;
			}
	
			newTex = newfilewww.texture;
	 
			if(newfilewww.bytes.Length>0)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(persistentPath));
				FileStream objfilestream = new FileStream(persistentPath,FileMode.Create);
				objfilestream.Write(newfilewww.bytes, 0, newfilewww.bytes.Length);
				objfilestream.Close();
				
				Debug.Log("Cache saved: "+newTex);
				Debug.Log("\tSavePath: "+persistentPath);
			}
	 
	
			thisTex = newTex;
		}

		bIsDone = true;
		yield return null;
	}

	/// <summary>
	/// Sprite form of the same lookup: Resources is searched for a Sprite, and cached or downloaded
	/// images are wrapped by Sprite.Create over the whole texture with a centred pivot (0.5, 0.5).
	/// The download URL is dataPath plus thisItem passed through getUncacheable.
	/// </summary>
	public IEnumerator findSprite(string thisItem)
	{
		thisSprite = null;
		string fileSimple = Path.GetFileNameWithoutExtension(thisItem);
		Sprite resObj = Resources.Load(fileSimple, typeof(Sprite)) as Sprite;
		
		if(resObj != null)
		{
			thisSprite = resObj;
			yield break;
		}
		else
		{
			string persistentPath = Path.Combine(Application.persistentDataPath,thisItem);
			Debug.Log("\tpersistentPath: "+persistentPath);
			Sprite newTex;

			if(File.Exists(persistentPath))
			{
				Debug.Log(fileSimple+" Exists");
				WWW  filewww = new WWW(FileLoadManager.Instance.FormatFolderString(persistentPath));
				while(!filewww.isDone){
					yield return null;
				}
				yield return null;

				if (filewww.error != null) {
					Debug.Log("E:\tthisItem persistent download error: "+filewww.error);
					filewww.Dispose();
					bIsDone = true;
				}
				else
				{
					newTex = Sprite.Create(filewww.texture, new Rect(0, 0, filewww.texture.width, filewww.texture.height), new Vector2(0.5f, 0.5f));

					if(newTex != null)
					{
						thisSprite = newTex;
						bIsDone = true;
						yield break;
					}
				}				
			}

			Debug.Log(fileSimple+" Does Not Exist");

			WWW  newfilewww = new WWW(FileLoadManager.Instance.getUncacheable(StateController.Instance.dataPath+thisItem));
			yield return newfilewww;
			
			if (newfilewww.error != null) {
				Debug.Log("E:\tthisItem download error: "+newfilewww.error);
				Debug.Log(newfilewww.url);
				yield break;
			}

			newTex = Sprite.Create(newfilewww.texture, new Rect(0, 0, newfilewww.texture.width, newfilewww.texture.height), new Vector2(0.5f, 0.5f));

			// Cache
			if(newfilewww.bytes.Length>0)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(persistentPath));
				FileStream objfilestream = new FileStream(persistentPath,FileMode.Create);
				objfilestream.Write(newfilewww.bytes, 0, newfilewww.bytes.Length);
				objfilestream.Close();
				
				Debug.Log("Cache saved: "+newTex);
				Debug.Log("\tSavePath: "+persistentPath);
			}

			thisSprite = newTex;

		}

		bIsDone = true;
		yield return null;

	}

	/// <summary>
	/// Fetches a terrain archive as raw bytes into zipFile. With bPrecache the cache name is the
	/// version prefixed to thisItem (version 3 and "terrain.zip" give
	/// persistentDataPath/3terrain.zip), and an existing copy is used without downloading.
	/// Otherwise, or if that read fails, serverPath is downloaded; Resources is never consulted.
	/// </summary>
	public IEnumerator findUniversalTerrain(string serverPath, string thisItem, bool bPrecache, int version)
	{
		bIsDone = false;
		error = string.Empty;

		// Clearing an earlier archive is needed because the test further down stores the download
		// only when zipFile is empty.
		if(zipFile.Length>0)
		{
			zipFile = new byte[]{};
		}
				
		string persistentPath = Path.Combine(Application.persistentDataPath, version+thisItem);
		
		if(bPrecache)
		{
			string fileSimple = Path.GetFileNameWithoutExtension(thisItem);
			
			Debug.Log("\tpersistentPath: "+persistentPath);
			
			if(File.Exists(persistentPath))
			{
				Debug.Log(fileSimple+" Exists");
				WWW  filewww = new WWW(FileLoadManager.Instance.FormatFolderString(persistentPath));
				while(!filewww.isDone){
					yield return null;
				}
				yield return null;
				
				if (filewww.error != null) {
					Debug.Log("E:\tthisItem persistent download error: "+filewww.error);
					filewww.Dispose();
					bIsDone = false;
				}
				else
				{
					zipFile = filewww.bytes;
					
					bIsDone = true;
					yield break;
				}				
			}
			
			Debug.Log(fileSimple+" Does Not Exist");
		}
		
		WWW  newfilewww = new WWW(serverPath);

		// Progress goes to UI_MainMenuHandler when an instance exists, otherwise to
		// NGUI_MainMenuHandler.
		if(UI_MainMenuHandler.Instance != null)
			UI_MainMenuHandler.Instance.setHardSet("Downloading Terrain...", 0);
		else
			NGUI_MainMenuHandler.Instance.setHardLoadingDetails("Downloading Terrain...",0, false);


		// Progress is scaled by 1.3 and clamped, so the bar runs ahead: 0.5 shows as 0.65 and
		// anything above about 0.77 shows as full.
		while(!newfilewww.isDone && newfilewww.error == null)
		{
			if(UI_MainMenuHandler.Instance != null)
				UI_MainMenuHandler.Instance.setLoadingDetails("Downloading Terrain...",Mathf.Clamp01(newfilewww.progress*1.3f));
			else
				NGUI_MainMenuHandler.Instance.setLoadingDetails("Downloading Terrain...",Mathf.Clamp01(newfilewww.progress*1.3f));
			

			yield return null;
		}


		if(UI_MainMenuHandler.Instance != null)
			UI_MainMenuHandler.Instance.setHardLoadingDetails("Downloading Terrain...", 1, true);
		else
			NGUI_MainMenuHandler.Instance.setHardLoadingDetails("Downloading Terrain...",1, true);

		// Yielding the WWW itself waits until it is done, which covers a loop exit caused by an
		// error before completion.
		yield return newfilewww;
		
		// Failure is reported through error with bIsDone set true, so callers must check error
		// after waiting.
		if (newfilewww.error != null) {
					Debug.Log("E:\tthisItem download error: "+newfilewww.error);
					Debug.Log(newfilewww.url);
					error = newfilewww.error;
					bIsDone = true;
					yield break;
		}

		if(zipFile.Length==0)
		{
			zipFile = newfilewww.bytes;
			
			if(bPrecache)
			{
				SaveBytesAsFile(persistentPath, newfilewww.bytes);

				//attempt to remove old archives
				for(int i=1;i<version;i++)
				{
					// Every lower version from 1 to version-1 is tried; version 3 removes
					// 1terrain.zip and 2terrain.zip if present, and version 1 or less removes
					// none.
					string removePath = Path.Combine(Application.persistentDataPath, i+thisItem);
					
					if(File.Exists(removePath))
					{
						Debug.Log("Removing old terrain file: "+removePath);
						File.Delete(removePath);
					}
				}
			}
		}
		
		yield return null;
		bIsDone = true;
		

	}

	/// <summary>
	/// Follows the same flow as findUniversalTerrain, but the result is an AssetBundle. Any bundle
	/// already held is unloaded together with its loaded objects first, and with bPrecache
	/// Resources is checked before the versioned cache file.
	/// </summary>
	public IEnumerator findAssetBundle(string serverPath, string thisItem, bool bPrecache, int version)
	{
		bIsDone = false;
		error = string.Empty;

		if(thisAssetBundle != null)
		{
			// Unload(true) also destroys objects already loaded from the old bundle, so anything
			// still using them loses them.
			thisAssetBundle.Unload(true);
		}

		string persistentPath = Path.Combine(Application.persistentDataPath,version+thisItem);
		
		if(bPrecache)
		{
			string fileSimple = Path.GetFileNameWithoutExtension(thisItem);

			AssetBundle resObj = Resources.Load(fileSimple, typeof(AssetBundle)) as AssetBundle;
			
			if(resObj != null)
			{
				thisAssetBundle = resObj;
				bIsDone = true;
				yield break;
			}
			else
			{
				Debug.Log("\tpersistentPath: "+persistentPath);

				if(File.Exists(persistentPath))
				{
					Debug.Log(fileSimple+" Exists");
					WWW  filewww = new WWW(FileLoadManager.Instance.FormatFolderString(persistentPath));
					while(!filewww.isDone){
						yield return null;
					}
					yield return null;

					if (filewww.error != null) {
						Debug.Log("E:\tthisItem persistent download error: "+filewww.error);
						filewww.Dispose();
						bIsDone = false;
					}
					else
					{

						thisAssetBundle = filewww.assetBundle;

						bIsDone = true;
						yield break;
					}				
				}

				Debug.Log(fileSimple+" Does Not Exist");
			}
		}
		
		WWW  newfilewww = new WWW(serverPath);
		
		
		if(UI_MainMenuHandler.Instance != null)
			UI_MainMenuHandler.Instance.setHardSet("Downloading Terrain...", 0);
		else
			NGUI_MainMenuHandler.Instance.setHardLoadingDetails("Downloading Terrain...",0, false);

		while(!newfilewww.isDone && newfilewww.error == null)
		{
			if(UI_MainMenuHandler.Instance != null)
				UI_MainMenuHandler.Instance.setLoadingDetails("Downloading Terrain...",Mathf.Clamp01(newfilewww.progress*1.3f));
			else
				NGUI_MainMenuHandler.Instance.setLoadingDetails("Downloading Terrain...",Mathf.Clamp01(newfilewww.progress*1.3f));

			yield return null;
		}
		
		
		if(UI_MainMenuHandler.Instance != null)
			UI_MainMenuHandler.Instance.setHardLoadingDetails("Downloading Terrain...", 1, true);
		else
			NGUI_MainMenuHandler.Instance.setHardLoadingDetails("Downloading Terrain...",1, true);

		yield return newfilewww;
		
		if (newfilewww.error != null) {
			Debug.Log("E:\tthisItem download error: "+newfilewww.error);
			Debug.Log(newfilewww.url);
			error = newfilewww.error;
			bIsDone = true;
			yield break;
		}
		
		if(thisAssetBundle==null)
		{
			thisAssetBundle = newfilewww.assetBundle;
			
			if(bPrecache)
			{
				SaveBytesAsFile(persistentPath, newfilewww.bytes);

				//attempt to remove old archives
				for(int i=1;i<version;i++)
				{
					string removePath = Path.Combine(Application.persistentDataPath,i+thisItem);
					
					if(File.Exists(removePath))
					{
						Debug.Log("Removing old terrain file: "+removePath);
						File.Delete(removePath);
					}
				}
			}
		}
		
		yield return null;
		bIsDone = true;
		
		
	}

	/// <summary>
	/// Creates missing folders and writes the whole array, replacing any file already at fPath.
	/// </summary>
	private void SaveBytesAsFile(string fPath, byte[] arr)
	{
		Debug.Log("Saving Binary file to: "+fPath);
		Directory.CreateDirectory(Path.GetDirectoryName(fPath));
		File.WriteAllBytes(fPath, arr);
	}

	/// <summary>
	/// Unload(false) frees only the bundle itself, keeps loaded assets and keeps the reference.
	/// Unload(true) destroys loaded assets too and clears thisAssetBundle, so the next
	/// findAssetBundle skips unloading it.
	/// </summary>
	public void Dispose(bool fullUnload)
	{
		if(thisAssetBundle != null)
		{
			thisAssetBundle.Unload(fullUnload);
			Debug.Log("Disposing AssetBundle (and thus terrain)");

			if(fullUnload)
			{
				thisAssetBundle = null;
			}
		}
	}

}
