/*
 * Start creates an endless linear yoyo tween of the cloud's world x toward -240, taking a random
 * int from 60 to 179 seconds each way. It then places the cloud at a random local x between -240
 * and 239.
 */
using DG.Tweening;
using UnityEngine;

public class MainMenuLowCloud : MonoBehaviour {
	public Tweener moveTween;
	public int minTime = 60, maxTime = 180;
	static int maxX = 240;
	static int minX = -240;

	void Start() {
		Move();
		SetCloudInRandomXCoord();
	}

	void OnDisable() {
	}

	void Move() {
		moveTween = gameObject.GetComponent<RectTransform>().DOMoveX(minX, Random.Range(minTime, maxTime)).OnComplete(Move);
		moveTween.SetLoops(-1, LoopType.Yoyo);
		moveTween.SetEase(Ease.Linear);
	}

	public void SetCloudInRandomXCoord() {
		Vector3 start = gameObject.GetComponent<RectTransform>().localPosition;
		gameObject.GetComponent<RectTransform>().localPosition = new Vector3(Random.Range(minX, maxX), start.y, start.z);
	}
}
