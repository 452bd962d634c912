using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Sounds of a showcase in the shop.
/// </summary>
public class SoundsShowcase : MonoBehaviour
{
	public void PlayPlaceItem()
	{
		MasterAudio.PlaySound("shop_showcase_place_item");
	}
}
