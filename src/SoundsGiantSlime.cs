using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Sounds of the giant slime mini-boss.
/// </summary>
public class SoundsGiantSlime : MonoBehaviour
{
    /// <summary>
    /// The swell just before a slime splits in two.
    /// </summary>
    public void PlaySlimePreSplit()
    {
        MasterAudio.PlaySound3DAtTransform("giantslime_presplit", transform);
    }
}
