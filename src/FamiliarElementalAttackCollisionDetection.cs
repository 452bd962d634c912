/*
 * Relays each 2D trigger or collision entry to the linked familiar's AttackHit, passing the
 * touched GameObject.
 */
using UnityEngine;

public class FamiliarElementalAttackCollisionDetection : MonoBehaviour
{
    public MotherGolemFamiliarElemental motherGolemFamiliarElemental;

    public void OnTriggerEnter2D(Collider2D other)
    {
        // Unity's bool cast is false when the field is unassigned or destroyed, so contacts are
        // then ignored.
        if ((bool)motherGolemFamiliarElemental)
        {
            motherGolemFamiliarElemental.AttackHit(other.gameObject);
        }
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if ((bool)motherGolemFamiliarElemental)
        {
            motherGolemFamiliarElemental.AttackHit(collision.gameObject);
        }
    }
}
