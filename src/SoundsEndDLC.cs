/*
 * Plays the "will_spit_endgame" MasterAudio sound each time PlayWillSplitEndGame is called.
 */
using DarkTonic.MasterAudio;
using UnityEngine;


public class SoundsEndDLC : MonoBehaviour
{
    public void PlayWillSplitEndGame()
    {
        MasterAudio.PlaySound("will_spit_endgame");
    }
}
