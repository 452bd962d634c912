/*
 * Rotates the transform by _mRotation degrees per second scaled by _mSpeed, timed by DateTime.Now.
 */
using UnityEngine;
using System;

public class ChromaRotateOverTime : MonoBehaviour
{
    public Vector3 _mRotation = Vector3.zero;
    public float _mSpeed = 1.0f;

    private DateTime _mTimer = System.DateTime.Now;

    // Use this for initialization
    void OnEnable()
    {
        // Restarting the clock here keeps time spent disabled from producing one large jump on the
        // next frame.
        _mTimer = System.DateTime.Now;
    }

    // Update is called once per frame
    void Update()
    {
        float lDelta = (float)(System.DateTime.Now - _mTimer).TotalSeconds;

        _mTimer = System.DateTime.Now;

        transform.Rotate(_mRotation * _mSpeed * lDelta);
    }
}
