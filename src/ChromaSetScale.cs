/*
 * Forces the local scale to _mScale every frame, replacing any other value.
 */
using UnityEngine;

public class ChromaSetScale : MonoBehaviour
{
    public Vector3 _mScale = Vector3.one;

    void Update()
    {
        transform.localScale = _mScale;
    }
}
