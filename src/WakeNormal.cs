/*
 * A component that declares no members of its own beyond MonoBehaviour.
 */
using UnityEngine;

public class WakeNormal : MonoBehaviour
{
}
