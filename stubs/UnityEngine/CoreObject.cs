// Stand-in for the Unity engine (UnityEngine): Object, Component, Behaviour and GameObject, with Unity's
// null semantics, messages and deep-cloning Instantiate. Not Unity's code; only what the viewer's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type type;
		public RequireComponent(Type t) { type = t; }
	}
	public class ExecuteInEditMode : Attribute { }
	public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objName = "";

		public virtual string name { get { return objName; } set { objName = value; } }

		static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static implicit operator bool(Object o) { return Alive(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool la = Alive(a), lb = Alive(b);
			if (!la || !lb) return la == lb;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ob ? this == ob : (o == null && !Alive(this)); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		protected internal virtual Object CloneAsset() { return (Object)MemberwiseClone(); }
		internal virtual void DestroyNow() { destroyed = true; }

		public static void Destroy(Object o) { Destroy(o, 0f); }
		public static void Destroy(Object o, float t)
		{
			if (Alive(o)) Host.pendingDestroy.Add((o, Time.time + t));
		}
		public static void DestroyImmediate(Object o) { if (Alive(o)) o.DestroyNow(); }
		/// <summary>
		/// The flag is ignored in this stub, whereas Unity refuses to destroy an asset unless it is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object o, bool allowDestroyingAssets) { DestroyImmediate(o); }
		/// <summary>
		/// This does nothing in this stub, whereas Unity keeps the object alive when another scene
		/// is loaded.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) { }

		public static Object Instantiate(Object original)
		{
			if (original is GameObject go) return go.CloneHierarchy(null);
			if (original is Component c)
			{
				GameObject copy = c.gameObject.CloneHierarchy(null);
				return copy.components[c.gameObject.components.IndexOf(c)];
			}
			Object o = original.CloneAsset();
			o.destroyed = false;
			return o;
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Instantiate(original);
			Transform t = o is GameObject g ? g.transform : (o as Component)?.transform;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return o;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static Object FindObjectOfType(Type t) { return FindObjectsOfType(t).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		/// <summary>
		/// Only components are searched, so asking for GameObject yields an empty array here,
		/// whereas Unity's version also returns game objects.
		/// </summary>
		public static Object[] FindObjectsOfType(Type t)
		{
			return Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(c => t.IsInstanceOfType(c)).ToArray();
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }

		public Component GetComponent(Type t) { return go.GetComponent(t); }
		public Component GetComponent(string t) { return go.GetComponent(t); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public void BroadcastMessage(string m, object v = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) { go.BroadcastMessage(m, v, o); }

		internal override void DestroyNow()
		{
			if (destroyed) return;
			// Destroying a Transform here destroys its whole game object, whereas Unity logs an
			// error and destroys nothing.
			if (this is Transform) { go.DestroyNow(); return; }
			if (this is MonoBehaviour mb) mb.Disable(go.activeInHierarchy && mb.enabled && mb.awoken, true);
			destroyed = true;
			go.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (this is MonoBehaviour mb && go != null && go.activeInHierarchy && !destroyed && mb.awoken)
					mb.Call(value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return isEnabled && go.activeInHierarchy; } }
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] Transform tr;
		[NonSerialized] bool isActive = true;
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			tr = (Transform)AddComponent(typeof(Transform));
			Host.objects.Add(this);
			foreach (Type t in types) AddComponent(t);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return isActive; } }
		public bool activeInHierarchy { get { return isActive && !destroyed && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (isActive == value) return;
			List<GameObject> all = Hierarchy(true);
			bool[] before = all.Select(g => g.activeInHierarchy).ToArray();
			isActive = value;
			for (int i = 0; i < all.Count; i++)
			{
				GameObject g = all[i];
				if (before[i] == g.activeInHierarchy) continue;
				foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
				{
					if (value) mb.Activate();
					else mb.Disable(mb.enabled && mb.awoken, false);
				}
			}
		}
		public void SetActiveRecursively(bool value)
		{
			foreach (GameObject g in Hierarchy(true).Skip(1)) g.isActive = value;
			isActive = !value;
			SetActive(value);
		}

		internal List<GameObject> Hierarchy(bool includeInactive)
		{
			List<GameObject> list = new List<GameObject>();
			Collect(this, list, includeInactive);
			return list;
		}
		static void Collect(GameObject g, List<GameObject> list, bool includeInactive)
		{
			if (!includeInactive && !g.activeInHierarchy) return;
			list.Add(g);
			foreach (Transform c in g.tr.children) Collect(c.gameObject, list, includeInactive);
		}

		public Component AddComponent(Type t)
		{
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			Component c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			InitSerialized(c);
			if (c is Transform nt)
			{
				if (tr != null)
				{
					nt.CopyFrom(tr);
					components[components.IndexOf(tr)] = nt;
					tr.destroyed = true;
				}
				else components.Add(nt);
				tr = nt;
				return c;
			}
			components.Add(c);
			if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type t) { return components.FirstOrDefault(c => t.IsInstanceOfType(c)); }
		public Component GetComponent(string t) { return components.FirstOrDefault(c => c.GetType().Name == t); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponentInChildren(Type t) { return Hierarchy(false).Select(g => g.GetComponent(t)).FirstOrDefault(c => c != null); }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Hierarchy(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray(); }
		public T GetComponentInParent<T>()
		{
			for (Transform t = tr; t != null; t = t.parent)
			{
				Component c = t.gameObject.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}

		public void SendMessage(string m, object v = null, SendMessageOptions o = SendMessageOptions.RequireReceiver)
		{
			bool found = activeInHierarchy && Send(m, v);
			if (!found && o == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage: nothing on " + name + " receives " + m);
		}
		public void SendMessage(string m, SendMessageOptions o) { SendMessage(m, null, o); }
		public void BroadcastMessage(string m, object v = null, SendMessageOptions o = SendMessageOptions.RequireReceiver)
		{
			bool found = false;
			foreach (GameObject g in Hierarchy(false)) found |= g.Send(m, v);
			if (!found && o == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage: nothing under " + name + " receives " + m);
		}
		bool Send(string m, object v)
		{
			bool found = false;
			foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToList())
				found |= mb.Call(m, v);
			return found;
		}

		public static GameObject Find(string name)
		{
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject g in Host.objects.ToList())
			{
				if (!g.activeInHierarchy || g.name != path[0] || (path.Length > 1 && g.tr.parent != null)) continue;
				if (path.Length == 1) return g;
				Transform t = g.tr.Find(string.Join("/", path.Skip(1)));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
		/// <summary>
		/// An undefined tag gives an empty array here, and null from FindWithTag, whereas Unity
		/// throws for a tag that is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Host.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }

		internal override void DestroyNow()
		{
			if (destroyed) return;
			foreach (Transform c in tr.children.ToList()) c.gameObject.DestroyNow();
			bool wasActive = activeInHierarchy;
			foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToList()) mb.Disable(wasActive && mb.enabled && mb.awoken, true);
			if (tr.parent != null) tr.parent.children.Remove(tr);
			foreach (Component c in components) c.destroyed = true;
			destroyed = true;
			Host.objects.Remove(this);
		}

		static bool Engine(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine"); }

		// As Unity's serializer does, a script's serialized strings, arrays, lists and serializable classes are never null.
		static void InitSerialized(Component c)
		{
			for (Type t = c.GetType(); !Engine(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (f.GetValue(c) != null || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
					else if (ft.IsClass && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && ft != typeof(string) && ft.GetConstructor(Type.EmptyTypes) != null)
						f.SetValue(c, Activator.CreateInstance(ft));
					else if (ft == typeof(string)) f.SetValue(c, string.Empty);
				}
		}

		// Instantiate: a deep copy of the hierarchy; references into it point into the copy.
		internal GameObject CloneHierarchy(Transform parent)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneShell(map, parent);
			foreach (KeyValuePair<Object, Object> p in map.ToList())
				if (p.Key is Component src) CopyFields(src, (Component)p.Value, map);
			if (copy.activeInHierarchy)
				foreach (GameObject g in copy.Hierarchy(false))
					foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList()) mb.Activate();
			return copy;
		}
		GameObject CloneShell(Dictionary<Object, Object> map, Transform parent)
		{
			GameObject g = new GameObject(name + (parent == null ? "(Clone)" : ""));
			g.tag = tag;
			g.layer = layer;
			g.isActive = false;
			map[this] = g;
			foreach (Component c in components)
			{
				Component n;
				if (c is Transform)
				{
					if (c.GetType() != typeof(Transform)) g.AddComponent(c.GetType());
					n = g.tr;
				}
				else
				{
					n = (Component)Activator.CreateInstance(c.GetType(), true);
					n.go = g;
					g.components.Add(n);
				}
				map[c] = n;
			}
			g.tr.CopyFrom(tr);
			if (parent != null) g.tr.SetParentRaw(parent);
			foreach (Transform child in tr.children) child.gameObject.CloneShell(map, g.tr);
			g.isActive = isActive;
			return g;
		}
		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			bool engine = Engine(src.GetType());
			for (Type t = src.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
			{
				bool engineType = Engine(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly) continue;
					if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, engine));
				}
			}
		}
		static object CopyValue(object v, Dictionary<Object, Object> map, bool engine)
		{
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : v;
			if (v is Array a && !engine)
			{
				Array n = (Array)a.Clone();
				for (int i = 0; i < n.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, engine), i);
				return n;
			}
			if (v is IList l && v.GetType().IsGenericType && !engine)
			{
				IList n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l) n.Add(CopyValue(e, map, engine));
				return n;
			}
			if (v is AnimationCurve curve) return new AnimationCurve(curve.keys);
			if (v is Events.UnityEventBase ev) return ev.Copy(o => o != null && map.TryGetValue(o, out Object m) ? m : o);
			Type t = v?.GetType();
			if (!engine && t != null && t.IsClass && t.IsSerializable && t != typeof(string) && !(v is Delegate) && t.GetConstructor(Type.EmptyTypes) != null)
			{
				object n = Activator.CreateInstance(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
						f.SetValue(n, CopyValue(f.GetValue(v), map, engine));
				return n;
			}
			return v;
		}
	}
}
