/*
 * Grows the local scale by _mScale per second times _mSpeed, measured with DateTime.Now, and never
 * lets any axis drop below zero.
 */
using UnityEngine;
using System;

public class ChromaScaleOverTime : MonoBehaviour
{
    public Vector3 _mScale = Vector3.one;
    public float _mSpeed = 1.0f;

    private DateTime _mTimer = System.DateTime.Now;

    void OnEnable()
    {
        _mTimer = System.DateTime.Now;
    }

    void Update()
    {
        var lDeltaTime = System.DateTime.Now - _mTimer;
        
        var lDelta = (float)(lDeltaTime).TotalSeconds;

        _mTimer = System.DateTime.Now;

        Vector3 lScale = transform.localScale;

        lScale += _mScale * (lDelta * _mSpeed);

        // A negative _mScale shrinks an axis down to zero and holds it there instead of flipping
        // the object.
        lScale.x = Mathf.Max(lScale.x, 0.0f);
        lScale.y = Mathf.Max(lScale.y, 0.0f);
        lScale.z = Mathf.Max(lScale.z, 0.0f);

        transform.localScale = lScale;
    }
}
