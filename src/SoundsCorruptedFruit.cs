/*
 * Plays the "fruittree_blop_corrupted" MasterAudio sound on each call.
 */
using UnityEngine;
using DarkTonic.MasterAudio;


public class SoundsCorruptedFruit : MonoBehaviour
{
	public void PlayFruitTreeBlopCorrupted() 
    {
        MasterAudio.PlaySound("fruittree_blop_corrupted");
    }
}
