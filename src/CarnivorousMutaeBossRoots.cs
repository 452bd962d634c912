/*
 * Drives one boss root. Start picks one of two root looks, flips it horizontally at random, and
 * emerges at once when disappearOnEvent is set. Attack shakes the hero's controller and emerges.
 * When disappearOnEvent is false, Attack also schedules Disappear after disappearTime, and
 * AttackEnded destroys the object.
 */
using System;
using UnityEngine;

public class CarnivorousMutaeBossRoots : MonoBehaviour
{
    public Animator animator;

    public bool disappearOnEvent;
    public float disappearTime = 1.5f;

    public float damageOnHit = 5;
    bool isDamageEnabled = true;

    void Start()
    {
        if(UnityEngine.Random.Range(0f, 1f) > 0.5f)
        {
            animator.SetInteger("rootType", 0);
        }
        else
        {
            animator.SetInteger("rootType", 1);
        }

        if (disappearOnEvent)
        {
            this.animator.SetTrigger("Emerge");
        }
        // A negative x scale mirrors the root, and each side has even odds.
        this.gameObject.transform.localScale = new Vector3(UnityEngine.Random.Range(0f, 1f) > 0.5f ? 1 : -1, 1, 1);
    }

    public void DissableDamage()
    {
        isDamageEnabled = false;
    }

    public void Attack()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("carnivorousMutaeAttackVibrationIntensity"), Constants.GetFloat("carnivorousMutaeAttackVibrationDuration"));
        this.animator.SetTrigger("Emerge");
        if (!disappearOnEvent)
            Invoke("Disappear", disappearTime);
    }
    public void DisappearAfterTime()
    {
        // The delay is random, between 0.5 and 1 second.
        Invoke("Disappear", UnityEngine.Random.Range(.5f, 1f));
    }
    public void Disappear()
    {
        this.animator.SetTrigger("Disappear");
    }
    public void AttackEnded()
    {
        Destroy(this.gameObject);
    }
}
