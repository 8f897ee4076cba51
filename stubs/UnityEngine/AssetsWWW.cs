// Stand-in for the Unity engine (UnityEngine): WWW downloads, asset bundles and JsonUtility. Not Unity's code; only
// the members the viewer's scripts call. file:// URLs and plain paths are read from disk at once; http(s) runs on
// HttpClient and completes on the first poll after the response arrives.
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task<(byte[], string)> request;
		readonly CancellationTokenSource cancel;
		byte[] data;
		string err;
		bool done;

		public string url { get; }

		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				cancel = new CancellationTokenSource();
				request = Fetch(url, cancel.Token);
				return;
			}
			string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(7)) : url;
			int query = path.IndexOf('?');
			if (query >= 0) path = path.Substring(0, query);
			try { data = File.ReadAllBytes(path); }
			catch (Exception) { err = "Couldn't open file " + path; }
			done = true;
		}

		static async Task<(byte[], string)> Fetch(string url, CancellationToken token)
		{
			try
			{
				using (HttpResponseMessage r = await client.GetAsync(url, token))
				{
					byte[] body = await r.Content.ReadAsByteArrayAsync();
					return (body, r.IsSuccessStatusCode ? null : (int)r.StatusCode + " " + r.ReasonPhrase);
				}
			}
			catch (Exception e)
			{
				return (null, e.Message);
			}
		}

		void Poll()
		{
			if (done || !request.IsCompleted) return;
			(data, err) = request.Result;
			done = true;
		}

		public bool isDone { get { Poll(); return done; } }
		/// <summary>
		/// Progress here is 0 until the request completes and then 1, unlike Unity, which reports
		/// fractional progress while the download runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { Poll(); return err; } }
		public byte[] bytes
		{
			get
			{
				if (!isDone)
				{
					Debug.LogError("WWW: the download of " + url + " has not finished");
					return new byte[0];
				}
				return data ?? new byte[0];
			}
		}
		public string text { get { return DecodeText(bytes); } }
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}
		public Texture2D textureNonReadable { get { return texture; } }
		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

		// The stand-in cannot read Unity asset bundles.
		public AssetBundle assetBundle
		{
			get
			{
				Debug.LogError("WWW: the stand-in cannot load the asset bundle " + url);
				return null;
			}
		}

		public void Dispose() { cancel?.Cancel(); }

		internal static string DecodeText(byte[] b)
		{
			int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
			return Encoding.UTF8.GetString(b, skip, b.Length - skip);
		}
	}

	public class AssetBundle : Object
	{
		/// <summary>
		/// This stub never has a main asset, and Unload is an empty body, whereas Unity returns the
		/// bundle's main asset and releases the bundle's memory on Unload.
		/// </summary>
		public Object mainAsset { get { return null; } }
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	// Public (or [SerializeField]) fields of serializable types, nested classes, arrays and lists.
	public static class JsonUtility
	{
		public static T FromJson<T>(string json)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json)) return (T)Read(typeof(T), doc.RootElement);
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message);
			}
		}

		static object Read(Type t, JsonElement e)
		{
			if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t == typeof(bool)) return e.GetBoolean();
			if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
			if (t.IsPrimitive || t == typeof(decimal))
				return Convert.ChangeType(e.TryGetInt64(out long l) ? l : e.GetDouble(), t, System.Globalization.CultureInfo.InvariantCulture);
			if (t.IsArray)
			{
				Array a = Array.CreateInstance(t.GetElementType(), e.GetArrayLength());
				int i = 0;
				foreach (JsonElement item in e.EnumerateArray()) a.SetValue(Read(t.GetElementType(), item), i++);
				return a;
			}
			object o = Activator.CreateInstance(t, true);
			if (o is IList list && t.IsGenericType)
			{
				foreach (JsonElement item in e.EnumerateArray()) list.Add(Read(t.GetGenericArguments()[0], item));
				return list;
			}
			for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
				foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && e.TryGetProperty(f.Name, out JsonElement v))
						f.SetValue(o, Read(f.FieldType, v));
			return o;
		}
	}
}
