/*
 * Flips a light animator between its on and off states at random intervals. Start schedules ToOff,
 * and ToOff and ToOn each schedule the other through Invoke.
 */
using UnityEngine;

public class LightsRandomAnimationBehaviour : MonoBehaviour {

    public Animator animator;

    public float maxTimeOn = 5f;
    public float maxTimeOff = 5f;

    bool isOn = true;

    void Start()
    {
        if(isOn)
        {
            // Each interval is at least 2 seconds.
            Invoke("ToOff", Random.Range(2f, maxTimeOn));
        }
    }

    void ToOff()
    {
        // The next switch is scheduled before the active check, so the cycle keeps running while
        // the animator object is inactive and only the trigger is skipped.
        Invoke("ToOn", Random.Range(2f, maxTimeOff));
        if (animator.gameObject.activeInHierarchy)
            animator.SetTrigger("ToOff");
    }

    void ToOn()
    {
        Invoke("ToOff", Random.Range(2f, maxTimeOn));
        if (animator.gameObject.activeInHierarchy)
            animator.SetTrigger("ToOn");
    }
}
