/*
 * The icon version of the floating damage indicator, built on an Image. It rises, fades and is
 * destroyed with the same timings as the text version: a 10-unit jump, a 5-unit OutBack rise over
 * 0.35 s, a fade at 0.6 s and destruction 0.8 s later. SetIndicatorSize scales it 1.5 times and
 * keeps that factor while the tween copies the parent's scale.
 */
using DG.Tweening;
using EvsaLin;
using UnityEngine;
using UnityEngine.UI;

public class FloatingDamageSpriteIndicator : MonoBehaviour
{
    Image damageImage;
    [HideInInspector]
    public GameObject damagedEntity;

    [HideInInspector]
    public Tweener floatingMove;
    float yHoverQuantity = 5f;
    float tweenTime = 0.35f;
    float initialOffset = 10f;
    float destroyTimeAfterTweenStops = 0.8f;
    float fadeOutTime = 0.2f;
    float sizeMultiplier = 1f;

    void Start()
    {
        damageImage = gameObject.GetComponent<Image>();
    }

    public void StartTween()
    {
        Vector3 posBefore = gameObject.transform.position;
        posBefore.y += initialOffset;
        gameObject.transform.position = posBefore;

        // Unscaled update, so the rise plays even when the game is paused by timeScale.
        floatingMove = transform.DOMoveY(yHoverQuantity, tweenTime).SetRelative().SetUpdate(true).OnUpdate(OnMoveUpdate);
        floatingMove.SetEase(Ease.OutBack, 3);

        // The fade starts 0.6 s after StartTween and lasts 0.2 s.
        DOVirtual.DelayedCall(destroyTimeAfterTweenStops - fadeOutTime, StartTextCrossFade);


    }

    void OnMoveUpdate()
    {
        // Cancels the parent's rotation each frame and copies its scale, times the indicator size,
        // so the icon stays upright.
        transform.localScale = transform.parent.localScale * sizeMultiplier;
        transform.localEulerAngles = -transform.parent.eulerAngles;
    }

    public void BounceTween()
    {
        floatingMove = transform.DOPunchPosition(Vector3.up * 2, tweenTime, 3, 1).SetUpdate(true).SetRelative();
    }

    /// <summary>
    /// Despite its name, this tints the Image.
    /// </summary>
    public void SetTextColor(Color color)
    {
        if (damageImage == null)
        {
            damageImage = gameObject.GetComponent<Image>();
        }

        damageImage.color = color;
    }

    public void SetDamageColor(float totalLife, float remainingLife)
    {
        // Thresholds are a quarter and a half of totalLife: for 80 total, 20 or less is red, under
        // 40 is orange, and 40 or more is white.
        if (remainingLife <= totalLife / 4)
        {
            SetTextColor(Color.red);
            return;
        }

        if (remainingLife < totalLife / 2)
        {
            SetTextColor(new Color(1f, .5f, 0f));
            return;
        }

        if (remainingLife >= totalLife / 2)
        {
            SetTextColor(Color.white);
            return;
        }
    }

    public void SetIndicatorSize(bool big)
    {
        if (damageImage == null)
        {
            damageImage = gameObject.GetComponent<Image>();
        }
        sizeMultiplier = big ? 1.5f : 1f;
        // Sets the scale directly and stores the factor, so OnMoveUpdate keeps the enlargement
        // while it copies the parent's scale.
        damageImage.transform.localScale = big ? Vector3.one * 1.5f : Vector3.one;
    }

    void StartTextCrossFade()
    {
        damageImage.CrossFadeAlpha(0, fadeOutTime, true);
        DestroyAfterTime(destroyTimeAfterTweenStops);
    }
    public void DestroyAfterTime(float time = 0f)
    {
        Destroy(gameObject, time);
    }

    public void DestroyNow()
    {
        Destroy(gameObject);
    }
}
