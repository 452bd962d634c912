// Stand-in for the Razer Chroma SDK's Unity script (UnityNativeChromaSDKPlayOnEnable): it plays a
// lighting animation on Razer keyboards while its object is enabled, lighting some keys and turning
// others off. There is no Chroma device here, so nothing lights up; the animation's settings are kept.
using UnityEngine;

public class UnityNativeChromaSDKPlayOnEnable : MonoBehaviour
{
	public string AnimationName = "";

	/// <summary>Chroma key codes to light and to turn off in the keyboard animation.</summary>
	public int[] keysToIluminate = new int[0];
	public int[] keysToShutdown = new int[0];

	/// <summary>Rebuilds the animation with the key lists; with no device there is nothing to send.</summary>
	public void UpdateAnimation()
	{
	}
}
