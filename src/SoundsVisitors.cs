using UnityEngine;

/// <summary>
/// Sound holder of a shop visitor; VisitorAnimations keeps a reference to it and plays nothing
/// through it.
/// </summary>
public class SoundsVisitors : MonoBehaviour
{
}
