/*
 * Sets the flash amount of the attached Image's material to full and its colour to white at start,
 * then copies _tintProgress into the flash amount every frame.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class HagglerTintAplhaAccessor : MonoBehaviour
{
    /// <summary>
    /// Inspector-set value from 0 to 1, written to _FlashAmount on each Update.
    /// </summary>
    [PropertyRange(0, 1)] public float _tintProgress;
    
    Material _material;

    private Color _color = new Color(1, 1, 1, 0);
    
    void Start()
    {
        _material = GetComponent<UnityEngine.UI.Image>().material;
        
        _material.SetFloat("_FlashAmount", 1f);
        _material.SetColor("_Color", Color.white);
    }

    void Update()
    {
        _material.SetFloat("_FlashAmount", _tintProgress);
        _material.SetColor("_Color", _material.color);
    }
}
