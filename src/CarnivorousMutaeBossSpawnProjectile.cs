/*
 * Throws a projectile in an arc toward projectileTargetPosition. StartMove launches a two-second
 * jump, and on landing projectileOwner is asked to spawn a cutting at that point, once per flight.
 * DestroyNow then either hands the object to onShouldBeDestroyed, such as a pool, or destroys it.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class CarnivorousMutaeBossSpawnProjectile : MonoBehaviour
{
    public float timeToDestroyAfterCrash = 0.3f;

    [HideInInspector]
    public Vector2 projectileTargetPosition;
    [HideInInspector]
    public CarnivorousMutaeBossBehaviour projectileOwner;

    public GameObject projectileArt;
    public float height;
	private bool hasCrashed;
	
	// Reutilizable thingy
	public Action<GameObject> onShouldBeDestroyed;

    Vector3 jumpEndPosition;
    float jumpTime;
    Action jumpCallback;

    void Start()
    {

    }

    public Tweener StartMove()
    {
        this.hasCrashed = false;
        MakeJump(this.projectileTargetPosition, height, 2, ReachedPosition);
        // Turns the art to face the target, adding 90 to the angle measured from Vector2.right.
        this.projectileArt.transform.eulerAngles = new Vector3(0, 0, Angle(Vector2.right, projectileTargetPosition - (Vector2)transform.position) + 90);
        return null;
    }

    /// <summary>
    /// Returns the counterclockwise angle from me to other, from 0 to 360. Vector2.Angle is
    /// unsigned, so a positive cross z flips it; for example, other (0,-1) gives 270.
    /// </summary>
    public static float Angle(Vector2 me, Vector2 other)
    {
        float angle = Vector2.Angle(other, me);
        if (Vector3.Cross(other, me).z > 0)
            angle = 360 - angle;
        return angle;
    }
    public virtual void MakeJump(Vector3 endPosition, float height, float time, Action callback)
    {
        this.jumpTime = time;
        this.jumpEndPosition = endPosition;
        this.jumpCallback = callback;

        



        // Rises to the midpoint of start and end y plus height in half the time, and ContinueJump
        // then drops to end y while x moves linearly for the full time. For example, y 0 to 100
        // with height 50 peaks at 100.
        transform.DOMoveY((endPosition.y + transform.position.y) / 2 + height, time * 0.5f).SetEase(Ease.OutQuad).OnComplete(this.ContinueJump).SetUpdate(false);

        transform.DOMoveX(endPosition.x, time).SetEase(Ease.Linear).SetUpdate(false);

    }

    protected virtual void ContinueJump()
    {
        transform.DOMoveY(this.jumpEndPosition.y, this.jumpTime * 0.5f).SetEase(Ease.InQuad).OnComplete(EndJump).SetUpdate(false);
    }

    protected virtual void EndJump()
    {
        this.jumpCallback();
    }

    void ReachedPosition()
	{
		// hasCrashed stops a second landing callback from spawning another cutting or rescheduling
		// destruction.
		if(!hasCrashed)
		{
			if(projectileOwner)
				projectileOwner.SpawnCutting(transform.position);
						
			hasCrashed=true;
			CancelInvoke();
			Invoke("DestroyNow", timeToDestroyAfterCrash);
		}
			
	}
	
	public void DestroyNow()
	{
		this.transform.DOKill();
        if (this.onShouldBeDestroyed != null)
        {
            // Let someone else manage destroying this
            this.onShouldBeDestroyed(this.gameObject);
            return;
        }

        Destroy(gameObject);
	}

}
