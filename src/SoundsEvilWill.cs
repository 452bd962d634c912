/*
 * Plays Evil Will's sword, bow, roll and charge sounds through MasterAudio by name, one sound per
 * method. The three main sword swings use separate sound names. Charging is the only sound with a
 * stop method, which halts all playing instances of it.
 */
using DarkTonic.MasterAudio;
using UnityEngine;


public class SoundsEvilWill : MonoBehaviour
{
    public void PlayEvilWillSword01 ()
    {
        MasterAudio.PlaySound("EvilWill_sword_01");
    }

    public void PlayEvilWillSword02 ()
    {
        MasterAudio.PlaySound("EvilWill_sword_02");
    }

    public void PlayEvilWillSword03 ()
    {
        MasterAudio.PlaySound("EvilWill_sword_03");
    }

    public void PlayEvilWillSecondarySword ()
    {
        MasterAudio.PlaySound("EvilWill_sword_secondary");
    }

    public void PlayEvilWillMainBow ()
    {
        MasterAudio.PlaySound("EvilWill_mainbow");
    }

    public void PlayEvilWillSecondaryBow ()
    {
        MasterAudio.PlaySound("EvilWill_secondarybow");
    }

    public void PlayEvilWillRoll ()
    {
        MasterAudio.PlaySound("EvilWill_roll");
    }

    /// <summary>
    /// No result is kept, so ending this sound relies on the by-name stop in StopEvilWillCharging.
    /// </summary>
    public void PlayEvilWillCharging ()
    {
        MasterAudio.PlaySound("EvilWill_charging");
    }

    public void StopEvilWillCharging ()
    {
        MasterAudio.StopAllOfSound("EvilWill_charging");
    }

    public void PlayEvilWillCharged ()
    {
        MasterAudio.PlaySound("EvilWill_charged");
    }
}
