using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A town tree the hero can hit with a weapon: it shakes, sheds leaves and tells the birds nearby
/// through OnTreeBeingHit. Subclasses decide what a hit drops.
/// </summary>
public class TreeBehaviour : MonoBehaviour
{
    /// <summary>
    /// Raised with the tree that was hit. A plain delegate field rather than an event, so that
    /// subclasses can raise it.
    /// </summary>
    public static Action<TreeBehaviour> OnTreeBeingHit;

    public GameObject fallingLeaves;

    /// <summary>
    /// Drops land within this distance of the tree.
    /// </summary>
    public float radius = 20f;

    protected float lastTimeHit = -1000f;

    /// <summary>
    /// How many drops this tree has given; capped by the maxTimesTreeHitDropped constant.
    /// </summary>
    protected int timesTreeHitDropped;

    public virtual void OnTriggerEnter2D(Collider2D other)
    {
        // Hits closer together than attackTickTime count once.
        if (lastTimeHit + Constants.GetFloat("attackTickTime") > Time.time)
            return;

        if (IsWeapon(other))
        {
            this.DOKill(true);
            transform.DOShakeRotation(0.3f, Vector3.forward * 5, 90, 90).SetUpdate(false).SetTarget(this);

            if (fallingLeaves != null)
            {
                GameObject leaves = Instantiate(fallingLeaves, transform.position, Quaternion.identity);
                leaves.transform.SetParent(transform);
            }

            if (OnTreeBeingHit != null)
            {
                OnTreeBeingHit(this);
            }

            lastTimeHit = Time.time;
        }
    }

    private static bool IsWeapon(Collider2D other)
    {
        return other.gameObject.tag.Equals("BigSword") || other.gameObject.tag.Equals("ShortSword") || other.gameObject.tag.Equals("PlayerProjectile") || other.gameObject.tag.Equals("Spear") || other.gameObject.tag.Equals("Gloves");
    }
}
