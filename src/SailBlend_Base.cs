/*
 * Drives a sail's skinned-mesh blend shapes from the yacht's angle to the wind and from a
 * raised/lowered state. Start finds the YachtRace on the root object. Each frame Update turns the
 * wind angle into an eased positionRatio and writes it to blend shape 0, unless manualOveride is
 * set. Sail raises or lowers this sail from a bit mask, and setMorph with setBlendWeight let
 * subclasses blend along paths of shape indices, using the static tempMorph as shared scratch.
 */
using UnityEngine;


/// <summary>
/// Two neighbouring blend-shape indices and how far, 0 to 1, the blend has moved from the first
/// toward the second, as filled by setMorph.
/// </summary>
public class morphTarget {
	public int from;
	public int to;
	public float factor;
}


public class SailBlend_Base : reciever_Sail {
	/// <summary>
	/// Degrees of wind angle over which Update's target sweeps from one side to the other.
	/// </summary>
	public float posScale = 90;
	
	/// <summary>
	/// Half-width of the clamp on positionRatio around 0.5; 0.5 allows the full 0 to 1.
	/// </summary>
	public float factorLimit = .5f;
	
	public GameObject optionalRotationObject;
	public SkinnedMeshRenderer morphRenderer;
	public float morphSpeed = 2;
	protected byte sailID = 2;
	public bool manualOveride = false;
	
	public float positionRatio = 0;
	public int alternateSailID;
	
	public bool bSailUp = true;

	
	//For sail position things
	protected YachtRace yachtRaceLink;
	protected float fsailPos;
	
	//Positioning Stuff
	public float locAngle;
	public float priorPositionRatio;

	//======================================================
	//API stuff
	//======================================================
	public virtual float GetSailPos() {
		return fsailPos;
	}
	//=========================================================
	public virtual void setYachtTexture(Texture2D tex)
	{
		GetComponent<Renderer>().material.mainTexture = tex;
	}
	//=========================================================
	public virtual void setSailUp()
	{
		bSailUp = true;
		GetComponent<Renderer>().enabled = true;
	}
	//=========================================================
	public virtual void setSailDown()
	{
		bSailUp = false;
	}
	//=========================================================
	public override void Sail(byte sails)
	{
		if(manualOveride) return;
		
		// With sailID 2, mask 3 gives 3&2 = 2, so the sail goes up; mask 1 gives 0 and it comes
		// down.
		if((sails&sailID)>0)
		{
			setSailUp();
		}
		else
		{
			setSailDown();
		}
		
		
	}

	//=========================================================
	public void setZeroBlends(float value)
	{
		morphRenderer.SetBlendShapeWeight(0,value);
	}
	//=================================================
	void Awake()
	{
		PromptedAwake();

		sailID = 2;

		// The byte cast keeps only the low eight bits of alternateSailID.
		if(alternateSailID > 0)	
				sailID = (byte)alternateSailID;
	}
	//=================================================
	void Start () {
		yachtRaceLink = transform.root.GetComponent<YachtRace>();
	}
	//=================================================
	protected virtual void PromptedAwake()
	{

	}
	
	void Update()
	{
		if(!manualOveride && yachtRaceLink != null) {

			if(optionalRotationObject != null) {
				locAngle = yachtRaceLink.getAngleToWind(optionalRotationObject.transform.eulerAngles.y); // 0 -> 180 turned to the left
				// IF THERE IS A ROTATION OBJECT THAN WE USE THAT... OTHERWISE WE JUST USE THE NORMAL
			}
			else {
				locAngle = yachtRaceLink.getAngleToWind(transform.eulerAngles.y); // 0 -> 180 turned to the left
			}
		}

		if(!manualOveride) {
			// The target falls from 1 to 0 as locAngle rises through 180 ± posScale/2: with
			// posScale 90, angle 135 gives 1, 180 gives 0.5 and 225 gives 0. positionRatio moves
			// Time.deltaTime*morphSpeed of the way there each frame.
			positionRatio = Mathf.Lerp(positionRatio, 1-Mathf.Clamp01( (locAngle- 180f)/posScale+.5f), Time.deltaTime*morphSpeed);
			positionRatio = Mathf.Clamp (positionRatio, .5f-factorLimit, .5f+factorLimit);
		}
		
		morphRenderer.SetBlendShapeWeight(0,positionRatio*100);
	}
	
	//=================================================
	
	protected static morphTarget tempMorph = new morphTarget();
	//=================================================
	public virtual void setBlendWeight(morphTarget thisMorph,int[] path)
	{
		// With a two-shape path both shapes are the from/to pair, so zeroing the other shapes is
		// needed only for longer paths.
		if(path.Length>2)
			foreach(int i in path)
			{
				if(i!=thisMorph.from && i!=thisMorph.to)
					morphRenderer.SetBlendShapeWeight(i,0);
			}
		
		morphRenderer.SetBlendShapeWeight(thisMorph.from,(1-thisMorph.factor)*100);
		morphRenderer.SetBlendShapeWeight(thisMorph.to,thisMorph.factor*100);
	}
	//=================================================
	public virtual void setBlendWeight(morphTarget thisMorph,int[] path,float weightFactor)
	{
		if(path.Length>2)
			foreach(int i in path)
			{
				if(i!=thisMorph.from && i!=thisMorph.to)
					morphRenderer.SetBlendShapeWeight(i,0);
			}
		
		morphRenderer.SetBlendShapeWeight(thisMorph.from,(1-thisMorph.factor)*100*weightFactor);
		morphRenderer.SetBlendShapeWeight(thisMorph.to,thisMorph.factor*100*weightFactor);
	}
	//=================================================	
	public void setMorph(float t, int[] path, morphTarget morphVariable)
	{	
		// Maps t from 0..1 onto a path segment: with 3 shapes, t=0.75 becomes 1.5, giving segment
		// 1 and factor 0.5 between path[1] and path[2]. t=1 becomes 2, which is clamped to segment
		// 1 with factor 1 so path[segment+1] stays in range.
		t *= path.Length-1;
		int segment = Mathf.FloorToInt(t);
		
		segment = Mathf.Clamp(segment,0,path.Length-2);
		
		
		float factor = t-segment;
		
		
		factor = Mathf.Clamp(t-segment, 0,1);
		
		morphVariable.from = path[segment];
		morphVariable.to= path[segment+1];
		morphVariable.factor = factor;
		
	}
	
}
