using UnityEngine;

/// <summary>
/// A place in the shop a visitor walks to. InUse marks it as taken, so two visitors do not head
/// for the same point.
/// </summary>
public class TargetPoint : MonoBehaviour
{
	public bool InUse;
}
