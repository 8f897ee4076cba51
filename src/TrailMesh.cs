/*
 * Draws a yacht's recent track as a ring buffer of trailNumPoints markers, either rings or flat
 * quads, inside one mesh. MakeStart builds the vertex, UV, colour and triangle arrays once.
 * LateUpdate then steps floatingPointTime in setFrequency intervals toward the yacht's current
 * time and calls AddTrailPoint for each step. AddTrailPoint moves trailPoint0Idx around the
 * buffer, rewrites that slot's vertices and colours, and pushes a UV offset to the material. The
 * mesh is re-uploaded only when a call passes bUpdate, and handleAlphas fades the whole trail
 * through the material's forced alpha.
 */
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class TrailMesh : MonoBehaviour
{
	public YachtController ourYachtController;
	/// <summary>
	/// Circle gives each point an outer and an inner ring of trailPointSideCount vertices each;
	/// Quad gives four corners.
	/// </summary>
	public enum enPointType { Circle, Quad };
	public enPointType pointType = TrailMesh.enPointType.Circle;
	private float intendedAlpha = 1f;
	private float trailAlpha = 0f;
	public StateController stateLink;

	private float lastPointTime;
	private bool shouldSetBounds = true;
	
	public Color colour;
	
	public float setFrequency = 2f;
	/// <summary>
	/// Time of the point most recently written; starting at float.MinValue makes the first
	/// LateUpdate clamp it into the data and window range.
	/// </summary>
	private float floatingPointTime = float.MinValue;
	
	public int trailNumPoints = 150;
	public int trailJumpFill = 50;
	private int trailPointVertCount;
	public int trailPointSideCount = 10;
	public float trailPointRadius = 2f;
	public float trailPointThickness = 0.8f;
	public float labelFadeDown = 0.66f;
	
	private Material mat;
	
	public Vector3[] verts;
	public Vector2[] uvs;
	public Vector2[] uv2s;
	public int[] tris;
	public Color[] cols;
	/// <summary>
	/// Slot of the current head point in the ring buffer, kept within 0..trailNumPoints-1.
	/// </summary>
	public int trailPoint0Idx;
	private int trailDirection;
	private float timeDistance;
	private float currentTime;
	
	private Vector3[] circle;
	private Vector2[] circleUV;
	
	private Mesh mesh;
	private float uvOffset = 0f;
	
	
	// pre-safety
	void OnDestroy() 
	{
		if (mesh) 
		{
			// Both the mesh (new Mesh) and the material (Renderer.material returns a per-renderer
			// copy) are created by this component, so it destroys them.
			DestroyImmediate(mesh, true);
		}
		if (mat)
			Destroy(mat);
	}
	

	void Start()
	{
		if(StateController.Instance.deviceType != StateController.enDeviceType.WEB)
		{
			// Runs before MakeStart so the enlarged radius is baked into the point shape.
			trailPointRadius *= 1.5f;
		}
		MakeStart();
	}
	
	void MakeStart()
	{
		mesh = new Mesh();
		GetComponent<MeshFilter>().mesh = mesh;
		
		if(pointType == enPointType.Circle)
		{
			// Two rings per point, e.g. 10 sides gives 20 vertices per point.
			trailPointVertCount = trailPointSideCount * 2;
			SetCircle(trailPointSideCount, transform.position, trailPointRadius);
		}
		else
		{
			SetQuad(transform.position, trailPointRadius);
			trailPointVertCount = 4;
			// Forcing the side count to 2 makes loops over trailPointSideCount * 2 cover exactly
			// the 4 corners.
			trailPointSideCount = 2;
		}
		
		verts = new Vector3[trailPointVertCount * trailNumPoints];
		uvs = new Vector2[verts.Length];
		uv2s = new Vector2[verts.Length];

		if(pointType == enPointType.Circle)
		{
			// Six indices per side per point, i.e. three per vertex: 10 sides and 150 points give
			// 3000 vertices and 9000 indices.
			tris = new int[verts.Length * 3];
		}
		else
		{
			tris = new int[trailNumPoints * 6];
		}
		colour = ourYachtController.colour;
		cols = new Color[verts.Length];
		
		Color newCol = colour;
		// Every slot starts fully transparent, so unfilled slots draw nothing.
		newCol.a = 0.0f;
		for (int c = 0; c < cols.Length; c++)
			cols[c] = newCol;
		
		float l = 0f;
		for (int i = 0; i < trailNumPoints; i++)
		{
			// uv.x is the slot's fraction of the buffer, e.g. slot 75 of 150 gives 0.5; the
			// material's _UVOffset is measured on the same scale.
			l = (float)i / (float)(trailNumPoints);
			for (int j = 0; j < trailPointVertCount; j++)
			{
				uvs[i * trailPointVertCount + j] = new Vector2(l, 0.0f);
				verts[i * trailPointVertCount + j] = new Vector3(0.0f, 0.0f, 0.0f);
			}
		}

		for (int k = 0; k < uv2s.Length; k++)
		{
			// Repeat acts as k mod trailPointVertCount, so each slot gets the same shape UVs, e.g.
			// k = 23 with 20 vertices per point uses entry 3.
			uv2s[k] = circleUV[(int)(Mathf.Repeat((float)k, (float)trailPointVertCount))];
		}
		
		if (pointType == enPointType.Circle)
		{
			generateCircleTris();
		}
		else
		{
			generateQuadTris();
		}
		// Triangles and uv are only sent here; UpdateMesh resends positions, uv2 and colours but
		// keeps this topology.
		InstantiateMesh();
	}
	

	void generateQuadTris()
	{
		for(int i = 0; i < trailNumPoints; i++)
		{
			// Splits each quad along the 0–2 diagonal into two triangles.
			tris[i * 6 + 0] = i * 4 + 0;
			tris[i * 6 + 1] = i * 4 + 1;
			tris[i * 6 + 2] = i * 4 + 2;
			
			tris[i * 6 + 3] = i * 4 + 0;
			tris[i * 6 + 4] = i * 4 + 2;
			tris[i * 6 + 5] = i * 4 + 3;
		}
	}	
	
	
	void generateCircleTris()
	{
		int vertIdx = 0;

		for (int i = 0; i < trailNumPoints; i++)
		{
			// p0 is the slot's first vertex; the outer ring is p0..p0+sides-1 and the inner ring
			// follows. The modulo closes the ring: with 10 sides, side 9 uses 9, 0, 10 and 9, 10,
			// 19.
			int p0 = i * trailPointSideCount * 2;
			for (int sideIdx = 0; sideIdx < trailPointSideCount; sideIdx++)
			{
				tris[vertIdx++] = (p0 + sideIdx + 0);
				tris[vertIdx++] = (p0 + ((sideIdx + 1) % trailPointSideCount));
				tris[vertIdx++] = (p0 + ((sideIdx + 1) % trailPointSideCount) + trailPointSideCount);

				tris[vertIdx++] = (p0 + sideIdx + 0);
				tris[vertIdx++] = (p0 + ((sideIdx + 1) % trailPointSideCount) + trailPointSideCount);
				tris[vertIdx++] = (p0 + sideIdx + 0 + trailPointSideCount);
			}
		}
	}
	
	protected void InstantiateMesh()
	{
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.uv2 = uv2s;
		mesh.colors = cols;
		mesh.triangles = tris;
		// sets bounds to ensure they're right, for scene culling purposes
		mesh.RecalculateBounds();
	}
	
	protected void UpdateMesh()
	{
		mesh.vertices = verts;
		mesh.uv2 = uv2s;
		mesh.colors = cols;

		// don't set the bounds all the time, as it costs performance - we pick the max time to set it instead

		if(stateLink)
		{
			// Bounds are recomputed only when the leg slider is off and the caller asked for it.
			if (stateLink.legSliderButtonOn == false && shouldSetBounds == true)
			{
				mesh.RecalculateBounds();
			}
		}
		else // no state controller? always recalculate
		{
			mesh.RecalculateBounds();
		}
	}
	
	public void AddTrailPoint(Vector3 position, int direction, bool visible, bool setBounds, bool bUpdate)
	{
		shouldSetBounds = setBounds;
		if (bUpdate == true) // for scrubbing, there is no point updating bounds as much as it will set it once here.
		{
			// An uploading call always recomputes bounds, so a batch of points ends with correct
			// culling bounds.
			shouldSetBounds = true;
		}
		
		if (mat == null)
		{
			// The material is fetched and tinted lazily on the first point.
			mat = GetComponent<Renderer>().material;
			mat.color = colour;
		}
		
		// Direction accumulates and is clamped: if trailDirection is 1 and -1 arrives, it becomes
		// 0, so that call rewrites the current slot and only the next -1 moves the head back.
		trailDirection = Mathf.Clamp(trailDirection + direction, -1, 1); // -1 > 1
		// Wraps over trailNumPoints, so the index stays in 0..trailNumPoints-1.
		trailPoint0Idx = Mathf.RoundToInt(Mathf.Repeat(trailPoint0Idx + trailDirection, trailNumPoints));
		
		UpdateTrailPointVerts(position, trailPoint0Idx, visible, bUpdate);
		// Offset by a quarter of one slot; e.g. moving forward to slot 30 of 150 gives 0.2 +
		// 0.00167.
		float quarterSlot = 0.25f / (float)trailNumPoints;
		if (trailDirection > 0)
		{
			uvOffset = ((float)(trailPoint0Idx)) / ((float)trailNumPoints) + quarterSlot; 
		}
		else
		{
			uvOffset = ((float)(trailPoint0Idx - 1)) / ((float)trailNumPoints) + quarterSlot; 
		}

		mat.SetFloat("_UVOffset", uvOffset);

	}
	
	// works on Trailpoint0Idx as a base
	protected void UpdateTrailPointVerts(Vector3 pos, int trailPoint, bool visible, bool bUpdate)
	{

		// A slot's vertices are contiguous, starting at slot × vertices per point.
		int tpIdxStart = trailPoint * trailPointVertCount;
		int tpIdxEnd = tpIdxStart + trailPointVertCount;

		for (int i = 0; i < trailPointSideCount * 2; ++i)
		{
			verts[i + tpIdxStart].x = circle[i].x + pos.x;
			verts[i + tpIdxStart].y = circle[i].y + pos.y;
			verts[i + tpIdxStart].z = circle[i].z + pos.z;
			
			uv2s[i + tpIdxStart] = circleUV[i];
			
			cols[i + tpIdxStart] = colour;
			// Hidden points keep their positions but get alpha 0.
			if (!visible)
				cols[i + tpIdxStart].a = 0f;
		}

		if (bUpdate)
			UpdateMesh();
		
	}

	
	private void SetQuad(Vector3 location, float rad)
	{
		float outerRad = rad * 0.7f;

		circle = new Vector3[4];
		circleUV = new Vector2[4];
		
		circle[0] = new Vector3(-rad, 0, -rad);
		circle[1] = new Vector3(rad, 0, -rad);
		circle[2] = new Vector3(rad, 0, rad);
		circle[3] = new Vector3(-rad, 0, rad);
		
		circleUV[0] = new Vector2(0.0f, 0.0f);
		circleUV[1] = new Vector2(1.0f, 0.0f);
		circleUV[2] = new Vector2(1.0f, 1.0f);
		circleUV[3] = new Vector2(0.0f, 1.0f);		
	}
	
	
	
	private void SetCircle(int pntCount, Vector3 location, float rad)
	{
		circle = new Vector3[pntCount * 2];
		circleUV = new Vector2[pntCount * 2];
		// Angle step in radians, e.g. 10 sides gives 36°.
		float angle = ((360f / (float)pntCount) * Mathf.Deg2Rad);
		
		for (int i = 0; i < pntCount; i++)
		{
			circleUV[i] = new Vector2(0.5f + Mathf.Sin(i * angle) / 2, 0.5f + Mathf.Cos(i * angle) / 2);
			// Inner-ring UVs sit at 0.3 of the outer UV radius.
			circleUV[i + pntCount] = new Vector2(0.5f + 0.3f * Mathf.Sin(i * angle) / 2, 0.5f + 0.3f * Mathf.Cos(i * angle) / 2);
			
			circle[i].x = rad * Mathf.Sin(i * angle);
			circle[i].y = 0;
			circle[i].z = rad * Mathf.Cos(i * angle);
			
			// Inner ring is inset by the thickness, e.g. radius 2 and thickness 0.8 give 1.2.
			circle[i + pntCount].x = (rad - trailPointThickness)  * Mathf.Sin(i * angle);
			circle[i + pntCount].y = 0;
			circle[i + pntCount].z = (rad - trailPointThickness)  * Mathf.Cos(i * angle);
		}
	}
	

	void LateUpdate()
	{
		// Vertices are written as world positions, so the object is kept at the origin with no
		// rotation.
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
	

		// Without valid curve data, the frame ends here and handleAlphas is not run.
		if(!ourYachtController.posCurves.bDataValid())
		{
			return;
		}
		currentTime = ourYachtController.getCurrentTime();
		timeDistance = ourYachtController.getCurrentTime() - floatingPointTime;
		
		int jumps = 0;
		
		// Points are added only after more than one interval has passed, or when time has gone
		// backward.
		if ((timeDistance > (setFrequency)) || (timeDistance < 0f))
		{
			if ((floatingPointTime) < ourYachtController.posCurves.getEarliestTime())
			{
				floatingPointTime = ourYachtController.posCurves.getEarliestTime();
			}
			// Keeps the head at most one buffer length behind, e.g. 150 points every 2 s allows
			// 300 s.
			if ((floatingPointTime) < (currentTime - (trailNumPoints * setFrequency)))
			{
				floatingPointTime = (currentTime - (trailNumPoints * setFrequency));
			}
			else if ((floatingPointTime) > (currentTime + (trailNumPoints * setFrequency)))
			{
				floatingPointTime = currentTime + ((trailNumPoints + 1) * setFrequency);
			}
			if (ourYachtController.getCurrentTime() > floatingPointTime)
			{
				// Forward catch-up writes at most trailJumpFill points per frame; any remaining
				// gap is filled on later frames.
				while ((jumps < trailJumpFill) && (ourYachtController.getCurrentTime() - (floatingPointTime)) > setFrequency) // assumpes no point will ever be behind this one, may not require this loop
				{
					
					floatingPointTime += setFrequency;
					// Uploads when the point is within one interval of the current time, or on the
					// last allowed jump. This gives one upload per batch.
					AddTrailPoint(ourYachtController.posCurves.getPosition(floatingPointTime), 1, true, false, (((Mathf.Abs(currentTime - floatingPointTime)) < setFrequency) || ((jumps + 1) == trailJumpFill)));
					jumps++;
				}
			}
			else
			{
				while ((jumps < trailJumpFill) && (ourYachtController.getCurrentTime() - (floatingPointTime)) < -setFrequency && jumps < trailJumpFill) // assumpes no point will ever be in front of this one, may not require this loop
				{
					
					if ((floatingPointTime) - (trailNumPoints * setFrequency) > (ourYachtController.posCurves.getEarliestTime()))
					{
						// Moving backward rewrites the oldest end of the window, (trailNumPoints -
						// 1) intervals behind. It is shown only when the whole window lies after
						// the earliest recorded time.
						AddTrailPoint(ourYachtController.posCurves.getPosition(floatingPointTime - (trailNumPoints - 1) * setFrequency), -1, true, false, (((Mathf.Abs(currentTime - (floatingPointTime - setFrequency))) < setFrequency) || ((jumps + 1) == trailJumpFill)));
					}
					else
					{
						AddTrailPoint(ourYachtController.posCurves.getPosition(floatingPointTime - (trailNumPoints - 1) * setFrequency), -1, false, false, (((Mathf.Abs(currentTime - (floatingPointTime - setFrequency))) < setFrequency) || ((jumps + 1) == trailJumpFill)));
					}
					floatingPointTime -= setFrequency;
					jumps++;
				}
			}
		}


		handleAlphas();
		
	}
	
	void handleAlphas()
	{
		// trail alphas
		if(StateController.Instance.bTrailsOn == true)
		{
		    intendedAlpha = 1.0f;
		}
		else
		{
		    intendedAlpha = 0.0f;
		}
		
		// The renderer is enabled once alpha passes 0.05 and disabled only when alpha is below
		// that and trails are off, so fading out finishes before the trail is hidden.
		if (trailAlpha > 0.05f && !gameObject.GetComponent<Renderer>().enabled)
		{
		    gameObject.GetComponent<Renderer>().enabled = true;
		}else if(trailAlpha < 0.05f && !StateController.Instance.bTrailsOn){
		    gameObject.GetComponent<Renderer>().enabled = false;
		}
		
		// Eases toward 1 when trails are on and the label is visible, or labelFadeDown (0.66) when
		// the label is hidden, at a rate of 3 × deltaTime.
		trailAlpha = Mathf.Lerp(trailAlpha, intendedAlpha * (ourYachtController.LabelOn()? 1.0f : labelFadeDown), Time.deltaTime*3f);
		
		// apply alpha
		if (mat)
		{
		    mat.SetFloat("_ForceAlpha", trailAlpha);
		}
		
	}
}
