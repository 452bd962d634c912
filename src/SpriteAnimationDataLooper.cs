/*
 * Plays the serialized sprite animation on the renderer from Start and restarts it on completion,
 * giving an endless loop that ignores Time.timeScale.
 */
using DG.Tweening;
using UnityEngine;

public class SpriteAnimationDataLooper : MonoBehaviour
{
    [SerializeField] private SpriteRenderer _spriteRender;
    [SerializeField] private SpriteAnimationData _spriteAnimationData;

    private Tween _activeTweener;

    private void Start()
    {
        PlayIdleAnimation();
    }

    [ContextMenu("Play")]
    public void PlayIdleAnimation()
    {
        // Each completion calls this method again, replacing _activeTweener with the new tween.
        _activeTweener = _spriteAnimationData.PlayOnSpriteRenderer(_spriteRender)
            .SetRecyclable(false).SetUpdate(true).OnComplete(() =>
        {
            PlayIdleAnimation();
        });
    }
}
