using UnityEngine;

/// <summary>
/// One of the flowers the corrupted fruit tree shoots through while its root is out: the tree
/// picks a flower, and the flower opens and has the tree spawn the shot at its position.
/// </summary>
public class FruitTreeRootFlower : MonoBehaviour
{
    private const string SHOOT_TRIGG_KEY = "Shoot";

    public FruitTreeBehaviour_Corrupted parentFruitTree;

    public void Shoot()
    {
        if (parentFruitTree == null)
        {
            parentFruitTree = GetComponentInParent<FruitTreeBehaviour_Corrupted>();
        }

        Animator animator = GetComponent<Animator>();
        if (animator)
        {
            animator.SetTrigger(SHOOT_TRIGG_KEY);
        }

        // The tree spawns the shot from the flower it chose, and clears its shooting flag so the
        // next flower may fire.
        parentFruitTree.ShootProjectileFromRootFlowers();
    }
}
