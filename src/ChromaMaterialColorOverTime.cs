/*
 * Eases this object's mesh renderer material color toward _mToColor each frame, timed by
 * DateTime.Now so Time.timeScale does not affect it.
 */
using UnityEngine;
using System;

public class ChromaMaterialColorOverTime : MonoBehaviour
{
    public Color _mToColor = Color.white;
    public float _mSpeed = 1.0f;

    private DateTime _mTimer = System.DateTime.Now;

    void OnEnable()
    {
        _mTimer = System.DateTime.Now;
    }

    void Update()
    {
        MeshRenderer lMeshRenderer = GetComponent<MeshRenderer>();

        if(lMeshRenderer)
        {
            Material lMaterial = lMeshRenderer.material;

            if(lMaterial)
            {
                Color lColor = lMaterial.color;
                
                float lDelta = (float)(System.DateTime.Now - _mTimer).TotalSeconds;
                
                _mTimer = System.DateTime.Now;

                // The factor is clamped to 0..1: 0.02 s at speed 1 closes 2% of the remaining gap,
                // so the approach slows as it nears the target.
                lColor = Color.Lerp(lColor, _mToColor, lDelta * _mSpeed);
                
                lMaterial.color = lColor;
            }
        }
    }
}
