// Stand-in for Unity UI's engine-side types (UnityEngine): RectTransform, RectTransformUtility, CanvasGroup,
// ICanvasRaycastFilter. Not Unity's code; only the members the viewer's scripts call.
using System.Collections.Generic;

namespace UnityEngine
{
	// Anchors sit at the parent's centre (the scripts never move them), so the rect's size is sizeDelta
	// and anchoredPosition is the pivot's offset from the parent rect's centre.
	public class RectTransform : Transform
	{
		Vector2 size = new Vector2(100f, 100f), piv = new Vector2(0.5f, 0.5f);

		public Vector2 sizeDelta
		{
			get { return size; }
			set
			{
				if (size == value) return;
				KeepChildren(() => size = value);
				gameObject.SendMessage("OnRectTransformDimensionsChange", SendMessageOptions.DontRequireReceiver);
			}
		}
		public Vector2 pivot { get { return piv; } set { KeepChildren(() => piv = value); } }
		public Rect rect { get { return new Rect(-piv.x * size.x, -piv.y * size.y, size.x, size.y); } }

		public Vector2 anchoredPosition
		{
			get { return (Vector2)localPosition - AnchorPoint(); }
			set
			{
				Vector2 p = value + AnchorPoint();
				localPosition = new Vector3(p.x, p.y, localPosition.z);
			}
		}

		Vector2 AnchorPoint()
		{
			RectTransform p = parent as RectTransform;
			return p == null ? Vector2.zero : new Vector2((0.5f - p.piv.x) * p.size.x, (0.5f - p.piv.y) * p.size.y);
		}

		// Children keep their anchored positions when this rect's size or pivot changes.
		void KeepChildren(System.Action change)
		{
			List<(RectTransform, Vector2)> kids = new List<(RectTransform, Vector2)>();
			foreach (Transform c in this)
				if (c is RectTransform r) kids.Add((r, r.anchoredPosition));
			change();
			foreach ((RectTransform r, Vector2 a) in kids) r.anchoredPosition = a;
		}
	}

	public static class RectTransformUtility
	{
		// A null camera means a screen-space overlay canvas, whose world units are screen pixels.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
			Vector3 n = rect.forward;
			float d = Vector3.Dot(ray.direction, n);
			if (Mathf.Abs(d) < 1e-6f) return false;
			float t = Vector3.Dot(rect.position - ray.origin, n) / d;
			if (t < 0f) return false;
			localPoint = rect.InverseTransformPoint(ray.GetPoint(t));
			return true;
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		float alphaValue = 1f;
		public float alpha { get { return alphaValue; } set { alphaValue = Mathf.Clamp01(value); } }
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}
}
