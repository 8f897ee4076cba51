/*
 * Loads a packed terrain archive and builds it under this object. The binary opens with a float
 * version, a float record count and one table entry per file; the file contents follow in table
 * order. The bundled invt.json lists the models: each gets a prefab instance whose fileWriter
 * imports the model's .bin data. A material is built from a texture cached by image name and a
 * shader found by name. Loading runs as a coroutine that yields between steps, waits on each
 * import, and enables the built children at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using System.IO;

/// <summary>
/// One invt.json entry. mdl names the model, img the texture, iX and iY its pixel size, and shader
/// the shader to look up.
/// </summary>
[Serializable]
public class model {
	public string mdl;
	public string img;
	public float iX;
	public float iY;
	public string col;
	public string shader;
}

[Serializable]
public class jsonFile {
	public model[] elements;
}

/// <summary>
/// One table record. fileStart is read but never used for seeking, because the data is read in
/// order.
/// </summary>
[Serializable]
public class utxFileInfo {
	public string filePath = string.Empty;
	public string fileName = string.Empty;
	public byte[] nameData;
	public byte[] fileData;
	public float fileStart = -1;
	public float fileLength;
}

public class UTRterrainLoader : MonoBehaviour {

	private byte[] reusableBuffer , reusableBuffer2, reusableBuffer3;

	/// <summary>
	/// Set in Awake, so the last loader to wake is the one Instance returns.
	/// </summary>
	private static UTRterrainLoader instance;
	public static UTRterrainLoader Instance {
		get {
			return instance;
		}
	}

	public GameObject terrainObjectPrefab;

	public GameObject loadedTerrain;

	public Color transfCol = Color.white;

	private string terrainFolder = "file:///Users/user/RaceData/series/terrain/venue.utr";

	public List<utxFileInfo> fileInfo = new List<utxFileInfo>();
	public Dictionary<string , utxFileInfo> fileDict = new Dictionary<string, utxFileInfo>();

	private void Awake() {
		instance = this;
	}

	/// <summary>
	/// Rejects NaN and negative lengths, truncates fractional ones and caps them at the bytes left.
	/// Example: length 500.7 with 120 bytes left gives 120.
	/// </summary>
	private static int boundedLength(float length, System.IO.Stream stream) {
		if (float.IsNaN(length) || length < 0) throw new InvalidDataException("Invalid record length: " + length);
		long remaining = stream.Length - stream.Position;
		return (int)Math.Min((double)length, (double)remaining);
	}

	// Use this for initialization
	void Start () {
	}

	public IEnumerator disposeTerrain() {
		Destroy(loadedTerrain);
		// Waits a frame so the destroyed terrain is gone before unused assets are released.
		yield return null;

		Resources.UnloadUnusedAssets();
		// Collects each of the three .NET GC generations in turn.
		System.GC.Collect(0);
		System.GC.Collect(1);
		System.GC.Collect(2);

	}

	/// <summary>
	/// Has to be run with StartCoroutine so that its yields and the nested dispose work.
	/// </summary>
	public IEnumerator loadTerrain(byte[] fileBytes , string terrainName ) {
		/// Cleanup 
		if( loadedTerrain!=null ) {
			// Any previous terrain is fully disposed before the new root is created.
			yield return StartCoroutine(disposeTerrain());
		}

		loadedTerrain = new GameObject(terrainName);
		loadedTerrain.transform.SetParent(gameObject.transform);
		loadedTerrain.transform.localScale = Vector3.one;
		loadedTerrain.transform.localPosition = Vector3.zero;

		/// ###################################################################################

		fileInfo.Clear(); fileInfo = new List<utxFileInfo>();
		fileDict.Clear(); fileDict = new Dictionary<string, utxFileInfo>();

		System.IO.Stream thisDataStream = new System.IO.MemoryStream(fileBytes);
		using (System.IO.BinaryReader binReader = new System.IO.BinaryReader(thisDataStream)) {
			// The version is read only to move past it.
			float versionNumber = binReader.ReadSingle();
			float fileCount = binReader.ReadSingle();
			Debug.Log("Record Count: " + fileCount);

			// The count is a float, so 3.0 reads three records and NaN reads none.
			for(int i=0; i<fileCount; i++) {
				/// first take the length of the data sets
				float fileNameLength = binReader.ReadSingle();
				byte[] fileNameData = binReader.ReadBytes(boundedLength(fileNameLength, thisDataStream));
				string tempFileName = Encoding.UTF8.GetString(fileNameData);

				float tempFileStart = binReader.ReadSingle();
				float tempFileLength = binReader.ReadSingle();

				utxFileInfo tempUtx = new utxFileInfo();
				tempUtx.fileName = tempFileName;
				tempUtx.fileStart = tempFileStart;
				tempUtx.fileLength = tempFileLength;
				fileInfo.Add(tempUtx);
				// A repeated file name throws from Dictionary.Add and stops the load.
				fileDict.Add(tempFileName , tempUtx);
			}

			for(int j=0; j<fileInfo.Count; j++) {
				// The data blocks follow the table back to back in record order.
				fileDict[fileInfo[j].fileName].fileData = binReader.ReadBytes(boundedLength(fileInfo[j].fileLength, thisDataStream));
			}
		}

		/// ####################################################################################

		jsonFile terrainContents = JsonUtility.FromJson<jsonFile>(Encoding.UTF8.GetString(fileDict["invt.json"].fileData));
		yield return null;

		// Textures loaded for this terrain, keyed by image name, so elements that share an image
		// decode it only once.
		Dictionary<string , Texture2D> texDict = new Dictionary<string, Texture2D>();

		Debug.Log("Invt entries: " + terrainContents.elements.Length );

		for(int i=0; i<terrainContents.elements.Length; i++) {
			/// instantiate the objects /// 
			GameObject newTerrain = (GameObject)Instantiate( terrainObjectPrefab , gameObject.transform.position , gameObject.transform.rotation );
			newTerrain.name = terrainContents.elements[i].mdl;

			newTerrain.transform.SetParent(loadedTerrain.transform);

			// The prefab must carry a fileWriter, which receives the model bytes.
			fileWriter thisFW = newTerrain.GetComponent<fileWriter>();

			/// ------------------------------------------------------------------------ ///
			thisFW.importObjectData(fileDict[ terrainContents.elements[i].mdl+".bin" ].fileData);
			while(thisFW.bDone==false) yield return null;


			/// lets try and find that tex
			yield return null;
			Debug.Log(terrainContents.elements[i].img);
			// An element with an empty img name keeps the prefab's material.
			if(terrainContents.elements[i].img.Length > 0 ) {
				Texture2D newTexture = null;
				if(texDict.ContainsKey(terrainContents.elements[i].img ) == false) {

					// Clamped to 1..maxTextureSize so a zero or huge size in the JSON still gives
					// a valid texture.
					int texWidth = Mathf.Clamp( (int)terrainContents.elements[i].iX , 1 , SystemInfo.maxTextureSize );
					int texHeight = Mathf.Clamp( (int)terrainContents.elements[i].iY , 1 , SystemInfo.maxTextureSize );

					// Square images are created in PVRTC_RGBA4; all others use the default format.
					if( (int)terrainContents.elements[i].iY == (int)terrainContents.elements[i].iX) {
						newTexture = new Texture2D( texWidth , texHeight , TextureFormat.PVRTC_RGBA4 , false );
					}
					else {
						newTexture = new Texture2D( texWidth , texHeight );
					}

					// Cached before decoding, so later elements get the same instance.
					texDict.Add(terrainContents.elements[i].img , newTexture);
					newTexture.LoadImage( fileDict[terrainContents.elements[i].img].fileData );
					// Compresses without high-quality mode.
					newTexture.Compress(false);

				} else {
					newTexture = texDict[terrainContents.elements[i].img];
				}


				Shader thisShader = Shader.Find( terrainContents.elements[i].shader  );
				// An unknown shader name is logged and replaced by Unlit/Texture.
				if(thisShader==null) { Debug.LogError("No Shader Found"); thisShader = Shader.Find("Unlit/Texture"); }

				// Each element gets its own material, even when the texture is shared.
				Material newMat = new Material( thisShader);
				newMat.mainTexture = newTexture;
				newTerrain.GetComponent<Renderer>().material = newMat;
			}


			/// ------------------------------------------------------------------------ ///
		}
		yield return null;

		// Children keep the prefab's active state until the whole terrain is built.
		if(loadedTerrain!=null ) foreach( Transform childTransform in loadedTerrain.transform) childTransform.gameObject.SetActive(true);

		yield return null;

	}
}
