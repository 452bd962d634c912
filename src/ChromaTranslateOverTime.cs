/*
 * Moves the object in world space along _mDirection, scaled by _mSpeed, per wall-clock second
 * measured with DateTime.Now.
 */
using UnityEngine;
using System;

public class ChromaTranslateOverTime : MonoBehaviour
{
    public Vector3 _mDirection = Vector3.zero;
    public float _mSpeed = 1.0f;

    private DateTime _mTimer = System.DateTime.Now;

    // Use this for initialization
    void OnEnable()
    {
        _mTimer = System.DateTime.Now;
    }

    // Update is called once per frame
    void Update()
    {
        float lDelta = (float)(System.DateTime.Now - _mTimer).TotalSeconds;

        _mTimer = System.DateTime.Now;

        {
            Vector3 lPosition = transform.position;

            // _mDirection is not normalized, so its length also scales the speed: (2,0,0) at speed
            // 1 covers 2 units per second.
            lPosition += _mDirection * (lDelta * _mSpeed);

            transform.position = lPosition;
        }
    }
}
