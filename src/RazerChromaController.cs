/*
 * Drives keyboard lighting effects by keeping at most one child object active at a time. Awake
 * must run before any call: it stores the singleton and looks up eight named children under this
 * transform. PlayAnimation turns off the previous child when a different animation is requested,
 * maps the enum to its child, and for the area animations can push key lists into a keyboard
 * component before enabling it.
 */
using System.Linq;
using UnityEngine;

public class RazerChromaController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened controller is the one other code reaches.
    /// </summary>
    public static RazerChromaController Instance;

    GameObject _unknown;
    GameObject _town;
    GameObject _golem;
    GameObject _desert;
    GameObject _forest;
    GameObject _tech;
    GameObject _hit;
    GameObject _glitch;

    /// <summary>
    /// Child enabled by the latest call, or null after None; the next different request turns it
    /// off.
    /// </summary>
    GameObject _lastActivatedAnimation;
    RazerAnimationRegistry _lastAnimation;

    public enum RazerAnimationRegistry
    {
        Unknown,
        Town,
        Golem,
        Forest,
        Desert,
        Tech,
        Hit,
        Glitch,
        None
    }

    void Awake()
    {
        Instance = this;
        // Each lookup throws in Awake if the named child is missing, because Find yields null
        // before .gameObject is read.
        _unknown = transform.Find("Unknown").gameObject;
        _town = transform.Find("Town").gameObject;
        _golem = transform.Find("GolemDungeon").gameObject;
        _desert = transform.Find("DesertDungeon").gameObject;
        _forest = transform.Find("ForestDungeon").gameObject;
        _tech = transform.Find("TechDungeon").gameObject;
        _hit = transform.Find("Hit").gameObject;
        _glitch = transform.Find("Random_Keyboard").gameObject;
    }

    public void PlayAnimation(RazerAnimationRegistry animation, int[] iluminatedKeys = null, int[] shutdownKeys = null)
    {
        // A repeated request, such as Town then Town, skips the deactivation and just enables the
        // same child again.
        if (_lastActivatedAnimation != null && _lastAnimation != animation)
        {
            _lastActivatedAnimation.SetActive(false);
        }
        _lastAnimation = animation;

        switch (animation)
        {
            case RazerAnimationRegistry.Unknown:
                _lastActivatedAnimation = _unknown;
                break;
            case RazerAnimationRegistry.Town:
                _lastActivatedAnimation = _town;
                break;
            case RazerAnimationRegistry.Golem:
                _lastActivatedAnimation = _golem;
                break;
            case RazerAnimationRegistry.Desert:
                _lastActivatedAnimation = _desert;
                break;
            case RazerAnimationRegistry.Forest:
                _lastActivatedAnimation = _forest;
                break;
            case RazerAnimationRegistry.Tech:
                _lastActivatedAnimation = _tech;
                break;
            case RazerAnimationRegistry.Hit:
                _lastActivatedAnimation = _hit;
                break;
            case RazerAnimationRegistry.Glitch:
                _lastActivatedAnimation = _glitch;
                break;
            // None only switches the last animation off; any unlisted value throws here.
            case RazerAnimationRegistry.None:
                _lastActivatedAnimation = null;
                return;
            default:
                throw new System.Exception("Animation not registered");
        }

        // Unknown, Hit and Glitch are enabled as they are; the other cases pick the first attached
        // play-on-enable component whose AnimationName contains "Keyboard".
        switch (animation)
        {
            case RazerAnimationRegistry.Unknown:
            case RazerAnimationRegistry.Hit:
            case RazerAnimationRegistry.Glitch:
                _lastActivatedAnimation.SetActive(true);
                break;
            default:
                var script = _lastActivatedAnimation.transform.GetComponents<UnityNativeChromaSDKPlayOnEnable>().Where(x => x.AnimationName.Contains("Keyboard")).FirstOrDefault();

                // Key lists apply only when both arrays are given, and they are set before
                // SetActive so the enabled animation already uses them.
                if (iluminatedKeys != null && shutdownKeys != null)
                {
                    script.keysToShutdown = shutdownKeys;
                    script.keysToIluminate = iluminatedKeys;
                    script.UpdateAnimation();
                }
                _lastActivatedAnimation.SetActive(true);
                break;
        }
    }
}
