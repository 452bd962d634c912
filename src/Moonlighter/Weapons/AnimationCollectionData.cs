/*
 * Asset holding a list of animation clips, creatable from the Scriptables menu.
 */
using UnityEngine;

namespace Moonlighter.Weapons
{
    [CreateAssetMenu(menuName = "Scriptables/Anim Collection")]
    public class AnimationCollectionData:ScriptableObject
    {
        public AnimationClip[] animations;
    }
}
