using UnityEngine;

/// <summary>
/// Rock that walls off the golem king's chest. The boss room starts its animation when the fight
/// begins and, once the boss is dead, the rock crumbles and stops blocking the way.
/// </summary>
public class GolemKingRockBehaviour : MonoBehaviour
{
    public Animator animator;
    public Collider2D rockCollider;
    public float destroyDelay = 1f;

    public void PlayRockAnimationAfterTime(float time)
    {
        Invoke("PlayRockAnimation", time);
    }

    void PlayRockAnimation()
    {
        if (animator)
        {
            animator.SetTrigger("Play");
        }
    }

    public void DestroyRockOnBossDead()
    {
        CancelInvoke("PlayRockAnimation");
        if (animator)
        {
            animator.SetTrigger("Destroy");
        }
        if (rockCollider)
        {
            rockCollider.enabled = false;
        }
        // The rock stays for its crumble animation before it goes.
        Destroy(gameObject, destroyDelay);
    }
}
