// Stand-in for the Unity engine (UnityEngine): MonoBehaviour messages and coroutines.
// Not Unity's code; only what the viewer's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal bool done, endOfFrame;
		internal Func<bool> ready;

		// Runs the routine to its next yield and records what it waits for. As in Unity, an exception
		// is logged and ends only this coroutine.
		internal void Advance()
		{
			while (!done)
			{
				ready = null;
				endOfFrame = false;
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception ex)
				{
					Debug.LogException(ex);
					done = true;
					return;
				}
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				object y = top.Current;
				if (y is Coroutine c) { ready = () => c.done; return; }
				if (y is IEnumerator e) { stack.Push(e); continue; }
				if (y is WaitForEndOfFrame) { endOfFrame = true; return; }
				// Any yielded object with an isDone property is waited on in this stub, while
				// Unity waits only on its own yield types, such as WWW and AsyncOperation.
				PropertyInfo isDone = y?.GetType().GetProperty("isDone");
				if (isDone != null) ready = () => (bool)isDone.GetValue(y);
				return;
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started;

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo Find(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
			return methods[(type, name)] = m;
		}

		internal bool Call(string name, object arg = null)
		{
			MethodInfo m = Find(GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try
			{
				object r = m.Invoke(this, args);
				if (r is IEnumerator e) StartCoroutine(e);
			}
			catch (TargetInvocationException ex)
			{
				Debug.LogException(ex.InnerException);
			}
			return true;
		}

		internal void Activate()
		{
			if (!awoken)
			{
				awoken = true;
				Host.behaviours.Add(this);
				Call("Awake");
			}
			if (enabled && !destroyed && go.activeInHierarchy) Call("OnEnable");
		}
		internal void Disable(bool onDisable, bool destroying)
		{
			if (onDisable) Call("OnDisable");
			StopAllCoroutines();
			if (destroying && awoken) Call("OnDestroy");
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = this };
			c.stack.Push(routine);
			Host.routines.Add(c);
			c.Advance();
			return c;
		}
		public void StopAllCoroutines()
		{
			foreach (Coroutine c in Host.routines) if (ReferenceEquals(c.owner, this)) c.done = true;
		}

		public static void print(object message) { Debug.Log(message); }
	}
}
