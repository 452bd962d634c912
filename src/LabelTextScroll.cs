using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectMask2D))]
public class LabelTextScroll : MonoBehaviour {
	string currentText = string.Empty;
	Tween scrollTween, delayedTween;
	float sizeDiffX;
	Vector2 RTWhenScroll = new Vector2(0f, 0.5f);
	RectTransform childRT;
	Vector2 oldPivot, oldAnchorMin, oldAnchorMax;
	public float timeToWaitUntilScroll, speedScroll;
	public Text labelToScroll;

	void Awake() {
		childRT = labelToScroll.GetComponent<RectTransform>();
		//store the old pivot and anchor data for setting back when we can't scroll anymore
		oldPivot = childRT.pivot;
		oldAnchorMin = childRT.anchorMin;
		oldAnchorMax = childRT.anchorMax;
	}

	void OnDisable() {
		KillScroll();
	}

	void LateUpdate() {
		//only want to do all of this if the text has changed since last Update
		if (labelToScroll.text != currentText) {
			//stop whatever we're in the middle of doing so we don't get fifty billion tweens in a row overlapping
			KillScroll();
			currentText = labelToScroll.text;
			//check diff of the label content width and frame you want it to scroll on
			sizeDiffX = labelToScroll.preferredWidth - gameObject.GetRectTransform().rect.width;
			// An exact fit of 0 still takes the scrolling branch, with a 0-unit move.
			if (sizeDiffX >= 0) {
				//set the pivot and min/max anchor to left-center so the label scrolls smoothly without being cut off at the start
				childRT.pivot = RTWhenScroll;
				childRT.anchorMin = RTWhenScroll;
				childRT.anchorMax = RTWhenScroll;
				//wait for number of seconds from Inspector setting, then start scrolling
				delayedTween = DOVirtual.DelayedCall(timeToWaitUntilScroll, () => TextScroll(), true);
			} else {
				//set the pivot and anchors back to what they were so it stops at center again
				childRT.pivot = oldPivot;
				childRT.anchorMin = oldAnchorMin;
				childRT.anchorMax = oldAnchorMax;
			}
			//set position back to zero so our slections aren't using the current position as zero
			childRT.anchoredPosition = new Vector2(0, childRT.anchoredPosition.y);
		}
	}

	//make the label scroll to the left at the desired speed
	void TextScroll() {
		// Moves left by exactly the overflow, starting from the x of 0 set in LateUpdate.
		// Speed-based, so speedScroll is units per second, and it runs on unscaled time. Example:
		// text 300 wide in a 200 frame gives sizeDiffX 100, ending at x -100 after 2 seconds at
		// speed 50.
		scrollTween = labelToScroll.GetRectTransform().DOAnchorPosX(-sizeDiffX, speedScroll).SetUpdate(true).SetSpeedBased(true).SetRelative(true).SetEase(Ease.Linear);
	}

	//if any tweens are happening, stop them (usually when we're deactivated or text has changed)
	void KillScroll() {
		if (scrollTween != null) {
			// Completing the tween before the reset to x 0 leaves no leftover tween fighting the
			// new position.
			scrollTween.Kill(true);
		}

		if (delayedTween != null) {
			// Killed without completing, so TextScroll never fires for text that has since
			// changed.
			delayedTween.Kill(false);
		}
	}
}
