using UnityEngine;

/// <summary>
/// Camera effect that draws the view at a width of w pixels and scales it up to the screen, so a
/// small w gives big pixels (the pixelated transition between rooms). It works only while enabled.
/// </summary>
public class PixelBoy : MonoBehaviour
{
	public int w = 720;
}
