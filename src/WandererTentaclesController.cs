/*
 * Places two tentacles just above and below the boss's bounds rectangle, then shifts them sideways
 * so one lines up with the hero's x and the other sits a set distance away, toward the middle of
 * the bounds. Emerging both tentacles also shakes the screen and schedules their hiding after the
 * boss's attack time. SetTentaclesPosition should run before the random shuffle, because the
 * shuffle keeps each tentacle's current y.
 */
using UnityEngine;
using DG.Tweening;

public class WandererTentaclesController : MonoBehaviour
{
    public WandererTentacle upTentacle;
    public WandererTentacle downTentacle;
    public WandererBossPhaseOneBehaviour wanderer;

    public float topHeightOffset = 0.09f;

    public float botHeightOffset = 0.09f;

    public void SetTentaclesPosition() 
    {
        // Offsets are fractions of the bounds height: with bounds y 0, height 10 and both offsets
        // at 0.09, the up tentacle sits at 10.9 and the down tentacle at -0.9.
        upTentacle.transform.position = new Vector3(0, wanderer.bounds.position.y + wanderer.bounds.height + wanderer.bounds.height * topHeightOffset, 0);
        downTentacle.transform.position = new Vector3(0, wanderer.bounds.position.y - wanderer.bounds.height * botHeightOffset, 0);
        Debug.Log("Up: " + upTentacle.transform.position);
        Debug.Log("Down: " + downTentacle.transform.position);
    }

    public void EmergeTentacles()
    {
        upTentacle.Emerge();
        downTentacle.Emerge();
        wanderer.TentaclesScreenShake();
        // Invoke finds the method by its name string, so renaming HideTentacles would silently
        // stop the hiding.
        Invoke("HideTentacles", wanderer.timeTentaclesAttacking);
    }

    public void HideTentacles()
    {
        upTentacle.Disappear();
        downTentacle.Disappear();
    }

    public void TentaclesHidden()
    {
        wanderer.TentaclesHidden();
    }

    public void SetTentaclesPositionRandomly()
    {
        // A coin flip picks which tentacle tracks the hero and which takes the offset spot.
        float rn = Random.Range(0f, 1f);
        if (rn > 0.5f)
        {
            upTentacle.transform.position = new Vector2(FirstTentacleXPosition(), upTentacle.transform.position.y);
            downTentacle.transform.position = new Vector2(SecondTentacleXPosition(), downTentacle.transform.position.y);
        }
        else
        {
            upTentacle.transform.position = new Vector2(SecondTentacleXPosition(), upTentacle.transform.position.y);
            downTentacle.transform.position = new Vector2(FirstTentacleXPosition(), downTentacle.transform.position.y);
        }
    }

    private float FirstTentacleXPosition()
    {
        return wanderer.heroMerchantTransform.position.x;
    }

    private float SecondTentacleXPosition()
    {
        float pos;
        // The offset points away from the hero's side of the bounds' midpoint: with bounds x 0,
        // width 20, hero x 15, distance 3 and tile size 1, the result is 12.
        if (wanderer.heroMerchantTransform.position.x > wanderer.bounds.position.x + 0.5f * wanderer.bounds.width)
        {
            pos = wanderer.heroMerchantTransform.position.x - wanderer.tentaclesDistance * wanderer.tileSize;
        } 
        else
        {
            pos = wanderer.heroMerchantTransform.position.x + wanderer.tentaclesDistance * wanderer.tileSize;
        }
  
        return pos;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // These lines mark the same two heights that SetTentaclesPosition uses, drawn from x 0 far
        // to the right.
        Gizmos.DrawLine(new Vector2(0, wanderer.bounds.position.y + wanderer.bounds.height + wanderer.bounds.height * topHeightOffset), new Vector2(1e9f, wanderer.bounds.position.y + wanderer.bounds.height + wanderer.bounds.height * topHeightOffset));
        Gizmos.DrawLine(new Vector2(0, wanderer.bounds.position.y - wanderer.bounds.height * botHeightOffset), new Vector2(1e9f, wanderer.bounds.position.y - wanderer.bounds.height * botHeightOffset));
    }
}
