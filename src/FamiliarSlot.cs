/*
 * Shows one familiar in the world yard in one of four states read from FamiliarsManager. Equipped
 * shows an empty body, unlocked loops a weighted idle animation, hatching shows an egg that
 * wobbles once two or fewer hatch cycles remain, and any other state stays blank unless selected,
 * when it loops the idle animation tinted with blockedColor at full flash. Init must run first,
 * because every graphics path reads materials and sprites through the yard's
 * familiarSlotResources. Two tweens are tracked, the running animation and the delayed restart of
 * the egg wobble, and each Play method kills both before starting, so one loop runs per slot.
 * SetSelector, OnEquipped and OnUnequipped all lead back into RefreshGraphics.
 */
using DG.Tweening;
using UnityEngine;
#pragma warning disable 0067

public class FamiliarSlot : MonoBehaviour
{
    public FamiliarBase.Familiars familiar;
    public SpriteRenderer familiarRenderer;
    public SpriteRenderer eggSpriteRenderer;
    public SpriteRenderer eggShadowRenderer;
    public SpriteRenderer selectorRenderer;
    public ParticleSystem teleportParticles;

    private FamiliarsYard _familiarsYard;
    /// <summary>
    /// The tween now animating this slot; each Play method replaces it and KillCurrentTween clears
    /// it.
    /// </summary>
    private DG.Tweening.Tween _activeTweener;
    /// <summary>
    /// The pending DelayedCall that restarts the egg wobble after rotDelay seconds.
    /// </summary>
    private DG.Tweening.Tween _delayedAnimation;
    /// <summary>
    /// Read only in the last branch of RefreshGraphics, where it chooses between a blank sprite and
    /// the blocked idle loop.
    /// </summary>
    private bool _isSelected;

    //EGG ANIM
    public Vector3 punchRotation = new Vector3(0f, 0f, 10f);
    /// <summary>
    /// These egg values go straight into DOPunchRotation; rotDelay is the pause in seconds between
    /// two wobbles.
    /// </summary>
    public float rotDuration = 1f;
    public int vibrato = 10;
    public float elasticity = 1f;
    public float rotDelay = 5f;

    /// <summary>
    /// _familiarsYard must be stored before SetSelector, which can itself call RefreshGraphics for
    /// a familiar that is not equipped, unlocked or hatching; that case is refreshed twice.
    /// </summary>
    public void Init(FamiliarsYard familiarsYard)
    {
        _familiarsYard = familiarsYard;
        SetSelector(false);
        RefreshGraphics();
    }

    /// <summary>
    /// Kills both tweens so their completion callbacks cannot start new animations on a destroyed
    /// object, and cancels any Invoke-scheduled calls on this behaviour.
    /// </summary>
    private void OnDestroy()
    {
        KillCurrentTween();
        KillDelayedAnimation();
        CancelInvoke();
    }

    public void RefreshGraphics()
    {
        // A pending egg restart is stopped first, so a slot that leaves the hatching state does
        // not start wobbling again after the delay.
        KillDelayedAnimation();
        // Branch order matters: equipped is tested before unlocked, so an equipped familiar shows
        // the empty body rather than the idle loop.
        if (FamiliarsManager.IsEquipped(familiar))
        {
            SetActiveFamiliarBody(true);
            SetActiveEgg(false);
            familiarRenderer.material = _familiarsYard.familiarSlotResources.familiarMaterial;
            // Resets the flash that the blocked-and-selected branch sets to 1, so a slot that
            // changes state does not stay flashed.
            familiarRenderer.material.SetFloat("_FlashAmount", 0f);
            KillCurrentTween();
            // The body object stays active but draws nothing while the familiar is equipped.
            familiarRenderer.sprite = null;            
        }
        else if (FamiliarsManager.IsUnlocked(familiar))
        {
            SetActiveFamiliarBody(true);
            SetActiveEgg(false);
            familiarRenderer.material = _familiarsYard.familiarSlotResources.familiarMaterial;
            familiarRenderer.material.SetFloat("_FlashAmount", 0f);
            KillCurrentTween();
            PlayIdleAnimation();
        }
        else if (FamiliarsManager.IsHatching(familiar))
        {            
            SetActiveFamiliarBody(false);
            SetActiveEgg(true);
            familiarRenderer.material = _familiarsYard.familiarSlotResources.eggMaterial;
            familiarRenderer.material.SetFloat("_FlashAmount", 0f);
            eggSpriteRenderer.sprite = _familiarsYard.familiarSlotResources.GetSlotResources(familiar).eggSprite;
            // Resets the tilt so a wobble killed partway through does not leave the egg rotated.
            eggSpriteRenderer.transform.localRotation = Quaternion.identity;
            // With 3 cycles left the egg stays still; at 2 or fewer the wobble loop starts.
            if (FamiliarsManager.GetRemainingHatchCycles(familiar) <= 2)
            {
                KillCurrentTween();
                PlayEggAnimation();
            }
        }
        else
        {
            SetActiveFamiliarBody(true);
            SetActiveEgg(false);
            // Unselected, the body is active with a null sprite, so nothing shows; selecting the
            // slot reveals the familiar tinted and flashed.
            if(!_isSelected)
            {
                familiarRenderer.material = _familiarsYard.familiarSlotResources.familiarMaterial;
                KillCurrentTween();
                familiarRenderer.sprite = null;
            }
            else
            {
                familiarRenderer.material = _familiarsYard.familiarSlotResources.familiarMaterial;
                familiarRenderer.material.SetVector("_Color", _familiarsYard.familiarSlotResources.blockedColor);
                familiarRenderer.material.SetFloat("_FlashAmount", 1f);
                KillCurrentTween();
                PlayBlockedIdleAnimation();
            }
        }
    }

    /// <summary>
    /// Only the blocked state depends on _isSelected, so only that state is redrawn; other states
    /// keep their running animation.
    /// </summary>
    public void SetSelector(bool active)
    {
        _isSelected = active;
        if(selectorRenderer != null)
        {
            selectorRenderer.gameObject.SetActive(active);
        }

        if( !FamiliarsManager.IsEquipped(familiar) &&
            !FamiliarsManager.IsUnlocked(familiar) &&
            !FamiliarsManager.IsHatching(familiar))
        {
            RefreshGraphics();
        }
    }

    /// <summary>
    /// Picks a weighted random idle animation and calls itself on completion, so each cycle makes a
    /// new pick. SetUpdate(true) runs it on unscaled time, so it keeps playing when Time.timeScale
    /// is zero, and SetRecyclable(false) stops DOTween from reusing the tween object after it is
    /// killed.
    /// </summary>
    [ContextMenu("PlayIdleAnimation")]    
    public void PlayIdleAnimation()
    {
        KillCurrentTween();
        KillDelayedAnimation();
        SpriteAnimationData spriteAnimationData = _familiarsYard.familiarSlotResources.GetSlotResources(familiar).GetWeightedSpriteAnimationData();
        _activeTweener = spriteAnimationData.PlayOnSpriteRenderer(familiarRenderer)
                                            .SetUpdate(true)
                                            .SetRecyclable(false)
                                            .OnComplete(() => PlayIdleAnimation()) as DG.Tweening.Tween;
    }

    /// <summary>
    /// Same self-restarting loop as PlayIdleAnimation but without SetUpdate, so it follows scaled
    /// time.
    /// </summary>
    public void PlayBlockedIdleAnimation()
    {
        KillCurrentTween();
        KillDelayedAnimation();
        SpriteAnimationData spriteAnimationData = _familiarsYard.familiarSlotResources.GetSlotResources(familiar).GetWeightedSpriteAnimationData();
        _activeTweener = spriteAnimationData.PlayOnSpriteRenderer(familiarRenderer)
                                            .OnComplete(() => PlayBlockedIdleAnimation()) as DG.Tweening.Tween;
    }

    /// <summary>
    /// The wobble lives in _activeTweener and the wait in _delayedAnimation; killing only the
    /// wobble after it has finished still leaves the delayed call to restart it. The delayed call
    /// ignores time scale.
    /// </summary>
    [ContextMenu("PlayEggAnimation")]
    public void PlayEggAnimation()
    {
        KillCurrentTween();
        KillDelayedAnimation();
        eggSpriteRenderer.sprite = _familiarsYard.familiarSlotResources.GetSlotResources(familiar).eggSprite;
        eggSpriteRenderer.transform.localRotation = Quaternion.identity;
        _activeTweener = eggSpriteRenderer.transform.DOPunchRotation(punchRotation, rotDuration, vibrato, elasticity).OnComplete(() =>
        {
            _delayedAnimation = DOVirtual.DelayedCall(rotDelay, () => PlayEggAnimation(), true);
        });        
    }
    
    [ContextMenu("KillCurrentTween")]
    public void KillCurrentTween()
    {
        // Nulling the field lets both kill methods be called repeatedly without touching an old
        // tween again.
        if (_activeTweener != null)
        {
            _activeTweener.Kill();
            _activeTweener = null;
        }
    }

    public void KillDelayedAnimation()
    {
        if (_delayedAnimation != null)
        {
            _delayedAnimation.Kill();
            _delayedAnimation = null;
        }
    }

    /// <summary>
    /// Equip and unequip differ only in the state FamiliarsManager reports, so the manager must be
    /// updated before either is called.
    /// </summary>
    public void OnEquipped()
    {
        teleportParticles.Play();
        RefreshGraphics();
    }

    public void OnUnequipped()
    {
        teleportParticles.Play();
        RefreshGraphics();
    }


    public void SetActiveFamiliarBody(bool active)
    {
        familiarRenderer.gameObject.SetActive(active);
    }

    public void SetActiveEgg(bool active)
    {
        // The egg and its shadow are always toggled together.
        eggSpriteRenderer.gameObject.SetActive(active);
        eggShadowRenderer.gameObject.SetActive(active);
    }


}
