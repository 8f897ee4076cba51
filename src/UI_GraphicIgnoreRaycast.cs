/*
 * Rejects every UI raycast on this graphic, letting clicks pass through.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_GraphicIgnoreRaycast : MonoBehaviour, ICanvasRaycastFilter
{
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        return false;
    }
}
