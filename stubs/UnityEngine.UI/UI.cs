// Stand-in for Unity UI (UnityEngine.UI): graphics and controls. Not Unity's code; only the members the
// viewer's scripts call. Nothing is drawn; controls keep their state and fire their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Text : Graphic
	{
		string txt = "";
		public string text { get { return txt; } set { txt = value ?? ""; } }
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		[NonSerialized] Sprite over;
		public Sprite overrideSprite { get { return over != null ? over : sprite; } set { over = value; } }
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
	}

	// Event listeners are runtime state: Instantiate gives the copy an empty event, as Unity does for
	// listeners added by script.
	public class Button : Selectable
	{
		public UnityEvent onClick = new UnityEvent();
	}

	public class Toggle : Selectable
	{
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
		bool on;
		ToggleGroup grp;

		public ToggleGroup group
		{
			get { return grp; }
			set
			{
				if (grp != null) grp.toggles.Remove(this);
				grp = value;
				if (grp == null) return;
				if (isActiveAndEnabled) OnEnable();
				if (on) grp.TurnOffOthers(this);
			}
		}

		// Turning on switches the group's other toggles off; the group's last toggle that is on stays on
		// unless the group allows switching off.
		public bool isOn
		{
			get { return on; }
			set
			{
				if (on == value || (!value && grp != null && !grp.allowSwitchOff && !grp.toggles.Exists(t => t != this && t.on))) return;
				on = value;
				if (on && grp != null) grp.TurnOffOthers(this);
				onValueChanged.Invoke(on);
			}
		}

		void OnEnable() { if (grp != null && !grp.toggles.Contains(this)) grp.toggles.Add(this); }
		void OnDisable() { if (grp != null) grp.toggles.Remove(this); }
	}

	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff;
		[NonSerialized] internal List<Toggle> toggles = new List<Toggle>();

		internal void TurnOffOthers(Toggle keep)
		{
			foreach (Toggle t in toggles.ToArray())
				if (t != keep) t.isOn = false;
		}
	}

	public class Slider : Selectable
	{
		public float minValue, maxValue = 1f;
		public bool wholeNumbers;
		public UnityEvent<float> onValueChanged = new UnityEvent<float>();
		float val;

		public float value
		{
			get { return val; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == val) return;
				val = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Scrollbar : Selectable
	{
		float sz = 0.2f;
		public float size { get { return sz; } set { sz = Mathf.Clamp01(value); } }
	}

	// Children are not arranged: layout only affects drawing.
	public class HorizontalLayoutGroup : UIBehaviour
	{
		public float spacing;
	}
}

// The scripts import this namespace but use nothing from it; a namespace needs a type to exist in the assembly.
namespace UnityEngine.UI.Extensions
{
	internal static class NamespaceMarker { }
}
