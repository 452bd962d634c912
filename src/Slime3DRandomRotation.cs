/*
 * Every frame, starts new half-second tweens that move this object's Y to the hero's Y and set its
 * X rotation to the hero's absolute Y divided by 4, wrapped at 360; for example, Y = 800 gives 200
 * degrees.
 */
using DG.Tweening;
using UnityEngine;

public class Slime3DRandomRotation : MonoBehaviour
{
    private Transform followTarget;

    private void Start()
    {
        followTarget = HeroMerchant.Instance.transform;
    }

    private void Update()
    {
        transform.DOMoveY(followTarget.position.y, 0.5f);
        
        transform.DORotate(Vector3.right  * (Mathf.Abs(followTarget.position.y) / 4f % 360f), 0.5f)
            .SetEase(Ease.InCirc);
    }
}
