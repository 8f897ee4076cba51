// Stand-in for the Unity engine (UnityEngine): cameras with real projection math, colliders with world bounds and
// ray casts, and rigidbodies. Not Unity's code; only the members the viewer's scripts call. Render is inert.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture;

		public static Camera main
		{
			get
			{
				return GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
			}
		}

		public Rect pixelRect
		{
			get
			{
				float sw = targetTexture ? targetTexture.width : Screen.width, sh = targetTexture ? targetTexture.height : Screen.height;
				return new Rect(rect.x * sw, rect.y * sh, rect.width * sw, rect.height * sh);
			}
		}
		public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }
		public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }
		public float aspect { get { return pixelHeight > 0 ? pixelWidth / (float)pixelHeight : 1f; } }

		// OpenGL-style projection, camera looking down -z in camera space, as Unity reports it.
		public Matrix4x4 projectionMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.zero;
				float n = nearClipPlane, f = farClipPlane;
				if (orthographic)
				{
					m[0, 0] = 1f / (orthographicSize * aspect);
					m[1, 1] = 1f / orthographicSize;
					m[2, 2] = -2f / (f - n);
					m[2, 3] = -(f + n) / (f - n);
					m[3, 3] = 1f;
				}
				else
				{
					float c = 1f / (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
					m[0, 0] = c / aspect;
					m[1, 1] = c;
					m[2, 2] = -(f + n) / (f - n);
					m[2, 3] = -2f * f * n / (f - n);
					m[3, 2] = -1f;
				}
				return m;
			}
		}

		// World to camera space: the transform's position and rotation (no scale), with z negated.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Quaternion q = transform.rotation;
				Vector3 p = transform.position;
				Vector3[] axes = { q * Vector3.right, q * Vector3.up, -(q * Vector3.forward) };
				Matrix4x4 m = Matrix4x4.identity;
				for (int r = 0; r < 3; r++)
				{
					m[r, 0] = axes[r].x;
					m[r, 1] = axes[r].y;
					m[r, 2] = axes[r].z;
					m[r, 3] = -Vector3.Dot(axes[r], p);
				}
				return m;
			}
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 v = worldToCameraMatrix.MultiplyPoint(position);
			Matrix4x4 p = projectionMatrix;
			float w = orthographic ? 1f : -v.z;
			float x = p[0, 0] * v.x / w, y = p[1, 1] * v.y / w;
			return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, -v.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		// Camera-local point (z forward) at depth z for a viewport position.
		Vector3 ViewportToLocal(Vector3 v, float z)
		{
			Matrix4x4 p = projectionMatrix;
			float sx = (2f * v.x - 1f) / p[0, 0], sy = (2f * v.y - 1f) / p[1, 1];
			return orthographic ? new Vector3(sx, sy, z) : new Vector3(sx * z, sy * z, z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return transform.position + transform.rotation * ViewportToLocal(position, position.z);
		}

		// Rays start on the near plane.
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = transform.position + transform.rotation * ViewportToLocal(position, nearClipPlane);
			Vector3 dir = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, dir);
		}
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect r = pixelRect;
			return ViewportPointToRay(new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, 0f));
		}

		/// <summary>
		/// Render does nothing in this stub, unlike Unity, where it draws the camera's view into
		/// its target texture or the screen.
		/// </summary>
		public void Render() { }
	}

	public struct RaycastHit
	{
		/// <summary>
		/// Only the hit point is filled in by this stub, while Unity's RaycastHit also reports the
		/// distance, the surface normal and the collider that was hit.
		/// </summary>
		public Vector3 point;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

		// World-space box around the transformed local box; empty when disabled.
		public Bounds bounds
		{
			get
			{
				Bounds b = new Bounds(Vector3.zero, Vector3.zero);
				if (!enabled) return b;
				Bounds lb = LocalBounds;
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 min = Vector3.zero, max = Vector3.zero;
				for (int i = 0; i < 8; i++)
				{
					Vector3 c = m.MultiplyPoint(new Vector3((i & 1) == 0 ? lb.min.x : lb.max.x, (i & 2) == 0 ? lb.min.y : lb.max.y, (i & 4) == 0 ? lb.min.z : lb.max.z));
					min = i == 0 ? c : new Vector3(Math.Min(min.x, c.x), Math.Min(min.y, c.y), Math.Min(min.z, c.z));
					max = i == 0 ? c : new Vector3(Math.Max(max.x, c.x), Math.Max(max.y, c.y), Math.Max(max.z, c.z));
				}
				b.SetMinMax(min, max);
				return b;
			}
		}

		// The ray goes into local space, where t stays the world distance along the normalised direction.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!enabled) return false;
			Matrix4x4 toLocal = transform.worldToLocalMatrix;
			float t = LocalHit(toLocal.MultiplyPoint(ray.origin), toLocal.MultiplyVector(ray.direction));
			if (t < 0f || t > maxDistance) return false;
			hitInfo.point = ray.origin + ray.direction * t;
			return true;
		}
		internal virtual float LocalHit(Vector3 o, Vector3 d) { return -1f; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }

		// Slab test; a ray starting inside the box does not hit it.
		internal override float LocalHit(Vector3 o, Vector3 d)
		{
			Bounds b = LocalBounds;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int a = 0; a < 3; a++)
			{
				if (Math.Abs(d[a]) < 1e-12f)
				{
					if (o[a] < b.min[a] || o[a] > b.max[a]) return -1f;
					continue;
				}
				float t1 = (b.min[a] - o[a]) / d[a], t2 = (b.max[a] - o[a]) / d[a];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			return near <= far && near >= 0f ? near : -1f;
		}
	}

	// Uses the MeshFilter's mesh unless one is assigned; ray casts hit front faces only, as Unity's do by default.
	public class MeshCollider : Collider
	{
		Mesh assigned;

		public Mesh sharedMesh
		{
			get
			{
				if (assigned) return assigned;
				MeshFilter mf = GetComponent<MeshFilter>();
				return mf ? mf.sharedMesh : null;
			}
			set { assigned = value; }
		}

		internal override Bounds LocalBounds { get { Mesh m = sharedMesh; return m ? m.bounds : base.LocalBounds; } }

		internal override float LocalHit(Vector3 o, Vector3 d)
		{
			Mesh m = sharedMesh;
			if (!m) return -1f;
			Vector3[] v = m.vertices;
			int[] tri = m.triangles;
			float best = -1f;
			for (int i = 0; i + 2 < tri.Length; i += 3)
			{
				Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a;
				if (Vector3.Dot(Vector3.Cross(e1, e2), d) >= 0f) continue;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(d, q) / det, t = Vector3.Dot(e2, q) / det;
				if (w < 0f || u + w > 1f || t < 0f) continue;
				if (best < 0f || t < best) best = t;
			}
			return best;
		}
	}

	public class Rigidbody : Component
	{
		/// <summary>
		/// The flag is only stored in this stub: no physics runs, whereas in Unity it stops the
		/// physics simulation from rotating the body.
		/// </summary>
		public bool freezeRotation { get; set; }
	}
}
