/*
 * Leaves a fading trail of sprite copies behind an object while this component is enabled: every
 * repeateRate seconds it spawns an unparented copy matching renderTarget's sprite, rotation and
 * sorting order and this object's position and scale, fades it to transparent over ghostLifeTime
 * and has it destroyed after the same time.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class GhostEffect : MonoBehaviour {
	public SpriteRenderer renderTarget;

	public float repeateRate = 0.1f;
	public float ghostLifeTime = 0.3f;
	public float ghostAlphaValue = 0.5f;

	void OnEnable()
	{
		Enable ();
	}
	void OnDisable()
	{
		Disable ();
	}

	public void Enable()
	{
		InvokeRepeating ("SpawnTrailPart", 0, repeateRate);
		if (renderTarget == null)
			renderTarget = gameObject.GetComponent<SpriteRenderer> ();
	}
	public void Disable()
	{
		CancelInvoke ("SpawnTrailPart");
	}

	void SpawnTrailPart()
	{
		if (this.enabled) {
			GameObject trailPart = new GameObject ("WillGhostCopy_" + gameObject.name);
			SpriteRenderer pratRenderer = trailPart.AddComponent<SpriteRenderer> ();
			pratRenderer.sprite = renderTarget.sprite;
			trailPart.transform.eulerAngles = renderTarget.transform.eulerAngles;
			trailPart.transform.position = this.transform.position;
			trailPart.transform.localScale = this.transform.localScale;
			pratRenderer.sortingOrder = renderTarget.sortingOrder;
			StartCoroutine (FadeTrailPart (pratRenderer));

			DestroyAfterTime destroyScript = trailPart.AddComponent<DestroyAfterTime> ();
			destroyScript.killTime = ghostLifeTime;
		}
	}

	IEnumerator FadeTrailPart(SpriteRenderer trailPartRenderer)
	{
		// The copy starts at the new renderer's alpha minus ghostAlphaValue, e.g. 1 - 0.5 = 0.5,
		// and the tween, which follows Time.timeScale, runs on after the coroutine ends.
		Color initColor = trailPartRenderer.color;
		initColor.a -= ghostAlphaValue;

		Color endColor = trailPartRenderer.color;
		endColor.a = 0;

		trailPartRenderer.color = initColor;

		trailPartRenderer.DOColor(endColor, ghostLifeTime).SetEase(Ease.Linear).SetUpdate(false);

		yield return new WaitForEndOfFrame ();
	}

}
