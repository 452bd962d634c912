/*
 * Plays the dual weapon skeleton's step, hammer and sword sounds through MasterAudio; the step
 * always uses the "dualskeleton_step_01" sound name.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundsDualWeaponSkeleton : MonoBehaviour
{
    public void PlayDualSkeletonStep() {
        MasterAudio.PlaySound("dualskeleton_step_01");
    }

    public void PlayDualSkeletonHammer() {
        MasterAudio.PlaySound("dualskeleton_hammer");
    }

    public void PlayDualSkeletonSword() {
        MasterAudio.PlaySound("dualskeleton_sword");
    }
}
