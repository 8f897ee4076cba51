/*
 * Resizes this rect's width every frame, in edit mode too, to the horizontal gap between two world
 * objects projected into containerRect's local space. The height is left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UI_FrameElement : MonoBehaviour
{
    public GameObject topLeft, bottomRight;
    public RectTransform containerRect;
    public Camera UICam;

	// Use this for initialization
	void Start()
	{
	
	}

	// Update is called once per frame
	void Update()
	{
        Vector2 tl = getCanvasSpacePoint(topLeft.transform.position), br = getCanvasSpacePoint(bottomRight.transform.position);
        this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(br.x-tl.x, this.gameObject.GetComponent<RectTransform>().sizeDelta.y);
    }

    private Vector2 getCanvasSpacePoint(Vector3 thisPoint)
    {
        Vector3 screenSpacePoint = UICam.WorldToScreenPoint(thisPoint);
        Vector2 screenSpaceFlattened = new Vector2(screenSpacePoint.x, screenSpacePoint.y);
        Vector2 canvasSpacePoint;

        // Converting through screen space with UICam yields a point in containerRect's local
        // units, so the width is measured in that rect's space.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(containerRect, screenSpaceFlattened, UICam, out canvasSpacePoint);

        return canvasSpacePoint;
    }
}
