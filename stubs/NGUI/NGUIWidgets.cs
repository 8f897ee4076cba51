// Stand-in for the NGUI UI asset: widgets, panel, root, grid and NGUIMath. Not NGUI's code; only the members
// the viewer's scripts call. Nothing is drawn; widgets keep the state scripts set and read.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
}

public class UILabel : UIWidget
{
	[SerializeField] string content = "";
	public string text { get { return content; } set { content = value ?? ""; } }
}

public class UISprite : UIWidget
{
	public string spriteName;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : MonoBehaviour
{
	float mAlpha = 1f;
	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
}

// Scales its transform so that activeHeight pixels span 2 world units.
public class UIRoot : MonoBehaviour
{
	public enum Scaling { PixelPerfect, FixedSize }

	public Scaling scalingStyle = Scaling.PixelPerfect;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	void Update()
	{
		int h = scalingStyle == Scaling.FixedSize ? manualHeight : Mathf.Clamp(Screen.height, minimumHeight, maximumHeight);
		if (h <= 0) return;
		float s = 2f / h;
		if (transform.localScale != new Vector3(s, s, s)) transform.localScale = new Vector3(s, s, s);
	}
}

// Lays active children out in cells of cellWidth x cellHeight, left to right / top to bottom.
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted;
	public bool repositionNow;

	void Start() { Reposition(); }

	void LateUpdate()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform t in transform)
			if (t.gameObject.activeSelf) list.Add(t);
		if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		int x = 0, y = 0;
		foreach (Transform t in list)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public static class NGUIMath
{
	// World corners of the widget's unit rectangle (placed by its pivot): bottom-left, top-left, top-right, bottom-right.
	public static Vector3[] CalculateWidgetCorners(UIWidget w)
	{
		int p = (int)w.pivot;
		float x0 = -(p % 3) * 0.5f, y1 = (p / 3) * 0.5f;
		float x1 = x0 + 1f, y0 = y1 - 1f;
		Transform t = w.transform;
		return new Vector3[]
		{
			t.TransformPoint(new Vector3(x0, y0, 0f)), t.TransformPoint(new Vector3(x0, y1, 0f)),
			t.TransformPoint(new Vector3(x1, y1, 0f)), t.TransformPoint(new Vector3(x1, y0, 0f))
		};
	}
}
