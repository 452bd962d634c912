/*
 * Moves the object to local position _mPosition each time it is enabled.
 */
using UnityEngine;

public class ChromaSetPosition : MonoBehaviour
{
    public Vector3 _mPosition = Vector3.zero;

    void OnEnable()
    {
        transform.localPosition = _mPosition;
    }
}
