using UnityEngine;

/// <summary>
/// Shows or hides every descendant of this object, either through the hotkey or from code.
/// </summary>
public class ActivateDeactivate : MonoBehaviour
{
    private Transform transformLink;     // stores the Transform  
    public bool currentState = true;     // current button state  
    public string hotKey = "\\";           // hotkey  

    // caching the cared transform  
    void Awake()
    {
        transformLink = transform;
    }

    // return current button state  
    public bool getActive()
    {
        return currentState;
    }

    public void setOff()
    {
        setActive(transformLink, false);
    }

    // set activation/deactivation for all childs of corresponding transform  
    public void setActive(Transform trans, bool act)
    {
        // Children are changed depth-first; the object itself keeps its own state, so this script
        // keeps running.
        foreach (Transform child in trans)
        {
            if (child.childCount > 0)
            {
                setActive(child, act);
            }
            child.gameObject.active = act;
        }
        // The remembered state follows the last call, whatever transform it was given.
        currentState = act;
    }

    public void ToggleActive()
    {
        setActive(transformLink, !currentState);
    }

    void Update()
    {
        if (Input.GetKeyDown(hotKey))
            ToggleActive();
    }
}
