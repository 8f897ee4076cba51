// Stand-in for the Unity engine (UnityEngine): meshes, mesh filters, renderers, materials and shaders. Not Unity's
// code; only the members the viewer's scripts call. Drawing is inert; geometry, weights and material values are kept.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	// Arrays are copied in and out and replaced whole, so a MemberwiseClone copy never shares changes.
	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0];
		Color[] cols = new Color[0];
		int[][] subMeshes = { new int[0] };
		Bounds box;

		public int vertexCount { get { return verts.Length; } }
		public int subMeshCount { get { return subMeshes.Length; } }
		public Bounds bounds { get { return box; } }

		public Vector3[] vertices
		{
			get { return (Vector3[])verts.Clone(); }
			set
			{
				if (subMeshes.SelectMany(t => t).Any(i => i >= value.Length))
				{
					Debug.LogError("Mesh: the triangles refer to more vertices than the new vertex array has");
					return;
				}
				if (value.Length != verts.Length)
				{
					norms = Resize(norms, value.Length);
					uv0 = Resize(uv0, value.Length);
					uv1 = Resize(uv1, value.Length);
					cols = Resize(cols, value.Length);
				}
				verts = (Vector3[])value.Clone();
			}
		}
		public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = Channel(value, "normals") ?? norms; } }
		public Vector2[] uv { get { return (Vector2[])uv0.Clone(); } set { uv0 = Channel(value, "uv") ?? uv0; } }
		public Vector2[] uv2 { get { return (Vector2[])uv1.Clone(); } set { uv1 = Channel(value, "uv2") ?? uv1; } }
		public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = Channel(value, "colors") ?? cols; } }
		public int[] triangles
		{
			get { return subMeshes.SelectMany(t => t).ToArray(); }
			set
			{
				if (value.Length % 3 != 0 || value.Any(i => i < 0 || i >= verts.Length))
				{
					Debug.LogError("Mesh: a triangle index is past the last vertex");
					return;
				}
				subMeshes = new[] { (int[])value.Clone() };
				RecalculateBounds();
			}
		}
		public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }

		static T[] Resize<T>(T[] a, int n)
		{
			if (a.Length == 0) return a;
			Array.Resize(ref a, n);
			return a;
		}
		T[] Channel<T>(T[] value, string what)
		{
			if (value == null || value.Length == 0) return new T[0];
			if (value.Length == verts.Length) return (T[])value.Clone();
			Debug.LogError("Mesh: " + what + " must have one entry per vertex");
			return null;
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0)
			{
				box = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = verts[0], max = verts[0];
			foreach (Vector3 v in verts)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			box = new Bounds((min + max) * 0.5f, max - min);
		}

		// Area-weighted face normals summed per vertex index, as Unity does for shared vertices.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[verts.Length];
			foreach (int[] t in subMeshes)
				for (int i = 0; i + 2 < t.Length; i += 3)
				{
					Vector3 face = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
					n[t[i]] += face;
					n[t[i + 1]] += face;
					n[t[i + 2]] += face;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			norms = n;
		}
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		[NonSerialized] bool instanced;

		public Mesh sharedMesh
		{
			get { return shared; }
			set
			{
				shared = value;
				instanced = false;
			}
		}
		// Unity hands out a private copy of the shared mesh on first access.
		public Mesh mesh
		{
			get
			{
				if (!instanced)
				{
					Mesh copy = shared ? Instantiate(shared) : new Mesh();
					copy.name = shared ? shared.name + " Instance" : "";
					shared = copy;
					instanced = true;
				}
				return shared;
			}
			set
			{
				shared = value;
				instanced = true;
			}
		}
	}

	public class Shader : Object
	{
		public int maximumLOD = -1;
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			// Any non-empty name gives a shader here, made on first request and reused after that,
			// unlike Unity, where Shader.Find returns null for a name that no shader has.
			if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Color> colorValues = new Dictionary<string, Color>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader ? shader.name : "";
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetFloat(string prop, float v) { floats[prop] = v; }
		public void SetColor(string prop, Color v) { colorValues[prop] = v; }
		// As in Unity, vectors and colours share one property store.
		public void SetVector(string prop, Vector4 v) { colorValues[prop] = new Color(v.x, v.y, v.z, v.w); }
		public Vector4 GetVector(string prop) { Color c = GetColor(prop); return new Vector4(c.r, c.g, c.b, c.a); }
		public Color GetColor(string prop) { return colorValues.TryGetValue(prop, out Color v) ? v : default(Color); }
		public void SetTexture(string prop, Texture v) { textures[prop] = v; }
		public Texture GetTexture(string prop) { return textures.TryGetValue(prop, out Texture v) ? v : null; }
		public void SetMatrix(string prop, Matrix4x4 v) { matrices[prop] = v; }
		public Matrix4x4 GetMatrix(string prop) { return matrices.TryGetValue(prop, out Matrix4x4 v) ? v : Matrix4x4.identity; }

		protected internal override Object CloneAsset()
		{
			Material m = (Material)base.CloneAsset();
			m.floats = new Dictionary<string, float>(floats);
			m.colorValues = new Dictionary<string, Color>(colorValues);
			m.textures = new Dictionary<string, Texture>(textures);
			m.matrices = new Dictionary<string, Matrix4x4>(matrices);
			return m;
		}
	}

	// Renderer.material returns a per-renderer copy of the shared material, made on first access.
	public class Renderer : Component
	{
		Material[] mats = new Material[0];
		[NonSerialized] Material instance;

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;

		public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); } }
		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set
			{
				Material[] m = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1];
				m[0] = value;
				mats = m;
			}
		}
		public Material material
		{
			get
			{
				Material current = sharedMaterial;
				if (current == null || ReferenceEquals(current, instance)) return current;
				instance = Instantiate(current);
				instance.name = current.name + " (Instance)";
				sharedMaterial = instance;
				return instance;
			}
			set { sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		float[] weights = new float[0];

		/// <summary>
		/// Weights are only stored here and the mesh is never deformed, whereas Unity blends the
		/// mesh's blend shapes by these weights.
		/// </summary>
		public void SetBlendShapeWeight(int index, float value)
		{
			float[] w = (float[])weights.Clone();
			if (index >= w.Length) Array.Resize(ref w, index + 1);
			w[index] = value;
			weights = w;
		}
		public float GetBlendShapeWeight(int index) { return index < weights.Length ? weights[index] : 0f; }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] points = { Vector3.zero, new Vector3(0, 0, 1) };
		internal float startWidth = 1f, endWidth = 1f;

		public void SetVertexCount(int count)
		{
			Vector3[] p = (Vector3[])points.Clone();
			Array.Resize(ref p, Math.Max(0, count));
			points = p;
		}
		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= points.Length)
			{
				Debug.LogError("LineRenderer: no position " + index);
				return;
			}
			Vector3[] p = (Vector3[])points.Clone();
			p[index] = position;
			points = p;
		}
		/// <summary>
		/// The widths are only kept in this stub, and no line is drawn from the stored points as
		/// Unity would draw it.
		/// </summary>
		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}
	}
}
