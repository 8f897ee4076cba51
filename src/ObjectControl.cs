/*
 * Draws two on-screen buttons near the bottom right that switch the assigned surface and wake
 * objects, with their children, on and off.
 */
using UnityEngine;

public class ObjectControl : MonoBehaviour
{
    public GameObject WaterSurface;
    public GameObject WaterWake;

	// Use this for initialization
	void Start ()
    {
	
	}

    void OnGUI()
    {
        // Toggle the surface
        // Toggle the wake
        if (WaterSurface)
        {
            if (GUI.Button(new Rect(Screen.width * 0.8f, Screen.height * 0.8f, Screen.width * 0.2f, Screen.height * 0.1f), "Toggle A"))
            {
                // The toggle reads the object's own active flag and sets the object and its
                // children to the opposite.
                if (WaterSurface.active)
                {
                    WaterSurface.active = false;
                    WaterSurface.SetActiveRecursively(false);

                }
                else
                {
                    WaterSurface.active = true;
                    WaterSurface.SetActiveRecursively(true);
                }
            }
        }


        if (WaterWake)
        {
            if (GUI.Button(new Rect(Screen.width * 0.6f, Screen.height * 0.8f, Screen.width * 0.2f, Screen.height * 0.1f), "Toggle B"))
            {
                if (WaterWake.active)
                {
                    WaterWake.active = false;
                    WaterWake.SetActiveRecursively(false);

                }
                else
                {
                    WaterWake.active = true;
                    WaterWake.SetActiveRecursively(true);
                }
            }
        }
    }
	// Update is called once per frame
	void Update ()
    {
	}
}
