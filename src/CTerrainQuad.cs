/*
 * Each component is one node of a terrain quadtree. CreateQuad reads node records depth-first from
 * a packed byte stream, builds child GameObjects recursively, and stores each node's cell, bounds
 * and per-quadrant flags. QuadUpdate runs from the root and recurses into its children. It
 * frustum-culls each node, decides whether to draw the node or refine to its children by comparing
 * screen-pixel size with texel size, and starts mesh and texture downloads through
 * FileLoadManager. It also builds a 4x4 mask that tells the material which sub-areas a node must
 * cover for children that cannot draw themselves. Subtrees kept in separate index files are
 * fetched on demand and attached in TerrainQuadLoaded, and the height queries walk the same tree
 * by quadrant.
 */
using UnityEngine;

public class CTerrainQuad : MonoBehaviour
{
    #region member vars
    /// <summary>
    /// The parent sets this in QuadUpdate. An inactive node hides itself and its children and
    /// returns early.
    /// </summary>
    public bool mActive;
    public int mLevel;
    public int mCellX;
    public int mCellY;
    /// <summary>
    /// Sent to the material as _MaskMat. It is Matrix4x4.zero while the node is not drawn,
    /// GlobalSettings One when the node draws its whole area, and a composed or Submask-based mask
    /// when it covers only parts for its children.
    /// </summary>
    public Matrix4x4 mMaskVal;
    private Matrix4x4 mLastMaskVal;
    /// <summary>
    /// CreateQuadMesh sets both statuses to LOADING, and each load callback sets its own status to
    /// LOADED. Loaded needs both statuses LOADED, while LoadingOrLoaded needs only one of them to
    /// have left NOTLOADED.
    /// </summary>
    public LoadingStatus mMeshStatus = LoadingStatus.NOTLOADED;
    public LoadingStatus mTextureStatus = LoadingStatus.NOTLOADED;
    public CTerrainObject mRootNode;

    public double mMetresPerPixel;
    public bool mIsLeafNode;
    public bool mVisible;
    public bool mRenderMe;
    /// <summary>
    /// Set when this node should be drawn but has no loaded data yet, so that the parent covers
    /// this area through its mask.
    /// </summary>
    public bool mNeedParentRender;
    public double mLeftX;
    public double mBotY;
    public double mWidth;

	/// <summary>
	/// 0 when children are absent or were built inline. 128 when children exist but the stream ran
	/// out of depth here, so they live in separate index files. 129 once those files have been
	/// requested.
	/// </summary>
	public byte		 mHasSubtreeFiles = 0;

    /// <summary>
    /// The child arrays are indexed by quadrant: 0 and 1 are the low-cellY row and 2 and 3 the high
    /// row, and even indices are the low-x column.
    /// </summary>
    public CTerrainQuad[] mChild = new CTerrainQuad[4];
    public bool[] mChildExists = new bool[4];
    public bool[] mHasData = new bool[4];
    /// <summary>
    /// Keeps each subtree file from being requested more than once for the same slot.
    /// </summary>
    public bool[] mChildLoadrequested = new bool[4];

    /// <summary>
    /// The root's frame count at the last update that pushed a mask to the renderer, or -1 if that
    /// has never happened.
    /// </summary>
    public int mLastRendered = -1;

        /// <summary>
        /// Box in root-offset coordinates. Its y range comes from the node header, not from the
        /// mesh.
        /// </summary>
        private Bounds boundingBox;
      private Renderer rend = null;
        private Collider coll = null;

    #endregion

    #region Properties
    public bool Loaded
    {
        get
        {
            return (mMeshStatus == LoadingStatus.LOADED && mTextureStatus == LoadingStatus.LOADED);
        }
    }

    public bool LoadingOrLoaded
    {
        get
        {
            return ((mMeshStatus != LoadingStatus.NOTLOADED) || (mTextureStatus != LoadingStatus.NOTLOADED));
        }
    }
    #endregion

    #region MonoBehaviour methods
    void Awake()
    {
        // Gives the mask a value before CreateQuad runs.
        mMaskVal = GlobalSettings.Instance.One;
    }

    /// <summary>
    /// Frees the mesh instance, the collider, and the material together with its texture, in the
    /// same way as UnloadMeshAndTexture.
    /// </summary>
    void OnDestroy()
    {
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        if (mf != null)
        {
            GameObject.Destroy(mf.mesh);
            GameObject.Destroy(mf);
        }
        if (GetComponent<Collider>() != null)
        {
            GameObject.Destroy(GetComponent<Collider>());
            coll = null;
        }
        if (rend != null)
        {            
            GameObject.Destroy(rend.sharedMaterial.mainTexture);
            GameObject.Destroy(rend.sharedMaterial);
            GameObject.Destroy(rend);
        }
    }
    #endregion

    #region utility funcs
    /// <summary>
    /// Example: level 3, cell (12, 7) gives "terrainIndex_03_00012_00007.bin". The same name is
    /// used for child GameObjects and for subtree files.
    /// </summary>
    public static string GenerateQuadFilename(int level, int cellX, int cellY)
    {
		return "terrainIndex_" + level.ToString("D2") + "_" + cellX.ToString("D5") + "_" + cellY.ToString("D5") + ".bin";
    }

	/// <summary>
	/// Only records the flag. QuadUpdate does the actual hiding.
	/// </summary>
	public void SetActive(bool active)
    {
		if(active != mActive)
		{
			mActive = active;
		}
    }

    /// <summary>
    /// The collider follows the renderer, so hidden quads also drop out of raycasts and physics.
    /// </summary>
    public void SetVisible(bool visible)
    {
        if(rend)
        {
            rend.enabled = visible;
        }
        if(coll)
        {
            coll.enabled = visible;
        }
    }
    #endregion

    #region Initialization & Load Process

    /// <summary>
    /// Reads one 5-byte node record at idx, moves idx past it, then recurses into the existing
    /// children in order 0 to 3, so the stream must be a pre-order walk in that same child order.
    /// treeDepth counts the levels, including this one, that the stream holds. The cell origin,
    /// width and metres-per-pixel come from root.
    /// </summary>
    public void CreateQuad(byte[] data, ref int idx, int treeDepth, int level, int cellX, int cellY, CTerrainObject root)
    {
        mRootNode = root;
        GlobalSettings.Instance.QuadsCreated++;

        root.GetCellOriginWidthAndMPP(level, cellX, cellY, out mLeftX, out mBotY, out mWidth, out mMetresPerPixel);

        mCellX = cellX;
        mCellY = cellY;
        mLevel = level;

		mMaskVal = GlobalSettings.Instance.One;

        byte hdrByte;
        double yLo, yHi;
        int y0, y1;

        // The low nibble marks which quadrants have data at this level, and the high nibble marks
        // which child nodes exist. Example: 0x3F means all four quadrants have data and only
        // children 0 and 1 exist.
        hdrByte = data[idx];
        mHasData[0] = ((hdrByte & 0x01) != 0);
        mHasData[1] = ((hdrByte & 0x02) != 0);
        mHasData[2] = ((hdrByte & 0x04) != 0);
        mHasData[3] = ((hdrByte & 0x08) != 0);

        mChildExists[0] = ((hdrByte & 0x10) != 0);
        mChildExists[1] = ((hdrByte & 0x20) != 0);
        mChildExists[2] = ((hdrByte & 0x40) != 0);
        mChildExists[3] = ((hdrByte & 0x80) != 0);

        // Two little-endian 16-bit words, where the low 14 bits minus 7000 give the minimum and
        // maximum height. Example: bytes 0x58 0x1B read as 7000, giving height 0, and 0x4C 0x1D
        // read as 7500, giving 500.
        y0 = (data[idx + 1] | (data[idx + 2] << 8));
        y1 = (data[idx + 3] | (data[idx + 4] << 8));

        yLo = ((y0 & 0x3fff) - 7000);
        yHi = ((y1 & 0x3fff) - 7000);

        idx = idx + 5;

        // Subtracting the root's world offset keeps the single-precision positions near the
        // origin. The transform sits at the cell's minimum corner with y 0.
        double minX = mLeftX - mRootNode.mWorldOffsetX;
        double minZ = mBotY - mRootNode.mWorldOffsetY;

        transform.position = new Vector3((float)minX, 0.0f, (float)minZ);

        try
        {
            boundingBox.SetMinMax(new Vector3((float)minX, (float)yLo, (float)minZ), new Vector3((float)(minX + mWidth), (float)yHi, (float)(minZ + mWidth)));
        }
        catch (System.Exception ex)
        {
			Debug.Log(ex.Message);
        }
        mVisible = false;
        mRenderMe = false;
        mChild[3] = mChild[2] = mChild[1] = mChild[0] = null;

        mIsLeafNode = !(mChildExists[0] || mChildExists[1] || mChildExists[2] || mChildExists[3]);
        treeDepth--;

        // After the decrement, treeDepth 0 means this node is the last level held in this stream,
        // so any children must come from their own files.
        if (!mIsLeafNode && treeDepth == 0)
        {
           mHasSubtreeFiles = 128;
        }
        else
        {
           mHasSubtreeFiles = 0;
        }

        if (!mIsLeafNode && treeDepth > 0)
        {
            GameObject go;
            for (int ii = 0; ii < 4; ii += 1)
            {
                if (mChildExists[ii])
                {
                    // Each child cell doubles x and adds ii % 2, and doubles y and adds 1 for ii 2
                    // and 3. Example: parent (3, 5) child 3 becomes (7, 11) at level + 1.
                    go = new GameObject(GenerateQuadFilename(level + 1, cellX * 2 + ii % 2, cellY * 2 + ((ii < 2) ? 0 : 1)));
                    go.layer = 8;
                    mChild[ii] = go.AddComponent<CTerrainQuad>();
                    mChild[ii].CreateQuad(data, ref idx, treeDepth, level + 1, cellX * 2 + ii % 2, cellY * 2 + ((ii < 2) ? 0 : 1), root);
                    if (mChild[ii])
                    {
                       mChild[ii].transform.parent = transform;
                    }                    
                }
            }
        }
    }

    /// <summary>
    /// Both statuses become LOADING before the requests are made, so LoadingOrLoaded stops
    /// QuadUpdate from asking again while downloads are pending. These paths put the cellY folder
    /// before the cellX file, in the form levelLL/YYYYY/XXXXX.
    /// </summary>
    public void CreateQuadMesh()
    {
        mMeshStatus = LoadingStatus.LOADING;
        mTextureStatus = LoadingStatus.LOADING;

        string meshFile = mRootNode.terrainFolder + "level" + mLevel.ToString("D2") + "/" + mCellY.ToString("D5") + "/" + mCellX.ToString("D5") + ".msh";
        string textureFile = mRootNode.terrainFolder + "level" + mLevel.ToString("D2") + "/" + mCellY.ToString("D5") + "/" + mCellX.ToString("D5") + ".jpg";
        FileLoadManager.Instance.GetFile(FileType.Data, meshFile, MeshHasLoaded, null);
        FileLoadManager.Instance.GetFile(FileType.Data, textureFile, TextureHasLoaded, null);
    }

    /// <summary>
    /// On a null result this returns with mMeshStatus still LOADING, so this quad will not request
    /// the mesh again.
    /// </summary>
    protected void MeshHasLoaded(WWW www, object dummyArgs)
    {
        if (www == null)
        {
            Debug.Log("Null WWW");
            return;
        }

        MeshFilter mf = gameObject.AddComponent<MeshFilter>();
        MeshCreator.CreateMeshYUP(www.bytes, mf);
        // Without mesh colliders, the BoxCollider spans the header's height range. Its center is
        // local, so x and z use half the width, while y takes the box center directly because the
        // transform sits at y 0.
        if (mRootNode.AddMeshColliders)
        {
            coll = gameObject.AddComponent<MeshCollider>();
        }
        else
        {
            BoxCollider bc = gameObject.AddComponent<BoxCollider>();
            bc.size = boundingBox.size;
            Vector3 cntr = bc.center;
            cntr.Set((float)(mWidth * 0.5), boundingBox.center.y, (float)(mWidth * 0.5));
            bc.center = cntr;
            coll = bc;
        }
        // The new collider copies the renderer's enabled state. Without a renderer it keeps its
        // default state.
        if (rend && coll)
        {
            coll.enabled = rend.enabled;
        }
        mMeshStatus = LoadingStatus.LOADED;
        // Whichever of the mesh and texture callbacks finishes second sees Loaded as true and
        // registers the quad with the root, so each load registers only once.
        if (Loaded)
        {
            mRootNode.AddQuadToListOfLoadedQuads(this);
        }
    }

    protected void TextureHasLoaded(WWW www, object dummyArgs)
    {
        if (www == null)
        {
            Debug.Log("Null WWW");
            return;
        }

        rend = gameObject.AddComponent<MeshRenderer>();
		// Every quad assigns the same material instance from GlobalSettings and writes _MaskMat
		// and its main texture on it.
		rend.sharedMaterial = GlobalSettings.Instance.QuadMaterialInstance;
        rend.sharedMaterial.SetMatrix("_MaskMat", GlobalSettings.Instance.One);
        rend.castShadows = false;
        rend.receiveShadows = true;

        Texture2D tex;
        try
        {
            // The texture format depends on cell x parity: even columns use RGB24 and odd columns
            // use DXT1, both 512 square without mipmaps.
            if (mCellX % 2 == 0)
            {
                tex = new Texture2D(512, 512, TextureFormat.RGB24, false);
            }
            else
            {
                tex = new Texture2D(512, 512, TextureFormat.DXT1, false);
            }
        }
        catch(System.Exception ex)
        {
            Debug.Log(ex.Message);
            return;
        }

        www.LoadImageIntoTexture(tex);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.anisoLevel = 9;
        if (tex)
        {
            rend.sharedMaterial.mainTexture = tex;
        }
        mTextureStatus = LoadingStatus.LOADED;
        GlobalSettings.Instance.TexturesLoaded++;
        if (Loaded)
        {
            mRootNode.AddQuadToListOfLoadedQuads(this);
        }
    }

    /// <summary>
    /// Reverses CreateQuadMesh so QuadUpdate can load the quad again. mMeshStatus always returns to
    /// NOTLOADED, but mTextureStatus does so only when a renderer was present.
    /// </summary>
    public void UnloadMeshAndTexture()
    {
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        if (mf != null)
        {
            GameObject.Destroy(mf.mesh);
            GameObject.Destroy(mf);
        }
        if (GetComponent<Collider>() != null)
        {
            GameObject.Destroy(GetComponent<Collider>());
            coll = null;
        }
        mMeshStatus = LoadingStatus.NOTLOADED;
        if (rend != null)
        {
			GameObject.Destroy(rend.sharedMaterial.mainTexture);
			GameObject.Destroy(rend.sharedMaterial);
            GameObject.Destroy(rend);
            rend = null;
            mTextureStatus = LoadingStatus.NOTLOADED;
        }
    }

    /// <summary>
    /// Returns true when the current collider is already a MeshCollider. Otherwise it replaces any
    /// other collider with a new MeshCollider, matches its enabled state to the renderer, and
    /// returns false.
    /// </summary>
    public bool EnsureHasMeshCollider()
    {
        if (coll != null)
        {
            if (coll.GetType() == typeof(MeshCollider))
            {
                return true;
            }
            coll.enabled = false;
            Object.Destroy(coll);
            coll = null;
        }

        coll = gameObject.AddComponent<MeshCollider>();

        if (coll == null)
        {
            coll = null;
        }
        if (rend && coll)
        {
            coll.enabled = rend.enabled;
        }

        return false;
    }
    #endregion

    #region Per frame updates
    public void QuadUpdate()
    {
        // Clearing this node's and its children's render state first means that a node which
        // returns early, or decides to draw itself, leaves no child visible from an earlier
        // update.
        mRenderMe = false;
        SetVisible(false);

        mNeedParentRender = false;

        for (int ii = 0; ii < 4; ii++)
        {
            if (mChild[ii] != null)
            {
                mChild[ii].SetVisible(false);
                mChild[ii].mRenderMe = false;
            }
        }

        if (!mActive)
        {
            return;
        }

        mVisible = GeometryUtility.TestPlanesAABB(mRootNode.frustrumPlanes, boundingBox);

        bool checkChildren = false;

        bool shouldRender = !mRootNode.mDisableQuadLoading;

        if (mVisible)
        {
            bool choseChildren = false;

            if (!mIsLeafNode)
            {
                float dist = DistanceFromBoundingBox(mRootNode.sceneCamara.transform.position);
                if (dist > 0.0f)
                {
                    // Distance times mOneScreenPixelWidthB gives the ground size of one screen
                    // pixel, and dividing that by mMetresPerPixel gives texels per screen pixel.
                    // Example: 0.001 at 500 m gives 0.5 m, and with mMetresPerPixel 2 that is 0.25
                    // texels, which is below 0.5, so the children are chosen. A camera inside the
                    // box (distance 0) always refines.
                    double metresPerScreenPixel = mRootNode.mOneScreenPixelWidthB * dist;
                    double texelsPerScreenPixel = (metresPerScreenPixel / mMetresPerPixel);
                    if (texelsPerScreenPixel < 0.5)
                    {
                        choseChildren = true;
                    }
                    else
                    {
                        choseChildren = false;
                    }
                }
                else
                {
                    choseChildren = true;
                }
				
                // Subtree files are requested only once, as 128 moves to 129. Each requested slot
                // is flagged, and the result is attached in TerrainQuadLoaded.
                if (choseChildren && mHasSubtreeFiles == 128)
                {
                    mHasSubtreeFiles = 129;
                    for (int ii = 0; ii < 4; ++ii)
                    {
                        if (mChildExists[ii] && !mChild[ii] && !mChildLoadrequested[ii])
                        {
                            TerrainCallbackArgs args = new TerrainCallbackArgs();
                            args.tObj = mRootNode;
                            args.quadRefIdx = ii;
                            args.parent = transform;

                            args.level = mLevel + 1;
                            args.cellX = mCellX * 2 + ii % 2;
                            args.cellY = mCellY * 2 + ((ii < 2) ? 0 : 1);

                            RequestTerrainQuadLoad(args);
                            mChildLoadrequested[ii] = true;
                        }
                    }
                }
            }

            mMaskVal = Matrix4x4.zero;

            if (!choseChildren)
            {
                mRenderMe = true;

                mMaskVal = GlobalSettings.Instance.One;
                // No download has started yet, so one starts if a slot is free and quad loading is
                // enabled. Meanwhile the parent is flagged to cover this area.
                if (!LoadingOrLoaded)
                {
                    if (FileLoadManager.Instance.HasDownloadSlot && shouldRender)
                    {
                        CreateQuadMesh();
                    }
                    mNeedParentRender = true;
                }
                else
                {
                    SetVisible(true);
                }

                // An unloaded node falls back to its children when none of the existing children
                // is unloaded. The loop also reaches 4 when every child slot is empty.
                if (!Loaded && !mIsLeafNode)
                {
                    int ii = 0;
                    for (; ii < 4; ii++)
                    {
                        if (mChild[ii] && !mChild[ii].Loaded)
                        {
                            break;
                        }
                    }
                    if (ii == 4)
                    {
                        mNeedParentRender = false;
                        choseChildren = true;
                        mRenderMe = false;
                        SetVisible(false);
                    }
                }
                mRootNode.KeepTrackOfNearestDistance(boundingBox);
            }
            else
            {
                mRenderMe = false;
                SetVisible(false);
            }

            // Children are activated only when refining. Inactive children hide themselves in
            // their own QuadUpdate.
            for (int ii = 0; ii < 4; ++ii)
            {
                if (mChild[ii])
                {
                    mChild[ii].SetActive(choseChildren);
                }
            }
            for (int ii = 0; ii < 4; ++ii)
            {
                if (mChild[ii])
                {
                    mChild[ii].QuadUpdate();
                }
            }
            // Children have already updated, so their mNeedParentRender and mMaskVal are current.
            if (choseChildren && !mRenderMe)
            {
                mMaskVal = Matrix4x4.zero;
                for (int ii = 0; ii < 4; ++ii)
                {
                    if (mChild[ii] != null)
                    {
                        if (mChild[ii].mNeedParentRender)
                        {
                            Matrix4x4 m = mChild[ii].mMaskVal;

                            int col = (ii % 2 == 0) ? 0 : 2;
                            int row = (ii < 2) ? 0 : 2;

                            for (int jj = 0; jj < 2; ++jj)
                            {
                                for (int kk = 0; kk < 2; ++kk)
                                {
                                    // Each needy child's 4x4 mask is shrunk to a 2x2 block by
                                    // summing 2x2 groups, then placed in this node's quadrant.
                                    // Example: child 1 writes columns 2-3 of rows 0-1, with
                                    // mMaskVal[0,2] = m[0,0] + m[1,0] + m[0,1] + m[1,1].
                                    mMaskVal[row + kk, col + jj] = m[kk * 2, jj * 2] + m[kk * 2 + 1, jj * 2] + m[kk * 2, jj * 2 + 1] + m[kk * 2 + 1, jj * 2 + 1];
                                }
                            }
                            mRenderMe = true;
                        }
                    }
                    else if (mHasData[ii])
                    {                        
                        // When the child object is absent but this level has data for the
                        // quadrant, the half-size box for that quadrant is culled, using ii / 2
                        // for the row to match the ii < 2 rule. If the box is visible, the rows of
                        // Submask[ii] are added to the mask.
                        Vector3 minPt = new Vector3((float)((mLeftX - mRootNode.mWorldOffsetX) + (ii % 2) * (mWidth / 2.0)), boundingBox.min.y, (float)((mBotY - mRootNode.mWorldOffsetY) + (ii / 2) * (mWidth / 2.0)));
                        Vector3 maxPt = new Vector3((float)(minPt[0] + (mWidth / 2.0)), boundingBox.max.y, (float)(minPt[2] + (mWidth / 2.0)));
						Bounds newBounds = new Bounds();
						newBounds.SetMinMax(minPt, maxPt);
                        if (GeometryUtility.TestPlanesAABB(mRootNode.frustrumPlanes, newBounds))
                        {
                            for (int jj = 0; jj < 4; ++jj)
                            {
								mMaskVal.SetRow(jj, mMaskVal.GetRow(jj) + GlobalSettings.Instance.Submask[ii].GetRow(jj));
                            }
                            mRenderMe = true;
                            // Records that some drawn quadrant has no child node at all, so only
                            // this node can supply it. This gates the download below.
                            checkChildren |= !mChildExists[ii];
                            mRootNode.KeepTrackOfNearestDistance(newBounds);
                        }
                    }
                    else
                    {
                        // no data, do nothing
                    }
                }
            }

            // A node that is drawn but not loaded asks its own parent to cover for it, and starts
            // its download only when a childless quadrant needs it.
            if (mRenderMe && !Loaded)
            {
                mNeedParentRender = true;
                if (!LoadingOrLoaded && checkChildren && FileLoadManager.Instance.HasDownloadSlot && shouldRender)
                {
                    CreateQuadMesh();
                }
            }
            // The renderer exists only after the texture has arrived. The mask and the frame stamp
            // are updated only when this node is drawn.
            if (rend)
            {
                SetVisible(mRenderMe);
                if (mRenderMe)
                {
                    rend.sharedMaterial.SetMatrix("_MaskMat", mMaskVal);
                    mLastRendered = mRootNode.mFrameCount;
                }
            }
        }
    }
    #endregion
    #region Terrain tile and texture loading
    /// <summary>
    /// Fetches the child's own index file. The callback args carry the slot and cell, so the result
    /// can be placed in TerrainQuadLoaded.
    /// </summary>
    public void RequestTerrainQuadLoad(TerrainCallbackArgs args)
    {
		FileLoadManager.Instance.GetFile(FileType.Data, mRootNode.terrainFolder + GenerateQuadFilename(args.level, args.cellX, args.cellY), TerrainQuadLoaded, args);
    }

	public void TerrainQuadLoaded(WWW www, object data)
    {
        if (www == null)
        {
            Debug.Log("www is NULL: ");
            return;
        }
        TerrainCallbackArgs args = (TerrainCallbackArgs)data;
        // Stores the ReadQuadTree result in the requested slot. On a null www, mChildLoadrequested
        // stays set, so that slot is not requested again.
        mChild[args.quadRefIdx] = CTerrainObject.ReadQuadTree(www.bytes, args.level, args.cellX, args.cellY, args.tObj, transform);
    }
    #endregion

    #region Physics and geometry utility functions
    /// <summary>
    /// Turns pt back into an offset from this cell's corner to pick a quadrant: x beyond half adds
    /// 1 and z beyond half adds 2. It descends while a child exists and returns the middle of the
    /// deepest node's header height range. Points exactly on a midline go to the low side.
    /// </summary>
    public float RoughTerrainHeight(Vector3 pt)
    {
        if (!mIsLeafNode)
        {
            double x = pt.x + mRootNode.mWorldOffsetX - mLeftX;
            double z = pt.z + mRootNode.mWorldOffsetY - mBotY;

            int childIdx = ((x > mWidth / 2) ? 1 : 0) + (z > mWidth / 2 ? 2 : 0);

            if (mChild[childIdx])
            {
                return mChild[childIdx].RoughTerrainHeight(pt);
            }
        }
        return 0.5f*(boundingBox.min.y + boundingBox.max.y);
    }

    private float DistanceFromBoundingBox(Vector3 pt)
    {
        return (Mathf.Sqrt(boundingBox.SqrDistance(pt)));
    }

    /// <summary>
    /// Descends by comparing pt with the box center, so a point on the x center goes to the high-x
    /// child and one on the z center to the upper row. Returns the deepest quad whose collider is
    /// hit, writes the hit height into pt.y and that quad's level into level, and returns null if
    /// nothing is hit.
    /// </summary>
    public CTerrainQuad PointSampleHeight(ref Vector3 pt, ref int level)
    {
        if (!mIsLeafNode)
        {
            int childIdx = (pt.x < boundingBox.center.x ? 0 : 1) + (pt.z >= boundingBox.center.z ? 2 : 0);
            if (mChild[childIdx])
            {
                CTerrainQuad r = mChild[childIdx].PointSampleHeight(ref pt, ref level);
                if (r)
                {
                    return r;
                }
            }
        }
        if (coll)
        {
            // Switching to a MeshCollider first makes the ray hit the mesh surface rather than the
            // top of a box. The ray starts 10 units above the box's maximum height and points
            // down.
            EnsureHasMeshCollider();
            Ray ray = new Ray(new Vector3(pt.x, boundingBox.max.y + 10.0f, pt.z), Vector3.down);
            RaycastHit hit = new RaycastHit();
            if (coll.Raycast(ray, out hit, Mathf.Infinity))
            {
                pt.y = hit.point.y;
                level = mLevel;

                return this;
            }
        }
        return null;
    }
   
    /// <summary>
    /// The test uses half-open ranges, so a point on a shared max edge belongs to the neighbouring
    /// quad.
    /// </summary>
    public bool InThisQuad2D(ref Vector3 pt)
    { 
        if(pt.x >= boundingBox.min.x && pt.x < boundingBox.max.x && pt.z >= boundingBox.min.z && pt.z < boundingBox.max.z){

            return true;
        }

        return false;
    }
    #endregion
    
    #region debugging and drawing
    /// <summary>
    /// Emits 24 vertices that read in pairs as the 12 edges of the box. Red marks a node waiting
    /// for its parent to cover it, and white marks one drawing its own data. Only active children
    /// are visited.
    /// </summary>
    public void DrawBoundingBox()
    {        
        if (mActive && mVisible && mRenderMe)
        {
            if (mNeedParentRender)
            {
                GL.Color(Color.red);
            }
            else
            {
                GL.Color(Color.white);
            }
            GL.Vertex(boundingBox.min);
            GL.Vertex3(boundingBox.max.x, boundingBox.min.y, boundingBox.min.z);
            GL.Vertex3(boundingBox.max.x, boundingBox.min.y, boundingBox.min.z);
            GL.Vertex3(boundingBox.max.x, boundingBox.max.y, boundingBox.min.z);
            GL.Vertex3(boundingBox.max.x, boundingBox.max.y, boundingBox.min.z);
            GL.Vertex3(boundingBox.min.x, boundingBox.max.y, boundingBox.min.z);
            GL.Vertex3(boundingBox.min.x, boundingBox.max.y, boundingBox.min.z);
            GL.Vertex3(boundingBox.min.x, boundingBox.min.y, boundingBox.min.z);
            GL.Vertex3(boundingBox.min.x, boundingBox.min.y, boundingBox.max.z);
            GL.Vertex3(boundingBox.max.x, boundingBox.min.y, boundingBox.max.z);
            GL.Vertex3(boundingBox.max.x, boundingBox.min.y, boundingBox.max.z);
            GL.Vertex3(boundingBox.max.x, boundingBox.max.y, boundingBox.max.z);
            GL.Vertex(boundingBox.max);
            GL.Vertex3(boundingBox.min.x, boundingBox.max.y, boundingBox.max.z);
            GL.Vertex3(boundingBox.min.x, boundingBox.max.y, boundingBox.max.z);
            GL.Vertex3(boundingBox.min.x, boundingBox.min.y, boundingBox.max.z);
            GL.Vertex(boundingBox.min);
            GL.Vertex3(boundingBox.min.x, boundingBox.min.y, boundingBox.max.z);
            GL.Vertex3(boundingBox.max.x, boundingBox.min.y, boundingBox.min.z);
            GL.Vertex3(boundingBox.max.x, boundingBox.min.y, boundingBox.max.z);
            GL.Vertex3(boundingBox.max.x, boundingBox.max.y, boundingBox.min.z);
            GL.Vertex(boundingBox.max);
            GL.Vertex3(boundingBox.min.x, boundingBox.max.y, boundingBox.min.z);
            GL.Vertex3(boundingBox.min.x, boundingBox.max.y, boundingBox.max.z);
        }
        for (int ii = 0; ii < 4; ++ii)
        {
            if (mChild[ii] && mChild[ii].mActive)
            {
                mChild[ii].DrawBoundingBox();
            }
        }
    }
    #endregion
}
