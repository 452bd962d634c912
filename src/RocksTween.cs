/*
 * Bobs the object forever between its starting local position and one offset by horizontalMovement
 * and verticalMovement, easing in and out over movementTime per leg, with the target fixed once in
 * Start.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class RocksTween : MonoBehaviour
{

    public float horizontalMovement;
    public float verticalMovement;
    public float movementTime;

    private Vector2 _movementPosition;
    private Vector2 _randomStartPosition;

    // Start is called before the first frame update
    void Start()
    {
        _movementPosition = new Vector2(transform.localPosition.x + horizontalMovement, transform.localPosition.y + verticalMovement);

        MoveRock();
    }

    void MoveRock()
    {
        Tweener moveTween = transform.DOLocalMove(_movementPosition, movementTime, false).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).Play();
    }
}
