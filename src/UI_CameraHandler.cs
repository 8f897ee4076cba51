/*
 * Zoom buttons that pass a factor of 0.95 or 1.05 to CameraManager.commandGUIZoom.
 */
using UnityEngine;

public class UI_CameraHandler : MonoBehaviour
{
    public void onZoomIn()
    {
        CameraManager.Instance.commandGUIZoom(0.95f);
    }

    public void onZoomOut()
    {
        CameraManager.Instance.commandGUIZoom(1.05f);
    }
}
