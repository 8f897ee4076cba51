// Stand-in for the Unity engine (UnityEngine): Time, Input and the player loop. Host is not part of Unity's
// surface: the start and the tests use it in place of a device and a frame clock. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Plus = 43, Minus = 45,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Equals = 61, Backslash = 92, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		/// <summary>
		/// Here this is the simulated game clock advanced by Host.Step, whereas Unity reports real
		/// elapsed time since startup, which keeps running when frames are slow or the time scale
		/// changes.
		/// </summary>
		public static float realtimeSinceStartup { get { return time; } }
		public static int frameCount { get; internal set; }
		public static int captureFramerate { get; set; }
	}

	public static class Input
	{
		internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		internal static bool[] mouse = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
		internal static Vector3 mousePos;
		internal static Vector2 mouseDelta;
		internal static float scroll;
		internal static Touch[] touchList = new Touch[0];

		public static KeyCode Code(string name)
		{
			if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
			if (name.Length == 1 && name[0] < 128) return (KeyCode)char.ToLowerInvariant(name[0]);
			return (KeyCode)Enum.Parse(typeof(KeyCode), name.Replace(" ", ""), true);
		}
		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
		public static bool GetKeyDown(string k) { return GetKeyDown(Code(k)); }
		public static bool GetMouseButton(int b) { return mouse[b]; }
		public static bool GetMouseButtonDown(int b) { return mouseDown[b]; }
		public static bool GetMouseButtonUp(int b) { return mouseUp[b]; }
		public static Vector3 mousePosition { get { return mousePos; } }

		// The mouse axes are the pixel movement of this frame times Unity's default sensitivity of 0.1.
		public static float GetAxis(string axis)
		{
			switch (axis)
			{
				case "Mouse X": return mouseDelta.x * 0.1f;
				case "Mouse Y": return mouseDelta.y * 0.1f;
				case "Mouse ScrollWheel": return scroll;
			}
			// Any other axis gives 0 here, Horizontal and Vertical included, whereas Unity reads
			// axes from its input settings and throws an ArgumentException for a name that is not
			// set up.
			return 0f;
		}
		public static int touchCount { get { return touchList.Length; } }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
		public static Touch GetTouch(int i) { return touchList[i]; }
	}

	public static class Host
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> routines = new List<Coroutine>();
		internal static List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
		static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
		static readonly bool[] mousePressed = new bool[3], mouseReleased = new bool[3];
		static Vector2 pendingMove;
		static float pendingScroll;

		public static float frameTime = 1f / 30f;

		public static GameObject[] RootObjects() { return objects.Where(g => g.transform.parent == null).ToArray(); }

		// One frame of the player loop: Start, Update, coroutines, LateUpdate, OnPostRender (cameras), OnGUI, end of frame, Destroy.
		public static void Step(int frames = 1)
		{
			for (int f = 0; f < frames; f++)
			{
				BeginFrame();
				foreach (MonoBehaviour mb in Live())
					if (!mb.started) { mb.started = true; mb.Call("Start"); }
				foreach (MonoBehaviour mb in Live()) if (mb.started && IsLive(mb)) mb.Call("Update");
				foreach (Coroutine c in routines.ToList())
					if (!c.done && !c.endOfFrame && (c.ready == null || c.ready())) c.Advance();
				foreach (MonoBehaviour mb in Live()) if (mb.started && IsLive(mb)) mb.Call("LateUpdate");
				foreach (MonoBehaviour mb in Live()) if (mb.started && mb.GetComponent<Camera>() is Camera cam && cam.enabled) mb.Call("OnPostRender");
				GUI.drawn.Clear();
				foreach (MonoBehaviour mb in Live()) if (mb.started) mb.Call("OnGUI");
				foreach (Coroutine c in routines.ToList()) if (!c.done && c.endOfFrame) c.Advance();
				routines.RemoveAll(c => c.done || !c.owner);
				foreach (var d in pendingDestroy.Where(d => d.at <= Time.time).ToList())
				{
					pendingDestroy.Remove(d);
					Object.DestroyImmediate(d.obj);
				}
				behaviours.RemoveAll(b => !b);
			}
		}
		static bool IsLive(MonoBehaviour b) { return b && b.enabled && b.gameObject.activeInHierarchy; }
		static List<MonoBehaviour> Live() { return behaviours.Where(IsLive).ToList(); }

		static void BeginFrame()
		{
			Time.deltaTime = Time.captureFramerate > 0 ? 1f / Time.captureFramerate : frameTime;
			Time.time += Time.deltaTime;
			Time.frameCount++;
			Input.down = new HashSet<KeyCode>(pressed);
			Input.held.UnionWith(pressed);
			Input.held.ExceptWith(released);
			pressed.Clear();
			released.Clear();
			for (int b = 0; b < 3; b++)
			{
				Input.mouseDown[b] = mousePressed[b];
				Input.mouseUp[b] = mouseReleased[b];
				Input.mouse[b] = (Input.mouse[b] || mousePressed[b]) && !mouseReleased[b];
				mousePressed[b] = mouseReleased[b] = false;
			}
			Input.mouseDelta = pendingMove;
			Input.mousePos += new Vector3(pendingMove.x, pendingMove.y, 0f);
			Input.scroll = pendingScroll;
			pendingMove = Vector2.zero;
			pendingScroll = 0f;
		}

		public static void PressKey(KeyCode k) { pressed.Add(k); }
		public static void ReleaseKey(KeyCode k) { released.Add(k); }
		public static void HoldMouse(int button) { mousePressed[button] = true; }
		public static void ReleaseMouse(int button) { mouseReleased[button] = true; }
		public static void MoveMouse(float dx, float dy) { pendingMove += new Vector2(dx, dy); }
		public static void SetMousePosition(Vector3 p) { Input.mousePos = p; }
		public static void Scroll(float value) { pendingScroll += value; }
		public static void ClickGUI(string buttonText) { GUI.clicked = buttonText; }
		// What the last frame's OnGUI drew: labels (text) and textures (image), in order.
		public static (Rect position, string text, Texture image)[] Drawn() { return GUI.drawn.ToArray(); }
		// As Unity's Input.simulateMouseWithTouches: touch i holds mouse button i, and the first touch moves the mouse.
		public static void SetTouches(params Touch[] touches)
		{
			for (int b = 0; b < 3; b++)
				if ((touches.Length > b) != (Input.touchList.Length > b)) { if (touches.Length > b) HoldMouse(b); else ReleaseMouse(b); }
			if (touches.Length > 0)
			{
				MoveMouse(touches[0].deltaPosition.x, touches[0].deltaPosition.y);
				Input.mousePos = touches[0].position - touches[0].deltaPosition;
			}
			Input.touchList = touches;
		}
		public static void SetLoadedLevel(int level) { Application.loadedLevel = level; }
		public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }
		public static void SetPlatform(RuntimePlatform p) { Application.platform = p; }
		public static void SetDataFolder(string path) { Application.persistentDataPath = path; PlayerPrefs.Reload(); }
		public static void SetResourcesFolder(string path) { Resources.folder = path; }
		public static void AddLayer(string name, int layer) { LayerMask.AddLayer(name, layer); }
		public static bool QuitRequested { get { return Application.quitRequested; } }

		// Drops every object and resets the clock and the input, so that a test starts from an empty scene.
		public static void Reset()
		{
			foreach (GameObject g in RootObjects()) Object.DestroyImmediate(g);
			objects.Clear();
			Application.quitRequested = false;
			behaviours.Clear();
			routines.Clear();
			pendingDestroy.Clear();
			Time.time = 0f;
			Time.frameCount = 0;
			Time.captureFramerate = 0;
			Input.held.Clear();
			Input.mouse = new bool[3];
			Input.mousePos = Vector3.zero;
			Input.touchList = new Touch[0];
		}
	}
}
