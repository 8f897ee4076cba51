/*
 * Holds per-event settings, the yacht entry list and their textures, and builds the venue terrain.
 * TextureControllerFromXml reads an event XML node into settings, terrain file names, a GPS origin
 * and a new yachtEntries array, fetching textures one at a time through findObject, which leaves
 * each result in the shared thisTex field. While it runs it sets StateController.methodLoading,
 * and pingMainMenu reports progress to the menu. ReturnTerrain first loads the coords file through
 * getCoordsFile and processCoordsData, then downloads the terrain file and builds it as universal
 * terrain, a map patch or an asset bundle instance, recording it in StateController.terrainLink.
 * dismantleTextureBank and cancelReturn tear down through ReleaseAssetBundle, and Update re-sorts
 * yachtEntries whenever sortType changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// TextureBank script
// Used for applying textures dynamically to profile, UI and boats
[ExecuteInEditMode]
public class TextureController : MonoBehaviour {

    #region xml
    // xml
    public bool bGenerateXML;
    #endregion

    #region packetProcessing
    // packet processing
    public PacketProcessorType packetProcessorType;
    bool colourMatchBoatLabels;

    #endregion

    #region regattaSettings
    // regattaSettings
    public bool fleetRacing = false;
    public bool lvFleetRacing = false;

    // Live
    public int maxLiveRaces;

    // Unit prefab
    public GameObject prefab;
    /// <summary>
    /// getYachtPrefab matches these by GameObject name against a yacht entry's overrideModel.
    /// </summary>
    public GameObject[] selectableYachts;

    // Target
    public GameObject buoyPrefab;

    // Wind
    public GameObject windPrefab;

    // Colors
    public Texture2D colorBoard;

    // Legend list
    public TextAsset yachtEntryList;

    // TextureBank
    public Texture2D eventBowSticker;
    public Texture2D eventCustomGraphic;

    /// <summary>
    /// When this differs from lastSortType, for example after an inspector change, Update calls
    /// sortYachtEntries once.
    /// </summary>
    public enSortType sortType = enSortType.NAME;
    /// <summary>
    /// Holds the order last applied by sortYachtEntries. It starts equal to sortType, so no sort
    /// happens until sortType changes.
    /// </summary>
    enSortType lastSortType = enSortType.NAME;

    public enum enSortType {
        NAME,
        BOWNUMBER,
        /// <summary>
        /// Entries are sorted by bowNumber and the list is then reversed, so the highest bow number
        /// comes first.
        /// </summary>
        REVERSEBOWNUMBER,
    }

    /// <summary>
    /// Indexed by entry position. TextureControllerFromXml replaces the whole array,
    /// sortYachtEntries reorders it in place, and dismantleTextureBank sets it to null.
    /// </summary>
    public yachtEntry[] yachtEntries;
    public Texture2D legendHeader;

    public string dataFolder = "";
    private string mInfoTitlesIndexString = string.Empty;
    public string infoTitlesIndexString {
        get { return mInfoTitlesIndexString; }
        set { mInfoTitlesIndexString = value; }
    }

    private string devDataFolder = "devterrain";
    #endregion

    #region terrain
    // terrain
    public Vector2 gpsDataOrigin = Vector2.zero;
    /// <summary>
    /// UTM zone from the XML gps node or a coords "gpszone" line; getCoordsFile passes it to
    /// calculateOffsets.
    /// </summary>
    public int gpsXZone;

    public GameObject venueTerrain;
    /// <summary>
    /// Set true at the end of processCoordsData. ReturnTerrain downloads the coords file only while
    /// this is false.
    /// </summary>
    private bool mbHasCoords = false;
    public bool bHasCoords {
        get { return mbHasCoords; }
        set { mbHasCoords = value; }
    }

    /// <summary>
    /// TextureControllerFromXml fills these names from the terrain node. getTerrainFileName,
    /// getCoordsFile and ReturnOcean read them.
    /// </summary>
    public terrainFile terrainFiles = new terrainFile();
    private string loadedOcean = "none";

    /// <summary>
    /// Taken from a "position" line of the coords file and used to place both the asset-bundle
    /// terrain and the map patch. It stays zero until such a line is read.
    /// </summary>
    private Vector3 terrainPos;
    /// <summary>
    /// Euler rotation for the asset-bundle terrain, replaced when the coords file has a "rotation"
    /// line.
    /// </summary>
    private Vector3 terrainRot = new Vector3(270, 180, 0);
    private Vector3 terrainScale = Vector3.one;

    private Vector3 mCoastLineTarget = Vector3.zero;
    public Vector3 coastlineTarget {
        get { return mCoastLineTarget; }
        set {
            mCoastLineTarget = value;
        }
    }
    #endregion

    /// <summary>
    /// Returns the first selectableYachts object whose name equals
    /// yachtEntries[yachtNum].overrideModel. It falls back to prefab when the list is empty or
    /// nothing matches. yachtNum must be a valid index whenever selectableYachts is non-empty.
    /// </summary>
    public GameObject getYachtPrefab(int yachtNum) {
        if (selectableYachts != null && selectableYachts.Length > 0) {
            for(int i = 0; i < selectableYachts.Length; i++) {

                if (selectableYachts[i].name == yachtEntries[yachtNum].overrideModel) {
                    return selectableYachts[i];
                }
            }
        }
        return prefab;
    }

    /// <summary>
    /// Each read asks PacketProcessor for a processor of the current packetProcessorType, so the
    /// result follows the type set from XML.
    /// </summary>
    public PacketProcessor GeneratePacketProcessor 
    {
        get
        {
            return PacketProcessor.GetPacketProcessor(packetProcessorType);
        }
    }

    public void setLeaderboardGraphics() {
        StartCoroutine(SetLeaderboardGraphics());
    }

    /// <summary>
    /// Polls once per frame until the leaderboard singleton exists and then hands it legendHeader.
    /// setLeaderboardGraphics can therefore be called before the leaderboard is created.
    /// </summary>
    IEnumerator SetLeaderboardGraphics() {
        while (NGUILeaderBoard.Instance == null) {
            yield return null;
        }

        NGUILeaderBoard.Instance.SetGraphics(legendHeader);

        yield return null;
    }

    void OnDestroy() {

    }
    /// <summary>
    /// Disposes any loaded universal terrain, destroys the terrain link and clears yachtEntries.
    /// ReleaseAssetBundle then finishes asynchronously and destroys this object. returnState is
    /// passed on to StateController.triggerMemoryClear.
    /// </summary>
    public void dismantleTextureBank(bool returnState) {

        Debug.Log("Removing TextureBank: " + transform.gameObject.name);

        if (UTRterrainLoader.Instance.loadedTerrain != null) {
            // Runs as its own coroutine and is not awaited, so ReleaseAssetBundle may start before
            // disposal ends.
            StartCoroutine(UTRterrainLoader.Instance.disposeTerrain());
        }

        if (StateController.Instance.terrainLink) {
            Destroy(StateController.Instance.terrainLink);
        }

        yachtEntries = null;

        StartCoroutine(ReleaseAssetBundle(returnState));
    }

    /// <summary>
    /// Outside play mode (the class also runs in the editor) DontDestroyOnLoad is skipped, so the
    /// object survives scene loads only while playing.
    /// </summary>
    void Awake() {
        if (Application.isPlaying) {
           DontDestroyOnLoad(this);
        }

        // The text asset overwrites fields of existing yachtEntries elements; nothing here
        // allocates that array.
        if (yachtEntryList != null) {
            populateYachtEntries();
        }
    }

    /// <summary>
    /// Each '\n'-separated line is split on ';' as name;label;flag;hover, and line i writes into
    /// yachtEntries[i]. Lines of three characters or fewer are skipped, such as an empty line after
    /// a trailing '\n', but the name trimming below still runs on them first.
    /// </summary>
    void populateYachtEntries() {
        string[] yachtList = yachtEntryList.text.Split('\n');

        for (int i = 0; i < yachtList.Length; i++) {
            string[] yachtLong = yachtList[i].Split(';');


            string NAME = yachtLong[0];
            // Names longer than the leaderboard's nameTrimLength keep nameTrimLength-2 characters
            // plus "...". For example, with nameTrimLength 10 a 14-character name becomes 8
            // characters plus "...", which is 11 characters. No trimming happens if the
            // leaderboard does not exist yet.
            if (NGUILeaderBoard.Instance != null && NAME.Length > NGUILeaderBoard.Instance.nameTrimLength) {
                string chopName = string.Empty;
                for (int j = 0; j < NGUILeaderBoard.Instance.nameTrimLength - 2; j++) {
                    chopName += NAME[j];
                }
                NAME = chopName + "...";
            }

            if (yachtList[i].Length > 3) { // end of file fache
                yachtEntries[i].teamName = NAME;
                yachtEntries[i].teamLabel = yachtLong[1];
                yachtEntries[i].legendHover = yachtLong [3];

    	        // The flag is stored with a "flag_" prefix, so a third field "ABC" becomes
    	        // "flag_ABC".
    	        yachtEntries[i].flag = "flag_" + yachtLong[2];
            }
        }
    }

    // Use this for initialization
    void Start() {
        // Clears the index string each time the component starts.
        infoTitlesIndexString = string.Empty;
    }

    /// <summary>
    /// Waits for any in-flight terrainLoader to report bIsDone and then disposes it.
    /// StateController.loadedTerrain is cleared only if it names this controller's terrain file. It
    /// then destroys venueTerrain, asks StateController to clear memory, and finally destroys this
    /// GameObject.
    /// </summary>
    IEnumerator ReleaseAssetBundle(bool returnState) {

        if (terrainLoader != null) { 
            if (!terrainLoader.bIsDone) {
                Debug.Log("Waiting on terrain loader to finish");
                while (!terrainLoader.bIsDone) yield return null;
            }

            // Checked again after the wait because another ReleaseAssetBundle run, started by
            // cancelReturn or dismantleTextureBank, can null the loader in the meantime.
            if (terrainLoader != null) {
                Debug.Log("TerrainLoader Disposed");
                terrainLoader.Dispose(true);
                terrainLoader = null;
            }
        }

        if (StateController.Instance.loadedTerrain == getTerrainFileName()) {
            StateController.Instance.loadedTerrain = string.Empty;
        }
        
        if (venueTerrain != null) {
            Debug.Log("Terrain Destroyed");
            Destroy(venueTerrain);
        }

        Debug.Log("Clearing Memory");
        StateController.Instance.triggerMemoryClear(returnState);
        Destroy(gameObject);
        
    }

    
    /// <summary>
    /// Loader for the current terrain download. While it is non-null, ReturnTerrain reuses it
    /// instead of downloading again, and ReleaseAssetBundle waits on it.
    /// </summary>
    ResourceLoader terrainLoader;

    //---------------------------------------------------------------------

    private WWW www;

    //---------------------------------------------------------------------

    public int getMaxLiveRaces() {
        // Clamped so that an unset, zero or negative value still gives one live race.
        return Mathf.Max(maxLiveRaces, 1);
    }

    /// <summary>
    /// Reads one "key;a;b;c" record per line. Recognised keys set the terrain position and
    /// rotation, the coastline target (also copied to StateController), the GPS origin and zone,
    /// and TerrainPatchGenerator's corner and centre strings, tile zones and zoom levels. Unknown
    /// keys are ignored. A line that throws, for example from too few fields or a bad number, is
    /// logged and skipped, and bHasCoords is still set afterwards.
    /// </summary>
    void processCoordsData(string coords) {
        // this will process coords file
        string[] coordData = coords.Split('\n');

        // Tile zones are reset before parsing, so a file without xzone or yzone lines leaves them
        // at 0.
        TerrainPatchGenerator.Instance.xzonet = 0;
        TerrainPatchGenerator.Instance.yzonet = 0;
        foreach (string s in coordData) {
            try {
                string[] coordSeg = s.Split(';');

                if (coordSeg[0] == "position") {
                    terrainPos = new Vector3(float.Parse(coordSeg[1]), float.Parse(coordSeg[2]), float.Parse(coordSeg[3]));
                }

                if (coordSeg[0] == "rotation") {
                    terrainRot = new Vector3(float.Parse(coordSeg[1]), float.Parse(coordSeg[2]), float.Parse(coordSeg[3]));
                }

                if (coordSeg[0] == "coastlineTarg") {
                    coastlineTarget = new Vector3(float.Parse(coordSeg[1]), float.Parse(coordSeg[2]), float.Parse(coordSeg[3]));
                    StateController.Instance.coastlineTarget = coastlineTarget;
                }

                // A "gpsloc" line feeds both gpsDataOrigin here and centreLatLon below. For
                // example, "gpsloc;10.5;20.25" gives an origin of (10.5, 20.25) and a centre of
                // "10.5,20.25".
                if (coordSeg[0] == "gpsloc") {
                    gpsDataOrigin = new Vector2(float.Parse(coordSeg[1]), float.Parse(coordSeg[2]));
                }

                if (coordSeg[0] == "gpszone") {
                    gpsXZone = int.Parse(coordSeg[1]);
                }

                if (coordSeg[0] == "topleft") {
                    // The two fields are joined with a comma, so "topleft;1.5;2.5" stores
                    // "1.5,2.5".
                    TerrainPatchGenerator.Instance.startLatLon = coordSeg[1] + "," + coordSeg[2];
                }

                if (coordSeg[0] == "bottomright") {
                    TerrainPatchGenerator.Instance.endLatLon = coordSeg[1] + "," + coordSeg[2];
                }

                if (coordSeg[0] == "gpsloc") {
                    TerrainPatchGenerator.Instance.centreLatLon = coordSeg[1] + "," + coordSeg[2];
                }

                if (coordSeg[0] == "xzone") {
                    TerrainPatchGenerator.Instance.xzonet = int.Parse(coordSeg[1]);
                }

                if (coordSeg[0] == "yzone") {
                    TerrainPatchGenerator.Instance.yzonet = int.Parse(coordSeg[1]);
                }

                if (coordSeg[0] == "zoom") {
                    TerrainPatchGenerator.Instance.zoom = int.Parse(coordSeg[1]);
                }

                if (coordSeg[0] == "maxzoom") {
                    TerrainPatchGenerator.Instance.maxZoom = int.Parse(coordSeg[1]);
                }

            } catch(System.Exception e) {
                Debug.LogError("Error Parsing coords file: " + e);
            }
        }

        bHasCoords = true;
    }

    /// <summary>
    /// Kept as a field so getCoordsFile can dispose it after reading.
    /// </summary>
    WWW coordsWWW;

    Texture2D combinedTex;
    /// <summary>
    /// Set true while ReturnTerrain builds terrain, and cleared when a build branch completes or by
    /// cancelReturn.
    /// </summary>
    bool returning;

    /// <summary>
    /// UTM easting and northing of the GPS origin, written by calculateOffsets. Both are zero until
    /// then.
    /// </summary>
    private double mOffsetX = 0.0f;
    private double mOffsetY = 0.0f;
    private int mOffsetZone = 0;
    public bool bCalcOffset;

    public double offsetX { get { return mOffsetX; } }
    public double offsetY { get { return mOffsetY; } }
    public int offsetZone { get { return mOffsetZone; } }

    /// <summary>
    /// Converts the latitude and longitude to UTM through UTMConverter and stores the results.
    /// Because xzone is passed by ref, offsetZone holds whatever value xzone has after the call.
    /// </summary>
    public void calculateOffsets(float lat, float lon, int xzone) {
        double tgtx = 0;
        double tgty = 0;
        int zoneT = 0;
        
        UTMConverter.latlon2utm(lat, lon, 361.0, ref xzone, ref zoneT, out tgtx, out tgty); // this is the centre of the racecourse pulled on race load
        

        mOffsetX = tgtx;
        mOffsetY = tgty;
        mOffsetZone = xzone;
    }

    public void startReturnOcean(string eventFolder, string eventCartridge, int selectedRace) {
        // The coroutine starts only when the XML named an ocean details file.
        if (terrainFiles.oceanDetailsFilename != string.Empty) {
            StartCoroutine(ReturnOcean(eventFolder, eventCartridge, selectedRace));
        }
    }

    // dynamic Ocean textures
    IEnumerator ReturnOcean(string eventFolder, string eventCartridge, int selectedRace) {

        // Downloads the ocean XML, reads the oceanbank/values @base texture name, loads that
        // texture and gives it to cubeWaterDriver along with the oceanbank/position vector.
        // loadedUnderwaterAsset is set before the download so a repeat call for the same file does
        // nothing; it is reset to null on error so a later call can retry.
        if (terrainFiles.oceanDetailsFilename != string.Empty) {
            // if ocean settings data has been filled in then we should try and get some settings
            if (StateController.Instance.loadedUnderwaterAsset != terrainFiles.oceanDetailsFilename) {
                Debug.Log(terrainFiles.oceanDetailsFilename);
                // check it hasn't been loaded by terrain
                StateController.Instance.loadedUnderwaterAsset = terrainFiles.oceanDetailsFilename;

                WWW oceanDetailsWWW = new WWW(FileLoadManager.Instance.FormDownLoadFileString( dataFolder, terrainFiles.oceanDetailsFilename, false));
                yield return oceanDetailsWWW;
                // A download is treated as failed only when the error is both non-null and
                // non-empty.
                if (oceanDetailsWWW.error != null) {
                    if (oceanDetailsWWW.error.Length > 0) {
                        Debug.LogError("Ocean Download Error: " + oceanDetailsWWW.error);
                        StateController.Instance.loadedUnderwaterAsset = null;
                        oceanDetailsWWW.Dispose();
                        yield break;
                    }
                }

                XMLParser parser = new XMLParser();
                XMLNode xml = parser.Parse(oceanDetailsWWW.text);
                oceanDetailsWWW.Dispose();
                // The position node is read from oceanbank itself, not from the values node.
                XMLNode baseNode = xml.GetNode("oceanbank>0");

                XMLNode watersettings = baseNode.GetNode("values>0");
                if (watersettings != null) {
                   
                    string targetTexture = watersettings.GetValue("@base");


                    ResourceLoader oceanReturn = new ResourceLoader();
                    yield return StartCoroutine(oceanReturn.findTexture(FileLoadManager.Instance.FormDownLoadFileString( dataFolder, targetTexture, false), targetTexture));
                    yield return null;

                    // ResourceLoader leaves its result in thisTex. If that is null, neither the
                    // texture nor the position is applied.
                    if (oceanReturn.thisTex != null) {
                        cubeWaterDriver.Instance.setTexture(oceanReturn.thisTex);


                        // get vector4 for texture
                        XMLNode node = baseNode.GetNode("position>0");
                        if (node != null) {
                            Vector4 colorValue = getXMLVector4(node);

                            cubeWaterDriver.Instance.setTexPosition(colorValue);

                        }
                    }
                }
            }
        }
    }

    #region xml parsing
    /// <summary>
    /// Reads the r, g, b and a attributes as 0 to 255 values and divides by 255. A missing or
    /// unparsable attribute becomes 0, so an absent alpha gives a transparent colour. For example,
    /// r="255" becomes 1.0 and g="51" becomes 0.2.
    /// </summary>
    Color getXMLColor(XMLNode thisNode) {
        if (thisNode == null) {
            Debug.Log("No Node!");
        }


        float red;
        float.TryParse(thisNode.GetValue("@r"), out red);

        float green;
        float.TryParse(thisNode.GetValue("@g"), out green);

        float blue;
        float.TryParse(thisNode.GetValue("@b"), out blue);

        float alpha;
        float.TryParse(thisNode.GetValue("@a"), out alpha);

        return new Color(red / 255, green / 255, blue / 255, alpha / 255);
    }

    /// <summary>
    /// Any missing or unparsable component becomes 0.
    /// </summary>
    Vector4 getXMLVector4(XMLNode thisNode) {

        float x;
        float.TryParse(thisNode.GetValue("@x"), out x);

        float y;
        float.TryParse(thisNode.GetValue("@y"), out y);

        float z;
        float.TryParse(thisNode.GetValue("@z"), out z);

        float w;
        float.TryParse(thisNode.GetValue("@w"), out w);

        return new Vector4(x, y, z, w);
    }

    /// <summary>
    /// Reads only x, y and z; the w of the returned Vector4 is 0.
    /// </summary>
    Vector4 getXMLVector3(XMLNode thisNode) {

        float x;
        float.TryParse(thisNode.GetValue("@x"), out x);

        float y;
        float.TryParse(thisNode.GetValue("@y"), out y);

        float z;
        float.TryParse(thisNode.GetValue("@z"), out z);

        return new Vector4(x, y, z);
    }

    /// <summary>
    /// Returns 0 when the value is missing or unparsable. Callers cast the result to int, so "3.7"
    /// becomes 3.
    /// </summary>
    float getXMLFloat(XMLNode thisNode, string thisValue) {
        float resultFloat;
        float.TryParse(thisNode.GetValue(thisValue), out resultFloat); // get terrain X

        return resultFloat;
    }


    /// <summary>
    /// Ignores case and surrounding spaces, so " True " gives true; any other text gives false.
    /// </summary>
    bool getXMLBool(XMLNode thisNode, string thisValue) {
        string resultBool = thisNode.GetValue(thisValue);
        if (resultBool.ToUpper().Trim() == "TRUE") {
            return true;
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Returns androidTerrain when it is non-empty, otherwise universalTerrain. ReturnTerrain
    /// compares this name with StateController.loadedTerrain, and ReleaseAssetBundle uses it to
    /// clear that record.
    /// </summary>
    public string getTerrainFileName() {
        string terName = terrainFiles.universalTerrain;

        Debug.Log("Application Platform: " + Application.platform);

        // a specific android terrain takes priority over the universal one
        if (!string.IsNullOrEmpty(terrainFiles.androidTerrain)) return terrainFiles.androidTerrain;

        return terName;
    }

    /// <summary>
    /// Returns at once when no coords file is named. Otherwise it downloads the file, runs
    /// processCoordsData, then calculateOffsets on the resulting gpsDataOrigin and gpsXZone. An
    /// error is only logged; the text is processed only when isDone and progress is 1.
    /// </summary>
    public IEnumerator getCoordsFile() {
        Debug.Log("Processing Coords File");
        if (terrainFiles.coordsFilename == string.Empty)
            yield break;

        coordsWWW = new WWW(FileLoadManager.Instance.FormDownLoadFileString( dataFolder, terrainFiles.coordsFilename, false));
        yield return coordsWWW;
        yield return null;

        if (coordsWWW.error != null) {
            Debug.LogError("coordsWWW error: " + coordsWWW.error);
        }

        if (coordsWWW.isDone && coordsWWW.progress == 1) {
            string thisData = coordsWWW.text;
            processCoordsData(thisData);
            calculateOffsets(gpsDataOrigin.x, gpsDataOrigin.y, gpsXZone);
        }
        coordsWWW.Dispose();
    }

    

    /// <summary>
    /// Walks the hierarchy under thisObject and reassigns each material's shader to the result of
    /// Shader.Find on that shader's own name. Each child that has children is handled by a new
    /// coroutine that is not awaited.
    /// </summary>
    private IEnumerator checkShader(GameObject thisObject) {
        foreach (Transform child in thisObject.transform) {
            Renderer goChild = child.gameObject.GetComponent<Renderer>();
            if (goChild != null) {

                for (int i = 0; i < goChild.sharedMaterials.Length; i++) {
                    Debug.Log("Replacing Shader: " + goChild.sharedMaterials[i].shader.name);
                    goChild.sharedMaterials[i].shader = Shader.Find(goChild.sharedMaterials[i].shader.name);
                }
            }
            if (child.childCount > 0)
                StartCoroutine(checkShader(child.gameObject));
        }
        yield return null;
    }

    /// <summary>
    /// Returns at once when setTerrainActive is false. It disposes the previous terrain, ensures
    /// the coords are loaded so terrainPos is set, then builds by file name: ".utx" goes through
    /// UTRterrainLoader, a name containing "mapbox" in any case becomes a patch at terrainPos, and
    /// anything else is instantiated from the asset bundle. Each branch stores the object as
    /// terrainLink and venueTerrain and adds ActivateDeactivate.
    /// </summary>
    public IEnumerator ReturnTerrain() {

        if(!StateController.Instance.setTerrainActive) 
            yield break;

        if (UTRterrainLoader.Instance.loadedTerrain != null) {
            yield return StartCoroutine(UTRterrainLoader.Instance.disposeTerrain()); // wait for terrain load
        }

        if (StateController.Instance.terrainLink) {
            Destroy(StateController.Instance.terrainLink);
        }
   
        while (StateController.Instance == null || StartupConfig.Instance == null) {
            yield return null;
        }

        // From here on, every download uses devDataFolder.
        if (StartupConfig.Instance.loadDevTerrain) {
            dataFolder = devDataFolder;
        }

        // ok make sure coords loaded first
        if (!bHasCoords) {
            yield return StartCoroutine(getCoordsFile());
        }

        returning = true;
        string filename = getTerrainFileName();

        // When StateController.loadedTerrain is null the name is recorded. A matching name ends
        // the call, so a second request for the same terrain does nothing. Any other name,
        // including the empty string ReleaseAssetBundle leaves, is replaced; for example, a record
        // of "a.utx" with filename "b.utx" becomes "b.utx" and loading continues.
        if (terrainLoader == null) {

            if (StateController.Instance.loadedTerrain == null) {
                StateController.Instance.loadedTerrain = filename;
            } else {
                if (StateController.Instance.loadedTerrain == filename) {
                    yield break;
                }

                StateController.Instance.loadedTerrain = filename; // allow it to load if that has passed!
            }

            // Checked after the name is recorded, so an empty name stops before any loader is
            // created.
            if (filename == string.Empty)
                yield break;

            terrainLoader = new ResourceLoader();
            // A ".utx" name downloads a universal terrain archive; any other name downloads an
            // asset bundle. Both use the subsists flag and version from the XML.
            if (filename.Contains(".utx")) {
                yield return StartCoroutine(terrainLoader.findUniversalTerrain(FileLoadManager.Instance.FormDownLoadFileString( dataFolder, filename, false), getTerrainFileName(), terrainFiles.bTerrainSubsists, terrainFiles.version));
                yield return null;

                thisTex = terrainLoader.thisTex;
                yield return null;
            } else {
                yield return StartCoroutine(terrainLoader.findAssetBundle(FileLoadManager.Instance.FormDownLoadFileString( dataFolder, filename, false), getTerrainFileName(), terrainFiles.bTerrainSubsists, terrainFiles.version));
                yield return null;

                thisTex = terrainLoader.thisTex;
                yield return null;
            }
        }

        // Also reached with a loader left from an earlier call. The error is only logged here; the
        // asset-bundle branch checks it again.
        if (terrainLoader.error.Length < 1) {
            Debug.Log("No Download Error for Terrain");
        } else {
            Debug.Log("Terrain download error: " + terrainLoader.error);
        }

        if (filename.Contains(".utx")) {
            Debug.Log("Loading universal terrain: " + filename);
            // Waits for UTRterrainLoader to build the terrain from the downloaded zip before
            // recording the result.
            yield return StartCoroutine(UTRterrainLoader.Instance.loadTerrain(terrainLoader.zipFile,filename));
            StateController.Instance.terrainLink = UTRterrainLoader.Instance.loadedTerrain;
            StateController.Instance.terrainActive = StateController.Instance.terrainLink.AddComponent<ActivateDeactivate>();
            

            venueTerrain = StateController.Instance.terrainLink;
            if (StateController.Instance.terrainLink) {

                // The terrain is switched off straight away when StateController says terrain
                // should be inactive.
                if (!StateController.Instance.setTerrainActive) {
                    StateController.Instance.terrainActive.setOff ();
                }
            }

            Debug.Log("Terrain Loading Complete");
            returning = false;
        } else if (filename.ToLower().Contains("mapbox")) { // use this to identify map image
            Debug.Log("Loading MapBox terrain: " + filename);
            StateController.Instance.terrainLink = TerrainPatchGenerator.Instance.GeneratePatch(terrainPos);
            StateController.Instance.terrainActive = StateController.Instance.terrainLink.AddComponent<ActivateDeactivate>();
            

            venueTerrain = StateController.Instance.terrainLink;
            if (StateController.Instance.terrainLink) {

                if (!StateController.Instance.setTerrainActive) {
                    StateController.Instance.terrainActive.setOff();
                }
            }

            Debug.Log("Mapbox Terrain Loading Complete");
            returning = false;
        } else if (terrainLoader.thisAssetBundle != null && terrainLoader.error.Length < 1) {

            StateController.Instance.terrainLink = GameObject.Instantiate(terrainLoader.thisAssetBundle.mainAsset, terrainPos, Quaternion.Euler(terrainRot)) as GameObject;
            StateController.Instance.terrainActive = StateController.Instance.terrainLink.AddComponent<ActivateDeactivate>();

            venueTerrain = StateController.Instance.terrainLink;
            // The shader pass runs as its own coroutine; one frame is yielded before the active
            // check.
            StartCoroutine(checkShader(StateController.Instance.terrainLink));
            yield return null;


            if (StateController.Instance.terrainLink) {

                if (!StateController.Instance.setTerrainActive) {
                    StateController.Instance.terrainActive.setOff();
                }
            }

            // The scale of the instantiated terrain is reset to one.
            StateController.Instance.terrainLink.transform.localScale = Vector3.one;

            Debug.Log("Terrain Loading Complete");
            returning = false;
        }
    }

    /// <summary>
    /// Clears returning and releases with returnState false, which ends by destroying this
    /// controller.
    /// </summary>
    public void cancelReturn() {
        returning = false;
        Debug.Log("Return Cancelled");
        StartCoroutine(ReleaseAssetBundle(false));
    }

    /// <summary>
    /// Because of ExecuteInEditMode this also runs in the editor, so changing sortType in the
    /// inspector reorders the array.
    /// </summary>
    void Update() {
        if (lastSortType != sortType) {
            sortYachtEntries();
        }
    }

    /// <summary>
    /// Copies the entries into a list, sorts it, and writes it back into the same array slots. It
    /// then records lastSortType so the sort runs once per change. List.Sort is not stable, so
    /// entries with equal keys may swap places.
    /// </summary>
    void sortYachtEntries() {
        List<yachtEntry> targetYachts = new List<yachtEntry>();

        for (int i = 0; i < yachtEntries.Length; i++) {
            targetYachts.Add(yachtEntries[i]);
        }

        if (sortType == enSortType.NAME) {
            targetYachts.Sort(SortByName);
        } else if (sortType == enSortType.BOWNUMBER) {
            targetYachts.Sort(SortByBowNumber);
        } else if(sortType == enSortType.REVERSEBOWNUMBER) {
            // For example, bows 3, 1, 2 sort to 1, 2, 3 and are reversed to 3, 2, 1.
            targetYachts.Sort(SortByBowNumber);
            targetYachts.Reverse();
        }

        for (int i = 0; i < targetYachts.Count; i++) {
            yachtEntries[i] = targetYachts[i];
        }

        lastSortType = sortType;
    }

    static int SortByName(yachtEntry o1, yachtEntry o2) {
        return o1.teamName.CompareTo(o2.teamName);
    }

    static int SortByBowNumber(yachtEntry o1, yachtEntry o2) {
        return o1.bowNumber.CompareTo(o2.bowNumber);
    }

    // get the yacht colours
    public Color getBoatColour(int boat, int boatClass) {
        // The colour comes from the entry at index boat, which must be in range.
        return yachtEntries[boat].colour;
    }

    /// <summary>
    /// Returns the first entry with an exact bow match. Failing that, it returns the first entry
    /// with a negative bow number, otherwise 0. For example, with bows [5, -1, 7], bow 7 gives 2
    /// and bow 9 gives 1.
    /// </summary>
    public int getBoatEntryByBowNumber(int bowNumber) {
        for (int i = 0; i < yachtEntries.Length; i++) {
            if (bowNumber == yachtEntries[i].bowNumber) {
                return (i);
            }
        }

        for (int i = 0; i < yachtEntries.Length; i++) {
            if (yachtEntries[i].bowNumber < 0) { // SOLO
                return (i);
            }
        }

        return 0;
    }

    // get the boat sails texture
    public Texture2D getSailTexture(int boat, int team) {
        // team is 1-based and is clamped into the array. With 4 entries, team 6 gives index 3, and
        // team 0 gives index 0.
        team = Mathf.Clamp(team - 1, 0, yachtEntries.Length - 1);

        return yachtEntries[team].boatTexture;
    }

    public Texture2D getCrewTexture(int team) {
        // A single crew texture is shared by all teams; otherwise the same 1-based clamp as for
        // sails applies.
        if (crewTextures == null) return null;
        if (crewTextures.Length == 1) return crewTextures[0];
        return crewTextures[Mathf.Clamp(team - 1, 0, crewTextures.Length - 1)];
    }

    private string strBool(bool state) {
        if (state) {
            return "TRUE";
        }
        return "FALSE";
    }

    private string getSimpleFilename(string thisName) {
        // Keeps the text before the first '.', so "a.b.png" gives "a".
        string[] segments = thisName.Split('.');
        return segments[0];
    }

    Texture2D[] crewTextures;

    #region xml 
    public void GenerateTBXML() {

    }
    #endregion

    #region processing xml

    /// <summary>
    /// Loads one texture by path through a new ResourceLoader and leaves it in the shared thisTex
    /// field. Callers read that field right after awaiting this call, so loads must be awaited one
    /// at a time.
    /// </summary>
    public IEnumerator findObject(string thisItem, string dataPath) {
        ResourceLoader ourLoader = new ResourceLoader();
        yield return StartCoroutine(ourLoader.findTexture(thisItem));
        yield return null;

        thisTex = ourLoader.thisTex;
        yield return null;
    }

    private Texture2D thisTex;


    /// <summary>
    /// While methodLoading is set, each frame sends the message and menuPingFactor to the UI menu
    /// handler if it exists, otherwise to the NGUI one. The loop ends once TextureControllerFromXml
    /// clears the flag.
    /// </summary>
    IEnumerator pingMainMenu() {
        while (StateController.Instance.methodLoading) {
            if (UI_MainMenuHandler.Instance != null)
                UI_MainMenuHandler.Instance.setHardLoadingDetails("Downloading Updates...", menuPingFactor, false);
            else
                NGUI_MainMenuHandler.Instance.setHardLoadingDetails("Downloading Updates...", menuPingFactor, false);
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Fraction of yacht nodes processed so far, from 0 to 1.
    /// </summary>
    float menuPingFactor;

    /// <summary>
    /// Handles optional values, images, gps, terrain and yachts nodes. An image is fetched only
    /// when its name is non-empty and differs from the current texture's name without extension;
    /// colorBoard must already be assigned because its name is read. Yacht textures are reused by
    /// name from the old entries before any download, and the new array replaces yachtEntries at
    /// the end.
    /// </summary>
    public IEnumerator TextureControllerFromXml(XMLNode baseNode, string dataPath) {
        StateController.Instance.methodLoading = true;
        StartCoroutine(pingMainMenu());

        // Asks Unity to give the background loads that follow high priority.
        Application.backgroundLoadingPriority = ThreadPriority.High;

        StateController.Instance.methodLoading = true;
        XMLNode tbsettings = baseNode.GetNode("values>0");
        if (tbsettings != null) {
            packetProcessorType = PacketProcessor.GetPacketProcessorType(tbsettings.GetValue("@processor"));
            fleetRacing = getXMLBool(tbsettings, "@fleetRacing");
            lvFleetRacing = getXMLBool(tbsettings, "@lvFleetRacing");
            maxLiveRaces = (int) getXMLFloat(tbsettings, "@maxLiveRaces");
            dataFolder = tbsettings.GetValue("@dataFolder");
        }

        XMLNode bankimgs = baseNode.GetNode("images>0");
        if (bankimgs != null) {
            string thisBoard = bankimgs.GetValue("@colboard");
            Debug.Log("XML Colorboard: " + thisBoard);

            // For example, a colorBoard named "board" with an XML value of "board.png" counts as
            // the same and skips the download.
            if (colorBoard.name != System.IO.Path.GetFileNameWithoutExtension(thisBoard) && thisBoard != string.Empty) {
                Debug.Log("\t\tNeed to get colourboard");
                yield return StartCoroutine(findObject(thisBoard, dataPath));
                colorBoard = thisTex; yield return null;

            }

            string thisHeader = bankimgs.GetValue("@header");
            // The header is replaced only when a legendHeader is already assigned.
            if (legendHeader != null && legendHeader.name != System.IO.Path.GetFileNameWithoutExtension(thisHeader) && thisHeader != string.Empty) {
                Debug.Log("\t\tNeed to get legendHeader");
                yield return StartCoroutine(findObject(thisHeader, dataPath));
                legendHeader = thisTex; yield return null;
            }

            string thisBowSticker = bankimgs.GetValue("@bowsticker");

            // A missing sticker counts as needing a download.
            if ((eventBowSticker == null || eventBowSticker.name != System.IO.Path.GetFileNameWithoutExtension(thisBowSticker)) && thisBowSticker != string.Empty) {
                Debug.Log("\t\tNeed to get thisBowSticker");
                yield return StartCoroutine(findObject(thisBowSticker, dataPath));
                eventBowSticker = thisTex;
                yield return null;
            }

            string thisEventGraphic = bankimgs.GetValue("@eventcustomgraphic");

            if ((eventCustomGraphic == null || eventCustomGraphic.name != System.IO.Path.GetFileNameWithoutExtension(thisEventGraphic)) && thisEventGraphic != string.Empty && thisEventGraphic != null) {
                Debug.Log("\t\tNeed to get thisEventGraphic");
                yield return StartCoroutine(findObject(thisEventGraphic, dataPath));
                eventCustomGraphic = thisTex;
                if (eventCustomGraphic != null) {
                    // The custom graphic gets trilinear filtering and the anisoLevel shown.
                    eventCustomGraphic.filterMode = FilterMode.Trilinear;
                    eventCustomGraphic.anisoLevel = 12;
                }
                yield return null;
               
            }
        }

        



        // getCoordsFile passes these to calculateOffsets unless coords "gpsloc" or "gpszone" lines
        // override them.
        XMLNode gpssettings = baseNode.GetNode("gps>0");
        if (gpssettings != null) {
            gpsDataOrigin.x = getXMLFloat(gpssettings, "@xpos");
            gpsDataOrigin.y = getXMLFloat(gpssettings, "@ypos");
            gpsXZone = (int) getXMLFloat(gpssettings, "@xzone");
        }

        XMLNode terrainnode = baseNode.GetNode("terrain>0");
        if (terrainnode != null) {


            terrainFiles.bTerrainSubsists = getXMLBool(terrainnode, "@subsists");
            // The version is read as a float and cast, so "2" gives 2.
            terrainFiles.version = (int) getXMLFloat(terrainnode, "@version");

            XMLNode resourceNode = terrainnode.GetNode("ocean>0");
            if (resourceNode != null) {

                terrainFiles.oceanDetailsFilename = resourceNode.GetValue("@details");
            }
            
            resourceNode = terrainnode.GetNode("coords>0");
            if (resourceNode != null) {
                terrainFiles.coordsFilename = resourceNode.GetValue("@url");
            }

            // Per-platform names are stored as read; getTerrainFileName reads the android and
            // universal ones.
            resourceNode = terrainnode.GetNode("ipad>0");
            if (resourceNode != null) {
                terrainFiles.iPadTerrain = resourceNode.GetValue("@url");
            }

            resourceNode = terrainnode.GetNode("iphone>0");
            if (resourceNode != null) {
                terrainFiles.iPhoneTerrain = resourceNode.GetValue("@url");
            }

            resourceNode = terrainnode.GetNode("android>0");
            if (resourceNode != null) {
                terrainFiles.androidTerrain = resourceNode.GetValue("@url");
            }

            resourceNode = terrainnode.GetNode("web>0");
            if (resourceNode != null) {
                terrainFiles.webTerrain = resourceNode.GetValue("@url");
            }

            resourceNode = terrainnode.GetNode("wgl>0");
            if (resourceNode != null) {
                terrainFiles.wglTerrain = resourceNode.GetValue("@url");
            }

            resourceNode = terrainnode.GetNode("standalone>0");
            if (resourceNode != null) {
                terrainFiles.standaloneTerrain = resourceNode.GetValue("@url");
            }

            resourceNode = terrainnode.GetNode("universal>0");
            if (resourceNode != null) {
                terrainFiles.universalTerrain = resourceNode.GetValue("@url");
            }
        }

        XMLNode yachtBase = baseNode.GetNode("yachts>0");
        if (yachtBase != null) {
            XMLNodeList yachtsNode = yachtBase.GetNodeList("yacht");
            int yachtNum = 0;
            List<yachtEntry> newYachts = new List<yachtEntry>();

            foreach (XMLNode yachtUnit in yachtsNode) {
                yachtNum++;
                // update ping factor
                menuPingFactor = (float)yachtNum / (float)yachtsNode.Count;

                yachtEntry newYacht = new yachtEntry();

                // The bow number is read as a float and cast to int, so a missing bow gives 0.
                newYacht.bowNumber = (int) getXMLFloat(yachtUnit, "@bow");
                newYacht.teamName = yachtUnit.GetValue("@name");
                newYacht.legendHover = yachtUnit.GetValue("@legendhover");

                newYacht.teamLabel = yachtUnit.GetValue("@teamLabel");
                newYacht.flag = yachtUnit.GetValue("@flag");
                newYacht.overrideModel = yachtUnit.GetValue("@overridemodel");

                XMLNode colorNode = yachtUnit.GetNode("color>0");
                if (colorNode != null) {
                    newYacht.colour = getXMLColor(colorNode);
                }

                XMLNode customData = yachtUnit.GetNode("customdata>0");
                if (customData != null) {
                    XMLNodeList dataPoints = customData.GetNodeList("dat");
                    foreach (XMLNode dataPoint in dataPoints) {
                        string thisKey = dataPoint.GetValue("@key");
                        string thisValue = dataPoint.GetValue("@value");

                        // Custom pairs are kept in document order, and duplicate keys are kept as
                        // well.
                        customBoatData newData = new customBoatData(thisKey, thisValue);
                        newYacht.customData.Add(newData);
                    }
                }
            
                XMLNode texNode = yachtUnit.GetNode("tex>0");
                if (texNode != null) {
                    string newTex = texNode.GetValue("@name");
                    // Compared without extension against boatTexture names in the current
                    // yachtEntries, which are still the old entries until the end. A match reuses
                    // the texture with no download; because the loop scans every entry, the last
                    // match wins.
                    string shortName = System.IO.Path.GetFileNameWithoutExtension(newTex);

                    bool bSetFound = false;
                    for (int i = 0; i < yachtEntries.Length; i++) {
                        if (yachtEntries[i] != null)
                            if (yachtEntries[i].boatTexture != null)
                                if (yachtEntries[i].boatTexture.name == shortName) {
                                    bSetFound = true;
                                    newYacht.boatTexture = yachtEntries[i].boatTexture;
                                }
                    }

                    if (!bSetFound) {
                        yield return StartCoroutine(findObject(newTex, dataPath));
                        newYacht.boatTexture = thisTex;
                    }
                    yield return null;
                }

                // Flag names of four characters or fewer, including null and empty, get no flag
                // texture.
                if (newYacht.flag != null && newYacht.flag.Length > 4) {
                    string shortName = System.IO.Path.GetFileNameWithoutExtension(newYacht.flag);

                    bool bSetFound = false;
                    for (int i = 0; i < yachtEntries.Length; i++) {
                        if (yachtEntries[i] != null)
                            if (yachtEntries[i].flagTexture != null)
                                if (yachtEntries[i].flagTexture.name == shortName) {
                                    bSetFound = true;
                                    newYacht.flagTexture = yachtEntries[i].flagTexture;
                                }
                    }

                    if (!bSetFound) {
                        yield return StartCoroutine(findObject(newYacht.flag, dataPath));
                        newYacht.flagTexture = thisTex;
                    }

                    yield return null;
                }

                newYachts.Add(newYacht);
            
            }
            
            // The new array is in XML order. lastSortType is unchanged, so no re-sort happens
            // unless sortType already differs.
            yachtEntries = newYachts.ToArray();
        }

        // Ends the pingMainMenu loop.
        StateController.Instance.methodLoading = false;

        yield return null;
    }
    #endregion
}
