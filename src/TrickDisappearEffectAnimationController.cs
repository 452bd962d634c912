/*
 * Fires the Animator's Play trigger for a disappear effect, and later runs the stored callback
 * when MakeDisappearObject is called.
 */
using System;
using UnityEngine;

public class TrickDisappearEffectAnimationController : MonoBehaviour
{
    private static readonly int Play = Animator.StringToHash("Play");

    [SerializeField] private Animator animator;

    private Action _onDisappear;

    [ContextMenu("PlayTest")]
    public void PlayAnimation(Action onDisappear)
    {
        // The Animator is fetched on every call, which replaces any serialized reference.
        animator = GetComponent<Animator>();
        
        animator.SetTrigger(Play);

        _onDisappear = onDisappear;
    }

    public void MakeDisappearObject()
    {
        _onDisappear();
    }
}
