/*
 * Random state machine for an ambient bird that drives an Animator through an integer "state"
 * parameter and a "change" trigger. When an animation ends, OnAnimationEnded picks the next state:
 * perched states use weighted draws, and flight alternates between static and flapping loops.
 * Entering FlyBegin starts a tween toward another path point, and the tween's completion leads to
 * FlyEnd and then back to Stay. BirdBehaviour calls Bind, SetPath and Activate in that order.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class BirdController : MonoBehaviour, IBirdController
{
    public enum state
    {
        Stay = 0,
        Turn,
        Tweet,
        Special,
        Special2,
        FlyBegin,
        FlyStatic,
        FlyFlap,
        FlyEnd
    }
    public bool isActive;
    public bool isFlying;
    public state currentState;

    //state probability
    public int[] weight = new int[9] { 20, 5, 5, 5, 5, 5,5, 5, 0 };

    protected BirdBehaviour birdBehaviour;

    protected int currentStateIndex;
    protected float areaDistanceHalf;

    protected Animator animator;

    protected bool canMove;
    protected float timeSpeedFraction;
    protected float stopDistance;
    protected float areaDistance;
    protected List<Vector2> path;

    public virtual void Bind(BirdBehaviour birdBehaviour)
    {
        animator = GetComponent<Animator>();
        this.birdBehaviour = birdBehaviour;
        this.canMove = birdBehaviour.canMove;
        this.areaDistance = birdBehaviour.areaDistance;
        this.areaDistanceHalf = areaDistance * 0.5f;
        this.stopDistance = birdBehaviour.stopDistance;
        this.timeSpeedFraction = birdBehaviour.timeSpeedFraction;

        if (!canMove)
        {
            weight[5] = 0;
            weight[6] = 0;
            weight[7] = 0;
        }
        weight[8] = 0;
    }
    public virtual void Bind(BirdVisitorMind mind)
    {
        animator = GetComponent<Animator>();

        animator.ResetTrigger("change");
        GoToState((int)state.FlyBegin);
        Activate();
    }
    public virtual void Activate()
    {
        isActive = true;
        GoToState((int)state.Stay);
    }
    public virtual void Deactivate()
    {
        isActive = false;
    }
    /// <summary>
    /// Does nothing while inactive. Perched states reroll, FlyBegin always goes to FlyStatic, the
    /// two flight loops reroll between themselves, and FlyEnd returns to Stay; leaving flight is
    /// driven by the tween, not by this method.
    /// </summary>
    public virtual void OnAnimationEnded()
    {
        if (isActive)
        {
            switch (currentState)
            {
                case state.Stay:
                    ChangeStatic();
                    break;
                case state.Turn:
                    ChangeStatic();
                    break;
                case state.Tweet:
                    ChangeStatic();
                    break;
                case state.Special:
                    ChangeStatic();
                    break;
                case state.Special2:
                    ChangeStatic();
                    break;
                case state.FlyBegin:
                    GoToState((int)state.FlyStatic);
                    break;
                case state.FlyStatic:
                    ChangeFly();
                    break;
                case state.FlyFlap:
                    ChangeFly();
                    break;
                case state.FlyEnd:
                    GoToState((int)state.Stay);
                    break;
            }
        }
    }

    public virtual void TreeBeingHit()
    {
        if (!canMove)
            return;
        animator.ResetTrigger("change");
        GoToState((int)state.FlyBegin);
    }

    public virtual void SetPath(List<Vector2> path)
    {
        this.path = new List<Vector2>(path);
    }

    /// <summary>
    /// Weighted draw between FlyStatic and FlyFlap. With weights 5 and 5 the total is 10: blob 3
    /// goes negative at index 6 and gives FlyStatic, while blob 7 continues to index 7 and gives
    /// FlyFlap. With both weights zero, Random.Range(0, 0) returns 0 and FlyStatic is chosen.
    /// </summary>
    protected void ChangeFly()
    {
        int totalWeight = 0;
        for (int i = 6; i < 8; i++)
        {
            totalWeight += weight[i];
        }

        int blob = UnityEngine.Random.Range(0, totalWeight);
        int randomState = 6;
        for (int i = 6; i < 8; i++)
        {
            if (blob <= 0)
                break;
            blob -= weight[i];
            randomState = i;
        }
        GoToState(randomState);
    }

    /// <summary>
    /// Weighted draw over the perched states, plus FlyBegin when the bird can move. With the
    /// default weights the total is 45. Blob 22 leaves 2 after Stay and -3 after Turn, so Turn is
    /// chosen; blob 0 stops at once and gives Stay.
    /// </summary>
    protected void ChangeStatic()
    {
        int totalWeight = 0;
        for (int i = 0; i < (canMove ? 6 : 5); i++)
        {
            totalWeight += weight[i];
        }

        int blob = UnityEngine.Random.Range(0, totalWeight);
        int randomState = 0;
        for (int i = 0; i < (canMove ? 6 : 5); i++)
        {
            if (blob <= 0)
                break;
            blob -= weight[i];
            randomState = i;
        }
        GoToState(randomState);
    }

    /// <summary>
    /// The state is always recorded, but the animator is updated only while the object is active.
    /// Entering FlyBegin also starts the flight tween.
    /// </summary>
    protected void GoToState(int choosenState)
    {
        currentState = (state)choosenState;
        if (currentState == state.FlyBegin)
        {
            StartFlying();
        }
        if (this.gameObject.activeSelf)
        {
            animator.SetInteger("state", choosenState);
            animator.SetTrigger("change");
        }
    }

    protected void StartFlying()
    {
        isFlying = true;

        // The integer Range excludes its upper bound, so randomSpot runs from 0 to Count-2.
        // Shifting values at or above the current index up by one picks any point but the current
        // one. With 4 points and current index 1, the draws 0, 1 and 2 map to 0, 2 and 3.
        int randomSpot = UnityEngine.Random.Range(0, path.Count - 1);
        currentStateIndex = randomSpot >= currentStateIndex ? randomSpot + 1 : randomSpot;
        Vector3 nextSpot = path[currentStateIndex] + new Vector2(UnityEngine.Random.Range(0, areaDistance) - areaDistanceHalf, UnityEngine.Random.Range(0, areaDistance) - areaDistanceHalf);        
        // Kills any running tween first. The duration is distance times timeSpeedFraction, and
        // completion calls StopFlying.
        transform.DOKill();
        transform.DOMove(nextSpot, Vector3.Distance(nextSpot, transform.position) * timeSpeedFraction, true).OnComplete(StopFlying).SetEase(Ease.OutSine).SetUpdate(false);
        Vector3 directionOfFly = (nextSpot - transform.position).normalized;

        // Flips the sprite to face the flight direction; Mathf.Sign(0) is 1.
        transform.localScale = new Vector3(Mathf.Sign(directionOfFly.x), 1f, 1f);
    }

    protected void StopFlying()
    {
        isFlying = false;
        GoToState((int)state.FlyEnd);
    }

    public virtual void PlaySound()
    {
        if (ShopManager.Instance.isWillInShop)
            return;
        switch (currentState)
        {
            case state.Stay:                
                break;
            case state.Turn:
                break;
            case state.Tweet:
                MasterAudio.PlaySound("town_bird_sing_ambient");
                break;
            case state.Special:
                break;
            case state.Special2:
                break;
            case state.FlyBegin:
                MasterAudio.PlaySound("town_bird_wing_ambient");
                break;
            case state.FlyStatic:
                MasterAudio.PlaySound("town_bird_wing_ambient");
                break;
            case state.FlyFlap:
                MasterAudio.PlaySound("town_bird_wing_ambient");
                break;
            case state.FlyEnd:
                break;
        }
    }
}
