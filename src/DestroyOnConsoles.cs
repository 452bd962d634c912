using UnityEngine;

/// <summary>
/// Component whose Start method performs no action.
/// </summary>
public class DestroyOnConsoles : MonoBehaviour {
	private void Start()
	{
	}
}
