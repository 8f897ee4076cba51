/*
 * Circular LineRenderer marker that appears for lifetime seconds of race time after its creation
 * time and fades linearly. Its line width grows with camera height, and outside that window the
 * renderer is disabled. Start needs a parent carrying a TimeController.
 */
using UnityEngine;

public class TrajectoryMark : MonoBehaviour {
	
	private float invLifeTime;
	public int segmentCount = 8;
	public float rad = 0.5f;
	public float lifetime = 10f;
	LineRenderer lineLink;
	private TimeController RaceTimeLink;
	private float creationTime;

	private Renderer rend;
	private Transform camTrans;
	private float decay;
	private float width; 
	private float age;


    private void Awake()
    {
		lineLink = GetComponent<LineRenderer>();
		setCircle (segmentCount);

		rend = GetComponent<Renderer> ();

		camTrans = Camera.main.transform;

    }

	private void Start () {

        RaceTimeLink = transform.parent.GetComponent<TimeController>();
		
		// Cached so age becomes a 0 to 1 fraction of the lifetime by multiplication.
		invLifeTime = 1f / lifetime;
	}		
	
	public void setCreationTime( float tm ) {
		creationTime = tm;
	}

	public void setCircle(int pntCount){
			
			if (pntCount == 10)
				return;
			
			// One extra position repeats the first at 360 degrees and closes the loop; for example
			// 8 segments give 9 positions 45 degrees apart.
			lineLink.SetVertexCount( pntCount + 1);
			
			int i;
			float offset = 360.0f / pntCount * Mathf.PI / 180;
			for (i = 0; i < (pntCount + 1); i++)
			{

			lineLink.SetPosition(i, new Vector3(rad * Mathf.Sin(i * offset), 0.1f, rad * Mathf.Cos (i * offset)));
				
			}
		
	}

	public void adjustTransp( float age ){

        // Opacity falls linearly: age 0.25 gives alpha 0.75.
        decay = Mathf.Clamp(1.0f - age, 0f, 1f);

		if (!rend.enabled) {
			rend.enabled = true;
		}
		// This writes sharedMaterial, so every renderer using that material gets the same alpha.
		Color tempCol = rend.sharedMaterial.color;
		tempCol.a = decay;
		rend.sharedMaterial.color = tempCol;
	}

	void Update () {

			// Negative when race time is before creation, for example after scrubbing back, and
			// the marker is hidden then too.
			age = (RaceTimeLink.raceTime - creationTime) * invLifeTime;
		if (age < 1.0f && age > 0.0f) {
			adjustTransp( age );

			// Example: a camera at height 500 gives width 0.75.
			width = 0.25f + camTrans.position.y * 0.001f;
			lineLink.SetWidth( width,width);

		} else {
				if( rend.enabled )
				rend.enabled = false;
			}
	}

}
