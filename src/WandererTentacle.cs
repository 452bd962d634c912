/*
 * Shows and hides one tentacle of a pair. Start moves it up to its grandparent and deactivates it.
 * Emerge reactivates it, marks it SHOW, plays the emerge animation and sound, and turns off
 * collisions between layers 13 and 23. Hide marks it HIDE and deactivates it.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using Sirenix.OdinInspector;
using DG.Tweening;

public class WandererTentacle : MonoBehaviour
{
    public enum TentacleState
    {
        HIDE,
        SHOW
    }

    public Animator animator;
    public WandererTentacle otherTentacle;
    public WandererTentaclesController wandererTentaclesController;
    public TentacleState tentacleState;

    // Start is called before the first frame update
    void Start()
    {
        transform.parent = transform.parent.parent; //change to wandererBigBoss
        gameObject.SetActive(false);
    }

    public void Emerge()
    {
        gameObject.SetActive(true);

        tentacleState = TentacleState.SHOW;

        animator.SetTrigger("Emerge");

        Physics2D.IgnoreLayerCollision(13, 23, true);

        //Emerge Audio
        MasterAudio.StopAllOfSound("Wanderer_Tentacle");
        MasterAudio.PlaySound("Wanderer_Tentacle"); 

    }
    
    public void Disappear()
    {
        animator.SetTrigger("Disappear");
    }

    public void Hide()
    {
        tentacleState = TentacleState.HIDE;

        // Only the second tentacle of the pair to hide notifies the controller.
        if (otherTentacle.tentacleState == TentacleState.HIDE)
        {
            wandererTentaclesController.TentaclesHidden();
        }

        gameObject.SetActive(false);


    }
}
