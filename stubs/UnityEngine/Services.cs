// Stand-in for the Unity engine (UnityEngine): Application, Screen, Debug, PlayerPrefs, Resources, Random,
// SystemInfo, LayerMask and render/quality settings. Not Unity's code; only the members the viewer's scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum ThreadPriority { Low, BelowNormal, Normal, High = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		static LogCallback logCallback;
		static string persistentPath;

		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.WindowsPlayer;
		public static bool isEditor { get; internal set; }
		public static bool isPlaying { get; internal set; } = true;
		public static int loadedLevel { get; internal set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
		internal static bool quitRequested;

		public static string persistentDataPath
		{
			get
			{
				// The first read creates and returns a viewer-persistent folder under the system
				// temp path, unlike Unity, whose folder depends on the company and product name.
				if (persistentPath == null) persistentDataPath = Path.Combine(Path.GetTempPath(), "viewer-persistent");
				return persistentPath;
			}
			internal set
			{
				Directory.CreateDirectory(value);
				persistentPath = value;
			}
		}

		/// <summary>
		/// Only sets quitRequested here; Unity closes the player.
		/// </summary>
		public static void Quit() { quitRequested = true; }
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
		internal static void RaiseLog(string message, string stackTrace, LogType type) { logCallback?.Invoke(message, stackTrace, type); }
	}

	public static class Debug
	{

		static void Write(object message, string stackTrace, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.RaiseLog(text, stackTrace, type);
		}
		/// <summary>
		/// Log and LogError give the log callback an empty stack trace, where Unity passes the
		/// caller's.
		/// </summary>
		public static void Log(object message) { Write(message, "", LogType.Log); }
		public static void LogError(object message) { Write(message, "", LogType.Error); }
		public static void LogException(Exception e) { Write(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception); }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 1024;
		public static int height { get; internal set; } = 768;
		public static bool fullScreen { get; set; }
		public static Resolution currentResolution { get; internal set; } = new Resolution { width = 1920, height = 1080 };

		/// <summary>
		/// Width and height change at once here; Unity applies a new resolution only when the
		/// current frame ends.
		/// </summary>
		public static void SetResolution(int w, int h, bool full)
		{
			width = w;
			height = h;
			fullScreen = full;
		}
	}

	public static class SystemInfo
	{
		public static int maxTextureSize { get; internal set; } = 16384;
	}

	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
	}

	public struct LayerMask
	{
		static readonly Dictionary<string, int> layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
		};
		internal static void AddLayer(string name, int layer) { layers[name] = layer; }
		public static int NameToLayer(string name) { return name != null && layers.TryGetValue(name, out int l) ? l : -1; }
	}

	public static class Random
	{
		static System.Random rng = new System.Random();
		internal static void Seed(int seed) { rng = new System.Random(seed); }

		/// <summary>
		/// value and the float Range never reach their upper end here, because NextDouble stays
		/// below 1; Unity's include it.
		/// </summary>
		public static float value { get { return (float)rng.NextDouble(); } }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, int> ints;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, int> Prefs
		{
			get
			{
				if (ints == null) Reload();
				return ints;
			}
		}

		internal static void Reload()
		{
			ints = new Dictionary<string, int>();
			if (!File.Exists(FilePath)) return;
			foreach (string line in File.ReadAllLines(FilePath))
			{
				int tab = line.LastIndexOf('\t');
				if (tab > 0 && int.TryParse(line.Substring(tab + 1), out int v)) ints[line.Substring(0, tab)] = v;
			}
		}

		public static int GetInt(string key) { return Prefs.TryGetValue(key, out int v) ? v : 0; }
		public static void SetInt(string key, int value)
		{
			Prefs[key] = value;
			// Each SetInt rewrites the whole file at once, where Unity writes PlayerPrefs to disk
			// only on Save or on quitting.
			File.WriteAllLines(FilePath, ints.Select(p => p.Key + "\t" + p.Value));
		}
	}

	// Resources/<path>.png|.jpg load as Texture2D or Sprite, .txt/.bytes/.json/.xml as TextAsset; prefabs are registered.
	public static class Resources
	{
		internal static string folder;
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		public static Object Load(string path, Type type)
		{
			if (type == typeof(GameObject) || type == typeof(Object))
				if (prefabs.TryGetValue(path, out GameObject prefab)) return prefab;
			if (loaded.TryGetValue((path, type), out Object cached) && cached) return cached;
			Object result = null;
			if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
			{
				string file = Find(path, ".png", ".jpg", ".jpeg");
				if (file != null)
				{
					Texture2D tex = new Texture2D(2, 2);
					tex.LoadImage(File.ReadAllBytes(file));
					tex.name = Path.GetFileName(path);
					result = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
				}
			}
			else if (type == typeof(TextAsset))
			{
				string file = Find(path, ".txt", ".bytes", ".json", ".xml", ".csv", ".html");
				if (file != null) result = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			}
			if (result != null) loaded[(path, type)] = result;
			return result;
		}

		static string Find(string path, params string[] extensions)
		{
			if (folder == null) return null;
			return extensions.Select(e => Path.Combine(folder, path + e)).FirstOrDefault(File.Exists);
		}

		/// <summary>
		/// Frees nothing here, and the loaded cache keeps every asset; Unity unloads the assets
		/// nothing references.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager { }
}
