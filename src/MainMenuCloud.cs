/*
 * Drifts a menu cloud back and forth across the screen forever. Each pass snaps the cloud to one
 * local x edge (-500 or 500) with a fresh random y, then tweens it linearly to the opposite edge.
 * When that tween completes, it starts the reverse pass. Start picks the first direction from the
 * Inspector value.
 */
using DG.Tweening;
using UnityEngine;

public class MainMenuCloud : MonoBehaviour {
	/// <summary>
	/// These are the edges every pass starts from and ends at. Y is drawn from -35 to 149, because
	/// the int Random.Range excludes its maximum.
	/// </summary>
	static int maxXPos = 500;
	static int minXPos = -500;
	static int maxYPos = 150;
	static int minYPos = -35;
	/// <summary>
	/// Each pass draws its duration in seconds as an int from 60 to 179.
	/// </summary>
	static int minTime = 60;
	static int maxTime = 180;
	public enum StartScreenCloudMoveDirection { Left, Right }

	public Tweener moveTween;
	public StartScreenCloudMoveDirection moveDirection;

	void Start() {
		if (moveDirection == StartScreenCloudMoveDirection.Left) {
			MoveLeft();
		} else {
			MoveRight();
		}
	}

	void MoveLeft() {
		moveDirection = StartScreenCloudMoveDirection.Left;
		SetCloudInRandomYCoord();
		SetCloudRightXCoord();
		moveTween = gameObject.GetComponent<RectTransform>().DOLocalMoveX(minXPos, Random.Range(minTime, maxTime)).OnComplete(MoveRight);
		moveTween.SetEase(Ease.Linear);
	}

	void MoveRight() {
		moveDirection = StartScreenCloudMoveDirection.Right;
		SetCloudInRandomYCoord();
		SetCloudLeftXCoord();
		moveTween = gameObject.GetComponent<RectTransform>().DOLocalMoveX(maxXPos, Random.Range(minTime, maxTime)).OnComplete(MoveLeft);
		moveTween.SetEase(Ease.Linear);
	}

	public void SetCloudInRandomYCoord() {
		Vector3 start = gameObject.GetComponent<RectTransform>().localPosition;
		gameObject.GetComponent<RectTransform>().localPosition = new Vector3(start.x, Random.Range(minYPos, maxYPos), start.z);
	}

	public void SetCloudLeftXCoord() {
		Vector3 start = gameObject.GetComponent<RectTransform>().localPosition;
		gameObject.GetComponent<RectTransform>().localPosition = new Vector3(minXPos, start.y, start.z);
	}

	public void SetCloudRightXCoord() {
		Vector3 start = gameObject.GetComponent<RectTransform>().localPosition;
		gameObject.GetComponent<RectTransform>().localPosition = new Vector3(maxXPos, start.y, start.z);
	}
}
