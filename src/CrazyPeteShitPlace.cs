/*
 * Unlocks a platform achievement whenever an object tagged Player enters this object's 2D trigger.
 */
using UnityEngine;

public class CrazyPeteShitPlace : MonoBehaviour {

	void OnTriggerEnter2D(Collider2D collision)
	{
		if(collision.CompareTag("Player"))
		{
			EvsaLin.Platforms.Platform.Achievements.UnlockAchievement("CRAZY_PETE_SPECIAL_PLACE");
		}
	}
}
