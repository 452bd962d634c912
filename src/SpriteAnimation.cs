using UnityEngine;

/// <summary>
/// A sprite animation placed on an object of a panel (the notebook's stick prompts). The panel
/// only holds references to it.
/// </summary>
public class SpriteAnimation : MonoBehaviour
{
}
