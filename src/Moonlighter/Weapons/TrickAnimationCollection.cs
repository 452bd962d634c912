/*
 * Component holding two AnimationCollectionData references, enabledAnimations and
 * disableddAnimations, set in the inspector.
 */
using UnityEngine;

namespace Moonlighter.Weapons
{
    public class TrickAnimationCollection : MonoBehaviour
    {
        public AnimationCollectionData enabledAnimations;
        public AnimationCollectionData disableddAnimations;

    }
}
