/*
 * Configures one bird from its inspector values, then hands control to an IBirdController. Init
 * installs the animator override and passes itself and the path to the controller before
 * activating it. Afterwards the component only forwards nearby tree hits and animation ends to the
 * controller.
 */
using System.Collections.Generic;
using UnityEngine;

public class BirdBehaviour : MonoBehaviour
{
    public bool canMove;
    public float timeSpeedFraction;
    public float stopDistance;
    public float areaDistance;
    public List<Vector2> path;

    private Animator animator;
    private IBirdController birdController;

    public void Init(AnimatorOverrideController animatorController, IBirdController birdController)
    {
        // Subscribes before the null check, so a bird destroyed just below still unsubscribes in
        // OnDestroy.
        TreeBehaviour.OnTreeBeingHit += TreeBeingHit;
        if (animatorController == null)
        {
            Destroy(gameObject);
            return;
        }

        // An empty path turns movement off even when canMove was set.
        canMove = canMove && path.Count > 0;

        animator = gameObject.GetComponent<Animator>();

        animator.runtimeAnimatorController = animatorController;

        this.birdController = birdController;

        birdController.Bind(this);
        birdController.SetPath(path);
        birdController.Activate();
    }

    private void OnDestroy()
    {
        TreeBehaviour.OnTreeBeingHit -= TreeBeingHit;
    }
    private void TreeBeingHit(TreeBehaviour tree)
    {
        if(Vector3.Distance(tree.transform.position,transform.position) < 100)
        {
            birdController.TreeBeingHit();
        }
    }

    public void OnAnimationEnd()
    {
        birdController.OnAnimationEnded();
    }

    private void Activate()
    {
        birdController.Activate();
    }
    private void Deactivate()
    {
        birdController.Deactivate();
    }
}
