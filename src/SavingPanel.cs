/*
 * Shows a short save indicator. Enable fades in an image and text and plays a sprite sequence at
 * 12 frames per second while the particles fade out. It then calls OnDurationFinished, which runs
 * the given callback and closes the current panel.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class SavingPanel : Panel 
{
    [Header("Saving Panel")]
    public float textDuration;
    public float idleDuration;
    public ParticleSystem system;
    public Text saveText;
    public Image saveImage;
    public List<Sprite> saveAnimation;
    private Action _callback;

    public void Enable(Action callback = null)
    {
        base.Enable();
        _callback = callback;

        // Animate sprites
        saveImage.DOKill();
        // Kills a pending finish call left by an earlier Enable, since that call is tagged with
        // this panel as its id.
        DOTween.Kill(this);
        float frameRate = 12;
        // The sequence length comes from the frame count: 24 frames give 2 s, after which the
        // image and text fade out.
        float timeDuration = saveAnimation.Count * (1 / frameRate);

        saveImage.DOFade(0, 0);
        saveText.DOFade(0, 0);
        saveImage.DOFade(1, 0.1f).SetDelay(0.01f);
        saveText.DOFade(1, 0.1f).SetDelay(0.01f);
        saveImage.DOSprite(saveAnimation, timeDuration).SetDelay(0.01f);
        saveImage.DOFade(0, 0.1f).SetDelay(timeDuration);
        saveText.DOFade(0, 0.1f).SetDelay(timeDuration);
        DOVirtual.DelayedCall(idleDuration, OnDurationFinished).SetDelay(timeDuration).SetId(this);

        Color c = Color.white;
        // Fades the particle start color from opaque to transparent white over both durations
        // combined.
        DOTween.To(() => c, (value) => 
        {
            c = value;
            system.startColor = c;
        }, new Color32(255, 255, 255, 0), textDuration+idleDuration).SetEase(Ease.OutQuint);


        system.Play();
    }

    public override void Disable()
    {
        base.Disable();
    }

    public void OnDurationFinished()
    {
        system.Stop();
        if (_callback != null)
        {
            _callback();
        }
        GUIManager.Instance.DisableCurrentPanelAfterTime(0.1f);
    }
}
