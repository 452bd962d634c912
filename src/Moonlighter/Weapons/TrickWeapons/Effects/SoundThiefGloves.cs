using DarkTonic.MasterAudio;
using UnityEngine;

namespace Moonlighter.Weapons.TrickWeapons.Effects
{
    /// <summary>
    /// Sounds of the thief gloves' trick effect.
    /// </summary>
    public class SoundThiefGloves : MonoBehaviour
    {
        /// <summary>
        /// Played on every hit of the gloves, at the gloves.
        /// </summary>
        public void PlayStealSound()
        {
            MasterAudio.PlaySound3DAtTransform("thief_gloves_steal", transform);
        }
    }
}
