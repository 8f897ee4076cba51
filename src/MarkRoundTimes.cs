using UnityEngine;

/// <summary>
/// The earliest rounding time of each mark over all boats. Index 0 is the start, index numLegs the
/// finish; 100000 means not rounded yet.
/// </summary>
public class MarkRoundTimes
{
	public float[] marks = new float[0];

	// out-of-range indices read the nearest mark
	public float getMark(int i)
	{
		if (marks.Length == 0)
			return 100000.0f;
		return marks[Mathf.Clamp(i, 0, marks.Length - 1)];
	}

	// the last mark rounded by time t, 0 if none
	public int getMarkAtTime(float t)
	{
		for (int i = marks.Length - 1; i > 0; i--)
		{
			if (marks[i] != 100000.0f && marks[i] <= t)
				return i;
		}
		return 0;
	}

	// keeps the earliest time for mark i, growing the list to numLegs + 1 marks
	public void setMarkIfLT(int numLegs, int i, float t)
	{
		if (marks.Length < numLegs + 1)
		{
			int old = marks.Length;
			System.Array.Resize(ref marks, numLegs + 1);
			for (int j = old; j < marks.Length; j++)
				marks[j] = 100000.0f;
		}
		if (i >= 0 && i < marks.Length && t < marks[i])
			marks[i] = t;
	}
}
