using UnityEngine;

/// <summary>
/// Keeps its GameObject across scene loads once Start runs.
/// </summary>
public class DontDestroyOnLoad : MonoBehaviour 
{
	private void Start()
	{
		DontDestroyOnLoad(gameObject);
	}
}
