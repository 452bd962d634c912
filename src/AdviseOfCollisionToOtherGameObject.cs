using UnityEngine;

/// <summary>
/// Receives trigger entries but does nothing with them.
/// </summary>
public class AdviseOfCollisionToOtherGameObject : MonoBehaviour {
    public GameObject gameObjectToAdvise;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void OnTriggerEnter2D(Collider2D other)
    {
        
    }
}
