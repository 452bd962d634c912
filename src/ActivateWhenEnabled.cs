using UnityEngine;

/// <summary>
/// Activate the gameObjects in the list when enabled
/// </summary>
public class ActivateWhenEnabled : MonoBehaviour
{
    public GameObject[] activateWhenEnabled;

    /// <summary>
    /// Runs on every enable, so each re-enable turns the listed objects on again; a null entry
    /// throws here.
    /// </summary>
    private void OnEnable()
    {
        foreach( GameObject go in activateWhenEnabled)
        {
            go.SetActive(true);
        }
    }
}
