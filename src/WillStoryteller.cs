/*
 * Plays the hero's sprite animations at the bonfire: sit down and get up, each with a sound, and
 * an endless chain of weighted random idles. Every animation first kills the tweens running on the
 * renderer, so starting get-up ends the idle chain. Idle weights pair with idleAnims by list
 * index.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class WillStoryteller : MonoBehaviour
{
    public static string bonfireSitDownSoundName = "bonfire_will_sit";
    public static string bonfireGetUpSoundName = "bonfire_will_getup";

    public SpriteRenderer spriteRenderer;

    [Header("Sit down")]
    public SpriteAnimationData sitDownAnim;

    [Header("Idles")]
    public List<SpriteAnimationData> idleAnims;
    public List<float> idleWeights;

    [Header("Get up")]
    public SpriteAnimationData getUpAnim;

    WeightedList<SpriteAnimationData> _idleAnims;

    void Awake()
    {
        // SetUp idle animations weights
        _idleAnims = new WeightedList<SpriteAnimationData>();
        _idleAnims.SetItems(idleAnims, idleWeights);
    }

    /// <summary>
    /// Kills the renderer's tweens so no completion callback fires after destruction.
    /// </summary>
    void OnDestroy()
    {
        spriteRenderer.DOKill();
    }
    
    public void PlaySitDownAnim(Action onFinished = null)
    {
        MasterAudio.PlaySound(bonfireSitDownSoundName);
        PlayAnimation(sitDownAnim, onFinished);
    }
    
    /// <summary>
    /// Each idle's completion starts another, so the chain runs until a later PlayAnimation or
    /// OnDestroy kills the tween.
    /// </summary>
    public void PlayRandomIdleAnim(Action onFinished = null)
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
    
    public void PlayGetUpAnim(Action onFinished = null)
    {
        MasterAudio.PlaySound(bonfireGetUpSoundName);
        PlayAnimation(getUpAnim, onFinished);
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
