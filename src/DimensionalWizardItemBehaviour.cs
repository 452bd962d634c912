/*
 * Animates one object dropped by the portal attack, either a rock or a bomb, and returns it to the
 * pool when its last non-looping animation ends. StartItemFall tweens it down from 350 units above
 * its slot while a shadow grows beneath it. A rock damages a 15-unit circle on landing, becomes an
 * obstacle, and plays its closing frames four seconds after the fall began. A bomb runs a chain of
 * sprite lists, each started by a frame callback or delayed call of the one before, ending in an
 * explosion that checks for damage on its frames. All sprite playback shares one coroutine and
 * frameIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

public class DimensionalWizardItemBehaviour : MonoBehaviour
{
    public DimensionalItemType dimensionalItemType;
    public CircleCollider2D obstacleCollider;
    public BoxCollider2D damageCollider;
    public SpriteRenderer itemRenderer;
    public Transform shadowTransform;
    public ParticleSystem groundParticles;

    /// <summary>
    /// Shadow placements and final scales for each item type; the shadow grows from zero to these
    /// during the fall.
    /// </summary>
    private Vector3 rockShadowPosition = new Vector3(-1f, -10f, 0f);
    private Vector3 rockShadowScale = new Vector3(1f, 1f, 1f);
    private Vector3 bombShadowPosition = new Vector3(-1f, -17f, 0f);
    private Vector3 bombShadowScale = new Vector3(0.4f, 0.35f, 0f);

    private Vector3 itemOriginalPosition = new Vector3(0, 350f, 0);
    private DimensionalWizardBehaviour enemyOwner;
    private Enemy enemy;
    private SpriteDepthOrderRender orderer;
    private DimensionalWizardPortalAnimationsWrap animationsWrap;
    private Coroutine animationCoroutine;

    private bool isFalling;

    private Vector3 bombExplosionPoint = new Vector3(0f, -5f, 0f);
    private int frameIndex = 0;
    private int fpsAnimationSpeed = 12;

    public enum DimensionalItemType
    {
        General, Bomb
    }

    public void Init(DimensionalItemType newType, DimensionalWizardBehaviour owner, DimensionalWizardPortalAnimationsWrap animations)
    {
        enemyOwner = owner;
        enemy = enemyOwner.enemy;
        dimensionalItemType = newType;
        orderer = GetComponentInChildren<SpriteDepthOrderRender>();
        animationsWrap = animations;

        // Frame 0 of each list is the sprite shown while falling; later frames are played after
        // landing.
        itemRenderer.sprite = newType == DimensionalItemType.Bomb ? animationsWrap.bombFallingEndSpritesList[0] : animationsWrap.dimensionalItemsSprites[0];
        itemRenderer.flipX = UnityEngine.Random.value > 0.5f ? true : false;
        obstacleCollider.enabled = false;
        isFalling = false;
    }

    public void StartItemFall(float fallDuration)
    {
        transform.localPosition = itemOriginalPosition;
        isFalling = true;
        if (dimensionalItemType == DimensionalItemType.Bomb)
        {
            // InExpo keeps the item near the top until late in the fall, and the shadow, eased the
            // same way, grows in step with it.
            transform.DOLocalMoveY(0f, fallDuration).SetUpdate(false).SetEase(Ease.InExpo).OnComplete(() => OnBombAproachToFloor());
            shadowTransform.localScale = Vector3.zero;
            shadowTransform.localPosition = bombShadowPosition;
            shadowTransform.gameObject.SetActive(true);
            shadowTransform.DOScale(bombShadowScale, fallDuration).SetUpdate(false).SetEase(Ease.InExpo);
        }
        else
        {
            // The landing sound is scheduled at 80% of the fall, before the rock touches down at
            // fallDuration.
            DOVirtual.DelayedCall(fallDuration * 0.8f, () =>
            {
                MasterAudio.PlaySound("DimensionalWizard_rock");
            }, false).SetEase(Ease.InExpo);
            transform.DOLocalMoveY(0f, fallDuration).SetUpdate(false).SetEase(Ease.InExpo).OnComplete(() => DoItemDamage());
            shadowTransform.localScale = Vector3.zero;
            shadowTransform.localPosition = rockShadowPosition;
            shadowTransform.gameObject.SetActive(true);
            shadowTransform.DOScale(rockShadowScale, fallDuration).SetUpdate(false).SetEase(Ease.InExpo).OnComplete(() =>
            {
                shadowTransform.gameObject.SetActive(false);
            });
            // Counted from the start of the fall, so the rock stays as an obstacle for 4 s minus
            // fallDuration.
            DOVirtual.DelayedCall(4f, () => OpenItemPortal(), false);
        }
    }

    private void OnBombAproachToFloor()
    {
        shadowTransform.gameObject.SetActive(false);
        // The played list skips frame 0, so Count - 2 is its last index. The callback fires as
        // that frame is about to show, handing over to the pre-idle frames one step before this
        // list would end.
        List<int> callbackFramesToApply = new List<int> { animationsWrap.bombFallingEndSpritesList.Count - 2 };
        List<Action> callBackListToExecute = new List<Action> { OnBombArrivedToFlor };
        PlayAnimationList(animationsWrap.bombFallingEndSpritesList.GetRange(1, animationsWrap.bombFallingEndSpritesList.Count - 1), false, callbackFramesToApply, callBackListToExecute);
    }

    private void OnBombArrivedToFlor()
    {
        // Count - 1 is the last index, so the idle stage starts one step before this list would
        // end.
        List<int> callbackFramesToApply = new List<int> { animationsWrap.bombPreIdleSpritesList.Count - 1 };
        List<Action> callBackListToExecute = new List<Action> { OnBombIdle };
        PlayAnimationList(animationsWrap.bombPreIdleSpritesList, false, callbackFramesToApply, callBackListToExecute);
    }

    private void OnBombIdle()
    {
        // A looping list never reaches the end-of-list removal; the delayed call replaces it after
        // 2 s.
        PlayAnimationList(animationsWrap.bombIdleSpritesList, true);
        DOVirtual.DelayedCall(2f, () => OnStartsToExplode(), false);
    }

    private void OnStartsToExplode()
    {
        PlayAnimationList(animationsWrap.bombPreExplosionSpritesList, true);
        DOVirtual.DelayedCall(1f, () => ExplodeBomb(), false);
    }

    private void ExplodeBomb()
    {
        // Damage is checked as each of frames 1 to 10 is about to show. With an 8-frame list,
        // frameIndex reaches 1 to 8, giving 8 checks, and each check can damage the player again.
        List<int> callbackFramesToApply = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        List<Action> callBackListToExecute = new List<Action>();
        for (int i = 0; i < 10; i++)
        {
            callBackListToExecute.Add(() => DoBombDamage());
        }
        MasterAudio.PlaySound("DimensionalWizard_explosion");
        PlayAnimationList(animationsWrap.bombExplosionSpritesList, false, callbackFramesToApply, callBackListToExecute);
    }

    private void OpenItemPortal()
    {
        // Plays the rock's frames from index 2 once; when they run out, the coroutine returns the
        // item to the pool.
        PlayAnimationList(animationsWrap.dimensionalItemsSprites.GetRange(2, animationsWrap.dimensionalItemsSprites.Count - 2), false);
    }

    private void DoBombDamage()
    {
        // Centres a 30-unit circle 5 units below the bomb's pivot.
        Collider2D[] objectsInRange = Physics2D.OverlapCircleAll(transform.position + bombExplosionPoint, 30);
        foreach (Collider2D collider in objectsInRange)
        {
            if (collider.CompareTag("Player") && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject) && !HeroMerchant.Instance.heroMerchantStats.isDead && enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            }
        }
    }

    private void DoItemDamage()
    {

        Collider2D[] objectsInRange = Physics2D.OverlapCircleAll(transform.position, 15);
        foreach (Collider2D collider in objectsInRange)
        {
            if (collider.CompareTag("Player") && !HeroMerchant.Instance.heroMerchantController.CheckIfPlayerIsShieldProtected(gameObject) && !HeroMerchant.Instance.heroMerchantStats.isDead && enemy.enemyStats.isAlive)
            {
                HeroMerchant.Instance.DealDamageToPlayer(enemy.enemyStats.strength, enemy.name, HeroMerchant.DamageType.Normal, enemy);
            }
        }
        itemRenderer.sprite = animationsWrap.dimensionalItemsSprites[1];
        // Stop before Play restarts the burst even if it is still running.
        groundParticles.Stop();
        groundParticles.Play();
        transform.DOPunchPosition(Vector3.up * 12, 0.1f, 1, 1f, true);
        enemyOwner.DoWeakVibrationAndScreenShake();
        isFalling = false;
        // The obstacle collider stays off during the fall and is enabled only after landing.
        obstacleCollider.enabled = true;
    }

    private void DestroyDimensionalItem()
    {
        // Returns the parent object, not this one, to the pool.
        enemyOwner.ReturnProjectileToPool(transform.parent.gameObject);
    }

    /// <summary>
    /// Only one sprite animation runs at a time; starting one stops the previous. frameIndex is
    /// reset, so the new list starts from its first frame.
    /// </summary>
    private void PlayAnimationList(List<Sprite> listToPlay, bool animationLoop, List<int> framesToApplyCallback = null, List<Action> callbackList = null)
    {
        if (animationCoroutine != null)
        {
            StopCoroutine(animationCoroutine);
        }
        frameIndex = 0;
        object[] paramaters = new object[] { listToPlay, animationLoop, framesToApplyCallback, callbackList };
        animationCoroutine = StartCoroutine(CO_PlayAnimationList(paramaters));
    }

    /// <summary>
    /// Each frame shows for 1/12 s, so a 6-frame list runs 0.5 s. After each frame, frameIndex
    /// advances, and a callback whose frame number equals the new frameIndex runs before that frame
    /// is shown; callbackList is matched to framesToApplyCallback by position. A non-looping list
    /// breaks once frameIndex passes its last index, and the item is then returned to the pool.
    /// </summary>
    private IEnumerator CO_PlayAnimationList(object[] paramaters)
    {
        List<Sprite> listToPlay = (List<Sprite>)paramaters[0];
        bool animationLoop = (bool)paramaters[1];
        List<int> framesToApplyCallback = (List<int>)paramaters[2];
        List<Action> callbackList = (List<Action>)paramaters[3];

        WaitForSeconds animationWait = new WaitForSeconds(1f / fpsAnimationSpeed);
        while (true)
        {
            if (frameIndex >= listToPlay.Count)
            {
                frameIndex = 0;
            }

            itemRenderer.sprite = listToPlay[frameIndex];
            yield return animationWait;
            frameIndex += 1;

            if (framesToApplyCallback != null && framesToApplyCallback.Count > 0 && callbackList != null)
            {
                if (framesToApplyCallback.Contains(frameIndex))
                {
                    callbackList[framesToApplyCallback.IndexOf(frameIndex)].Invoke();
                }
            }

            if (frameIndex > listToPlay.Count - 1)
            {
                if (animationLoop)
                {
                    frameIndex = 0;
                }
                else
                {
                    break;
                }
            }
        }

        DestroyDimensionalItem();
    }
}
