/*
 * Wraps MasterAudio calls for the fruit tree's grow, hide and branch sounds, each method firing
 * one named sound without keeping a result. The idle shake sound is stopped by name, which halts
 * every playing instance of it at once.
 */
using DarkTonic.MasterAudio;
using UnityEngine;


public class Sound_FruitTree : MonoBehaviour
{
    public void PlayFruittreeGrow ()
    {
        MasterAudio.PlaySound("fruittree_grow");
    }

    public void PlayFruitTreeHide ()
    {
        MasterAudio.PlaySound("fruittree_hide");
    }

    public void PlayFruitTreeBranchGrow ()
    {
        MasterAudio.PlaySound("fruittree_branch_grow");
    }

    public void PlayFruitTreeBranchHit ()
    {
        MasterAudio.PlaySound("fruittree_branch_hit");
    }

    /// <summary>
    /// Plays "fruittree_branch_attack"; no method in this class stops it.
    /// </summary>
    public void PlayFruitTreeBranchLoop ()
    {
        MasterAudio.PlaySound("fruittree_branch_attack");
    }

    public void PlayFruitTreeBranchLoopCorrupted ()
    {
        MasterAudio.PlaySound("fruittree_branch_attack_corrupted");
    }

    public void StopFruitTreeShake ()
    {
        MasterAudio.StopAllOfSound("fruittree_shake_idle");
    }


}
