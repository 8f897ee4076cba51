// Stand-in for the Unity engine (UnityEngine): Transform, the parent/child hierarchy and the pose.
// Not Unity's code; only what the viewer's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentT;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		Vector3 localPos = Vector3.zero, localScl = Vector3.one;
		Quaternion localRot = Quaternion.identity;

		internal void CopyFrom(Transform t)
		{
			localPos = t.localPos;
			localRot = t.localRot;
			localScl = t.localScl;
			if (t.go == go)
			{
				parentT = t.parentT;
				children = t.children;
				foreach (Transform c in children) c.parentT = this;
				if (parentT != null) parentT.children[parentT.children.IndexOf(t)] = this;
			}
		}

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return parentT == null ? localPos : parentT.TransformPoint(localPos); }
			set { localPos = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentT == null ? localRot : parentT.rotation * localRot; }
			set { localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 l = localRot * Vector3.Scale(localScl, p) + localPos;
			return parentT == null ? l : parentT.TransformPoint(l);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 l = (parentT == null ? p : parentT.InverseTransformPoint(p)) - localPos;
			l = Quaternion.Inverse(localRot) * l;
			return new Vector3(l.x / localScl.x, l.y / localScl.y, l.z / localScl.z);
		}

		static Matrix4x4 Affine(Func<Vector3, Vector3> f)
		{
			Matrix4x4 m = Matrix4x4.identity;
			Vector3 o = f(Vector3.zero);
			Vector3[] cols = { f(Vector3.right) - o, f(Vector3.up) - o, f(Vector3.forward) - o, o };
			for (int c = 0; c < 4; c++)
				for (int r = 0; r < 3; r++) m[r, c] = cols[c][r];
			return m;
		}
		public Matrix4x4 localToWorldMatrix { get { return Affine(TransformPoint); } }
		public Matrix4x4 worldToLocalMatrix { get { return Affine(InverseTransformPoint); } }

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position, scl = lossyScale;
			Quaternion rot = rotation;
			SetParentRaw(p);
			if (!worldPositionStays) return;
			position = pos;
			rotation = rot;
			Vector3 ps = p == null ? Vector3.one : p.lossyScale;
			localScale = new Vector3(scl.x / ps.x, scl.y / ps.y, scl.z / ps.z);
		}
		internal void SetParentRaw(Transform p)
		{
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this);
		}

		public Transform root { get { return parentT == null ? this : parentT.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int i) { return children[i]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.Find(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public void SetSiblingIndex(int i)
		{
			// A root transform is left where it is in this stub, whereas Unity reorders root
			// objects within the scene.
			if (parentT == null) return;
			parentT.children.Remove(this);
			parentT.children.Insert(Math.Min(Math.Max(i, 0), parentT.children.Count), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void Rotate(Vector3 axis, float angle) { localRot = localRot * Quaternion.AngleAxis(angle, axis); }
		public void LookAt(Vector3 target) { LookAt(target, Vector3.up); }
		public void LookAt(Vector3 target, Vector3 up)
		{
			Vector3 d = target - position;
			if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, up);
		}
	}
}
