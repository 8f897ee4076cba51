using System;
using UnityEngine;

//This script will handle morphing between multiple source meshes and outputs it to a target mesh

public abstract class SailMorphBase : reciever_Sail {

	public bool getSourceMeshesInChildren = false;
	public Transform srcModel;
	public int targetCount;
	public TextAsset targNamesTxt;
	public string[] targNames;
	public Mesh[] m_Meshes;
	
	public bool manualOveride=false;

	public int alternateSailID=0;

	protected MeshData[] meshesData;
	protected Mesh m_Mesh;
	protected bool Up;


    protected YachtRace yachtRaceLink;
    protected Transform baseTransformLink;
	
	protected Renderer rend;
	
	protected Vector3[] vdst;
	protected Vector3[] ndst;

	protected float fsailPos;

	abstract protected void PromptedAwake();
	
	public float MorphSpeed= 1f;
	public float HoistMorphSpeed= 0.5f;

	
	protected int m_SrcMesh = -1;
	protected int m_DstMesh = -1;
	protected float m_Weight = -1;
	protected byte sailID=1;//default value for first version of genny sails 
	
	public virtual float GetSailPos() {
		return fsailPos;
	}
	
	void Awake()
	{	
		//try and insitailze targNames array if exist...
		if (targetCount>0) {
			targNames=new string[targetCount];
			m_Meshes=new Mesh[targetCount];
		}
		
		if(targNamesTxt)
		GetTargNamesFromFile();

		//Get the meshes to be morphed
		if (getSourceMeshesInChildren) {
			
			GetSourceMeshesInChildren();
		}
		else
			if(srcModel) GetMeshesFromModel();
		
		rend = GetComponent<Renderer>();
		// Starts hidden; setSailUp turns the renderer on.
		rend.enabled=false;

        try{
            baseTransformLink=transform.parent.parent;}
        catch(System.Exception) {Debug.Log("No parent.parent");};
		
		MeshFilter filter = GetComponent<MeshFilter>();
		
		//error check if meshes have been assigned
		for (int i=0 ; i<m_Meshes.Length ; i++)
		{
			if (m_Meshes[i]==null)
			{
				Debug.LogError("MeshMorpher mesh  "+i+" has not been setup correctly");
				// On any setup error Awake returns early, so meshesData stays null and
				// PromptedAwake does not run.
				return;
			}
		}
				
		if (m_Meshes.Length<2)
		{
			Debug.LogError("The mesh morpher needs at least 2 source meshes");
			return;
		}
		
		//we use the first source mesh to just create the target/output mesh
		filter.sharedMesh = m_Meshes[0];
		m_Mesh = filter.mesh;
		int vCount = m_Mesh.vertexCount;
		
		//error check if any of the meshes doesn't match the target/output mesh
		for (int i=0 ; i<m_Meshes.Length ; i++)
		{			
			if (m_Meshes[i].vertexCount!=vCount)
			{
				
				Debug.LogError("Mesh "+i+" doesn't have the same number of vertices as the first mesh on "+gameObject.name);
				return;
			}
		}
		
		//store our mesh data
		meshesData = new MeshData[m_Meshes.Length];
		
		//create data storage
		vdst = new Vector3[m_Mesh.vertexCount];
		ndst = new Vector3[m_Mesh.vertexCount];
		
		//reference vertices and normals data to mesh data structures
		for (int i=0 ; i<m_Meshes.Length ; i++)
		{
			meshesData[i] = new MeshData(m_Meshes[i]);
		}

		PromptedAwake();


		// IDs above 255 are cut down by the byte cast.
		if(alternateSailID>0) sailID=(byte)alternateSailID;
	}
	

	void OnDestroy()
	{
        // Runs only on mobile and destroys the meshes as assets.
        if(Application.platform==RuntimePlatform.IPhonePlayer || Application.platform==RuntimePlatform.Android)
        foreach( Mesh mm in m_Meshes) DestroyImmediate(mm,true);
	}

	// Use this for initialization
	void Start () {
		yachtRaceLink=transform.root.GetComponent<YachtRace>();
	}
	
	protected void GetTargNamesFromFile()
	{
		// Splits on '\n'; a trailing '\r' of Windows line endings is cut from each name below.
		String[] targNames_txtform = targNamesTxt.text.Split('\n');
		
		// Missing lines leave the remaining names null.
		if(targNames_txtform.Length < targNames.Length) { Debug.Log("Number of file targets is less than required");}
		
        for (int i = 0; i < targNames.Length && i < targNames_txtform.Length; i++) {

            targNames[i] = targNames_txtform[i].TrimEnd('\r');
        }
		

	}
	
	void GetMeshesFromModel()
	{
		if (m_Meshes.Length != targNames.Length) { Debug.Log("Error with mesh names and/or mesh count"); return;}
		for (int i=0 ; i<targNames.Length  ; i++)
		{
			try{
				// A missing child makes morphT null, and the exception is logged while the slot
				// stays null; Awake then reports that slot.
				Transform morphT = srcModel.Find(targNames[i]);
				MeshFilter mfilter = morphT.GetComponent<MeshFilter>();
				m_Meshes[i] = mfilter.sharedMesh;
			}
			catch(System.Exception exp) { Debug.Log(exp.ToString());}
		}

	}

	void GetSourceMeshesInChildren()
	{
		if (m_Meshes.Length != targNames.Length) { Debug.Log("Error with mesh names and/or mesh count"); return;}
		for (int i = 0; i < targNames.Length; i++) {
			try {
				Transform morphT = transform.Find(targNames[i]);
				if (morphT == null) {
					Debug.LogError("Error with target: " + targNames[i]);
				}
				
				// Takes a per-object mesh copy before removing the child, so the mesh remains
				// after the source object is gone.
				m_Meshes[i] = morphT.GetComponent<MeshFilter>().mesh;
				Destroy(morphT.gameObject);

				
			}
			catch(System.Exception exp) { Debug.Log(exp.ToString());}
		}
		
	}
	
	protected void SetComplexMorph(int srcIndex , int dstIndex, float t)
	{
		
		
		//don't update mesh data if the values are the same as before
		if (m_SrcMesh==srcIndex && m_DstMesh==dstIndex && Mathf.Approximately(m_Weight,t))	return;

		
		for (int i=0 ; i<vdst.Length ; i++)
		{
			//store the lerped vertices data
			vdst[i] = Vector3.Lerp(meshesData[srcIndex].vertices[i],meshesData[dstIndex].vertices[i],t);
			ndst[i] = Vector3.Lerp(meshesData[srcIndex].normals[i],meshesData[dstIndex].normals[i],t);
			
		}
		
		//out put new vertices and normals store back to the new mesh
		m_Mesh.vertices = vdst;
		m_Mesh.normals = ndst;		
		// Bounds are rebuilt so culling follows the changed shape.
		m_Mesh.RecalculateBounds();
		
		//store the newly updated stored values
		m_SrcMesh = srcIndex;
		m_DstMesh = dstIndex;
		m_Weight = t;
		
	}


	public void setYachtTexture (Texture2D tex)
    {
        GetComponent<Renderer>().material.mainTexture=tex;
    }

	public virtual void setSailUp() {
		Up=true;
		GetComponent<Renderer>().enabled=true;
	}
	
	public virtual void setSailDown() { 
		Up=false;
	}

	/// <summary>
	/// sails is a bit mask; the sail is up when any of the bits in sailID are set.
	/// </summary>
	public override void Sail(byte sails) {

		// Under manual control race flags are ignored.
		if(manualOveride) return;

		//sails are on...
		if( (sails & sailID ) > 0)
			
			setSailUp();
		else
			setSailDown();
		
	}

}
