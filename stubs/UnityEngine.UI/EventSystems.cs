// Stand-in for Unity UI (UnityEngine.Events, UnityEngine.EventSystems): UnityEvent, event data and pointer
// handler interfaces. Not Unity's code; only the members the viewer's scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// Listeners added by script are the event's own; persistent calls (what an inspector wires: a target and
	// a method name) are serialized, so Instantiate copies them, pointed into the copy.
	public abstract class UnityEventBase
	{
		protected readonly List<Delegate> calls = new List<Delegate>();
		readonly List<(Object target, string method)> persistent = new List<(Object, string)>();
		public void RemoveAllListeners() { calls.Clear(); }
		public void AddPersistentListener(Object target, string method) { persistent.Add((target, method)); }
		protected void InvokePersistent(object arg)
		{
			foreach (var p in persistent.ToArray())
			{
				if (!p.target) continue;
				System.Reflection.MethodInfo m = p.target.GetType().GetMethod(p.method);
				m.Invoke(p.target, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
		}
		internal UnityEventBase Copy(Func<Object, Object> map)
		{
			UnityEventBase e = (UnityEventBase)Activator.CreateInstance(GetType());
			foreach (var p in persistent) e.persistent.Add((map(p.target), p.method));
			return e;
		}
	}

	[System.Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); InvokePersistent(null); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); InvokePersistent(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		// The host sets this while the pointer is over a UI element.
		internal static bool pointerOverUI { get; set; }
		public bool IsPointerOverGameObject() { return pointerOverUI; }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public bool dragging;
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
}
