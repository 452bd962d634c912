/*
 * Bobs the object 2 units upward and back forever with a looping yoyo tween, started by StartHover
 * and stopped by StopHover.
 */
using UnityEngine;
using DG.Tweening;

public class ItemHover : MonoBehaviour
{
    static Vector3 itemHoverMov = new Vector3(0, 2);

    Tweener hoverTweener;

	public void StartHover(){
        hoverTweener = transform.DOLocalMove(transform.localPosition + itemHoverMov, 1f).SetLoops(-1, LoopType.Yoyo);
	}

	public void StopHover(){
		hoverTweener.Kill(true);
	}
}
