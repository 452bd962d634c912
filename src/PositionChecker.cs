/*
 * Ends a tutorial step on any frame where this object is strictly closer than radius to target.
 */
using UnityEngine;

public class PositionChecker : TutorialChecker
{
    public Vector3 target = Vector3.zero;
    public float radius;

    private void Update()
    {
        if (Vector3.Distance(this.transform.position, target) < radius)
        {
            OnCompleted();
        }
    }

    public void Init(Vector3 t, float r)
    {
        target = t;
        radius = r;
    }
}
