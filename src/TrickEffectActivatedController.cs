/*
 * Plays activate and deactivate animations on this object's Animator in response to TrickWeapon's
 * static trick-effect events. Every live instance reacts to each event. Because the handlers are
 * removed in OnDestroy, a destroyed instance no longer receives calls.
 */
using Moonlighter.Weapons;
using UnityEngine;

public class TrickEffectActivatedController : MonoBehaviour
{
    private Animator _animator;

    /// <summary>
    /// The trigger names are hashed once and reused on every SetTrigger call.
    /// </summary>
    private static readonly int Activate = Animator.StringToHash("Activate");
    private static readonly int Deactivate = Animator.StringToHash("Deactivate");

    /// <summary>
    /// Subscribes to static TrickWeapon events; the handlers are unsubscribed in OnDestroy.
    /// </summary>
    private void Awake()
    {
        TrickWeapon.OnTrickEffectActivated += ActivateEffect;
        TrickWeapon.OnTrickEffectDeactivated += DeactivateEffect;
        _animator = GetComponent<Animator>();
    }

    private void OnDestroy()
    {
        TrickWeapon.OnTrickEffectActivated -= ActivateEffect;
        TrickWeapon.OnTrickEffectDeactivated -= DeactivateEffect;
    }

    [ContextMenu("Activate")]
    public void ActivateEffect()
    {
        // The context menu entries let the animations be triggered in the editor without the
        // weapon event.
        _animator.SetTrigger(Activate);
    }

    [ContextMenu("Deactivate")]
    public void DeactivateEffect()
    {
        _animator.SetTrigger(Deactivate);
    }
}
