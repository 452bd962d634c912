/*
 * Destroys its GameObject killTime seconds after Start unless killTime is zero. DestroyGameObject
 * destroys it on demand.
 */
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour {

    public float killTime = 0.0f;

    private void Start()
    {
        if(killTime != 0.0f)
        {
            Destroy(gameObject, killTime);
        }
    }

    public void DestroyGameObject()
    {
        Destroy(gameObject);
    }
}
