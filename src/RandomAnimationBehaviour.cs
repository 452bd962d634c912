/*
 * Plays a weighted random animator state each time `OnAnimationEnd` is called, starting from
 * `Idle`, by setting an integer parameter and firing a change trigger.
 */
using UnityEngine;

public class RandomAnimationBehaviour : MonoBehaviour
{
    public enum state
    {
        Idle,
        Belt,
        Blink,
        EyeBrown,
        Gauntlet
    }

    public bool isActive;

    public state currentState;

    private int currentStateIndex;

    private Animator animator;

    /// <summary>
    /// One weight per `state` value, in enum order; an index here becomes the animator's `state`
    /// integer.
    /// </summary>
    public int[] weight = new int[5];

    private void Start()
    {
        animator = base.gameObject.GetComponent<Animator>();
        Activate();
    }

    private void ChangeStatic()
    {
        int totalWeight = 0;
        for (int i = 0; i < weight.Length; i++)
        {
            totalWeight += weight[i];
        }
        // The roll covers 0 to the total weight inclusive, and weights are subtracted until it
        // reaches zero or below. Example: weights {1,2,0,0,0} give a total of 3; a roll of 2 goes
        // to 1, then -1, choosing state 1. A roll of 0 skips the loop and picks `Idle`.
        int roll = Random.Range(0, totalWeight + 1);
        int choosenState = 0;
        for (int j = 0; j < weight.Length && roll > 0; j++)
        {
            roll -= weight[j];
            choosenState = j;
        }
        GoToState(choosenState);
    }

    private void GoToState(int choosenState)
    {
        currentState = (state)choosenState;
        animator.SetInteger("state", choosenState);
        animator.SetTrigger("change");
    }

    public void OnAnimationEnd()
    {
        ChangeStatic();
    }

    private void Activate()
    {
        isActive = true;
        GoToState(0);
    }

    private void Deactivate()
    {
        isActive = false;
    }
}
