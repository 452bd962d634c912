/*
 * Loops weighted random idle animations on Zenon's sprite from Start onward. Each idle's
 * completion picks the next one, and killing the renderer's tweens first means a new animation
 * replaces the old one.
 */
using System;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class ZenonStoryteller : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;

    [Header("Idles")]
    public List<SpriteAnimationData> idleAnims;
    public List<float> idleWeights;

    WeightedList<SpriteAnimationData> _idleAnims;

    void Awake()
    {
        // SetUp idle animations weights
        _idleAnims = new WeightedList<SpriteAnimationData>();
        _idleAnims.SetItems(idleAnims, idleWeights);
    }

    void Start()
    {
        PlayRandomIdleAnim();
    }

    void OnDestroy()
    {
        // Stops the idle chain so no callback fires after destruction.
        spriteRenderer.DOKill();
    }

    public void PlayRandomIdleAnim()
    {
        if (gameObject != null)
        {
            var anim = _idleAnims.GetRandom();
            PlayAnimation(anim, () => 
            {
                // Go to next animation
                PlayRandomIdleAnim();
            });
        }
    }

    private void PlayAnimation(SpriteAnimationData anim, Action onFinished)
    {
        spriteRenderer.DOKill();
        anim.PlayOnSpriteRenderer(spriteRenderer).OnComplete(() =>
        {
            if (onFinished != null)
            {
                onFinished();
            }
        });
    }
}
