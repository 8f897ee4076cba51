using UnityEngine;

/// <summary>
/// Keeps a wanted active state and applies it to this object's whole hierarchy.
/// </summary>
public class Active : MonoBehaviour
{
    public Transform transformLink;     // stores the Transform  
    private GameObject gameObjectLink;  // cached gameObject
    public bool activeCurrently = true;     // current button state  

    // caching the cared transform  
    void Awake()
    {
        transformLink = transform;
        gameObjectLink = gameObject;
    }

    // set active only for this object.
    public void setActive(Transform trans, bool act)
    {
        foreach (Transform child in trans)
        {
            if (child.childCount > 0)
            {
                setActive(child, act);
            }
            child.gameObject.active = act;
        }
    }

    // Apply up-to-date active state to the object 
    public void setActiveCurrently(bool active)
    {
        activeCurrently = active;
        updateActive();
    }

    // reutrn active state
    public bool getActive()
    {
        return activeCurrently;
    }

    public void updateActive()
    {
        // Applies the state to the whole hierarchy, then forces the root back on so this component
        // keeps running.
        gameObjectLink.SetActiveRecursively(activeCurrently);
        gameObjectLink.active = true;
    }
}
