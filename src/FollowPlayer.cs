/*
 * Places this object at its target's position plus the offset, using the hero's transform whenever
 * no target is set.
 */
using UnityStandardAssets.Utility;
using UnityEngine;

public class FollowPlayer : FollowTarget {

    public override void Move(){

        if(target == null && HeroMerchant.Instance)
            target = HeroMerchant.Instance.transform;

        if(target)
            transform.position = target.position + offset;
    }
}
