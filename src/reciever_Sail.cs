using UnityEngine;

/// <summary>
/// Base of the sails; Sail receives the sail-state bit mask of the boat.
/// </summary>
public abstract class reciever_Sail : MonoBehaviour
{
	public virtual void Sail(byte sails)
	{
	}
}
