using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// The scuffle loop while the hero wrestles a thief (or a bird) for a stolen item.
/// </summary>
public class SoundsThief : MonoBehaviour
{
	public void PlayFight()
	{
		MasterAudio.PlaySound("shop_thief_fight");
	}

	public void StopFight()
	{
		MasterAudio.StopAllOfSound("shop_thief_fight");
	}
}
