/*
 * Holds a PixelRotation reference and has no behaviour of its own.
 */
using UnityEngine;
using PixelArtRotation;
using UnityEngine.UI;

public class WillRotationAnimation : MonoBehaviour
{
    public PixelRotation willRotation; 
}
