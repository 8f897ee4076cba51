// Stand-in for the Unity engine (UnityEngine): AnimationCurve and Keyframe. Not Unity's code; only the members the viewer's scripts call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
	}

	// Hermite curve, clamped to the first/last key outside the key range.
	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> k = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get => k.ToArray();
			set { k = new List<Keyframe>(value); k.Sort((p, q) => p.time.CompareTo(q.time)); }
		}
		public int length => k.Count;
		public Keyframe this[int i] => k[i];

		// Returns the new key's index (-1 if a key already sits at that time); its tangents are smoothed.
		public int AddKey(float time, float value)
		{
			int i = 0;
			while (i < k.Count && k[i].time < time)
				i++;
			if (i < k.Count && k[i].time == time)
				return -1;
			k.Insert(i, new Keyframe(time, value));
			SmoothTangents(i, 0f);
			return i;
		}

		public void SmoothTangents(int index, float weight)
		{
			if (index < 0 || index >= k.Count || k.Count < 2)
				return;
			Keyframe key = k[index];
			float m;
			if (index == 0)
				m = Slope(k[0], k[1]);
			else if (index == k.Count - 1)
				m = Slope(k[index - 1], key);
			else
				m = (1f + weight) * 0.5f * Slope(k[index - 1], key) + (1f - weight) * 0.5f * Slope(key, k[index + 1]);
			key.inTangent = key.outTangent = m;
			k[index] = key;
		}

		static float Slope(Keyframe a, Keyframe b)
		{
			float dt = b.time - a.time;
			return dt == 0f ? 0f : (b.value - a.value) / dt;
		}

		public float Evaluate(float time)
		{
			int n = k.Count;
			if (n == 0)
				return 0f;
			if (time <= k[0].time)
				return k[0].value;
			if (time >= k[n - 1].time)
				return k[n - 1].value;
			int lo = 0, hi = n - 1;
			while (hi - lo > 1)
			{
				int mid = (lo + hi) / 2;
				if (k[mid].time <= time) lo = mid; else hi = mid;
			}
			Keyframe a = k[lo], b = k[hi];
			float dt = b.time - a.time, s = (time - a.time) / dt;
			float m0 = a.outTangent * dt, m1 = b.inTangent * dt;
			if (float.IsInfinity(m0) || float.IsInfinity(m1))
				return a.value;
			float s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * m1;
		}
	}
}
