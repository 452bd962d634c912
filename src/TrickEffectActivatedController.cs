using Moonlighter.Weapons;
using UnityEngine;

public class TrickEffectActivatedController : MonoBehaviour
{
    private Animator _animator;

    private static readonly int Activate = Animator.StringToHash("Activate");
    private static readonly int Deactivate = Animator.StringToHash("Deactivate");

    /// <summary>
    /// Subscribes to static TrickWeapon events; there is no matching unsubscribe, so the handler
    /// still references this object after it is destroyed.
    /// </summary>
    private void Awake()
    {
        TrickWeapon.OnTrickEffectActivated += ActivateEffect;
        TrickWeapon.OnTrickEffectDeactivated += DeactivateEffect;
        // ActivateEffect needs the animator, so any event raised before Awake completes would find
        // it unset.
        _animator = GetComponent<Animator>();
    }

    [ContextMenu("Activate")]
    public void ActivateEffect()
    {
        _animator.SetTrigger(Activate);
    }

    [ContextMenu("Deactivate")]
    public void DeactivateEffect()
    {
        _animator.SetTrigger(Deactivate);
    }
}
