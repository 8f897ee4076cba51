using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Every course boundary a race has had, in the order received.
/// </summary>
public class CourseBoundary : MonoBehaviour
{
	public List<BoundaryDefinition> history = new List<BoundaryDefinition>();
}
