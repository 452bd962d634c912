/*
 * A damage number that floats up and fades out. The caller sets the text, size, color and font,
 * then calls StartTween. StartTween lifts the object 10 units at once, then eases it 5 units
 * higher over 0.35 s on unscaled time. After 0.6 s the text fades out over 0.2 s, and the object
 * is destroyed 0.8 s later. The setters fetch the Text themselves, so they work before Start has
 * run.
 */
using DG.Tweening;
using EvsaLin;
using UnityEngine;
using UnityEngine.UI;


public class FloatingDamageIndicator : MonoBehaviour
{
    Text damageText;
    [HideInInspector]
    public GameObject damagedEntity;

    [HideInInspector]
    public Tweener floatingMove;
    float yHoverQuantity = 5f;
    float tweenTime = 0.35f;
    float initialOffset = 10f;
    float destroyTimeAfterTweenStops = 0.8f;
    float fadeOutTime = 0.2f;

    void Start()
    {
        damageText = gameObject.GetComponent<Text>();
    }

    public void StartTween()
    {
        Vector3 posBefore = gameObject.transform.position;
        posBefore.y += initialOffset;
        gameObject.transform.position = posBefore;

        // SetUpdate(true) lets the tween play while Time.timeScale is 0. OutBack with overshoot 3
        // makes the rise go past its target and settle back.
        floatingMove = transform.DOMoveY(yHoverQuantity, tweenTime).SetRelative().SetUpdate(true).OnUpdate(OnMoveUpdate);
        floatingMove.SetEase(Ease.OutBack, 3);

        // The fade starts at 0.8 - 0.2 = 0.6 s, so it ends 0.8 s after StartTween.
        DOVirtual.DelayedCall(destroyTimeAfterTweenStops - fadeOutTime, StartTextCrossFade);


    }

    void OnMoveUpdate()
    {
        // Each tween frame copies the parent's scale and cancels its rotation, so the number stays
        // upright.
        transform.localScale = transform.parent.localScale;
        transform.localEulerAngles = -transform.parent.eulerAngles;
    }

    public void BounceTween()
    {
        // Replaces floatingMove with an upward punch of 2 units, 3 vibrations and elasticity 1, on
        // unscaled time.
        floatingMove = transform.DOPunchPosition(Vector3.up * 2, tweenTime, 3, 1).SetUpdate(true).SetRelative();
    }

    public void SetText(string damage)
    {
        if (damageText == null)
        {
            damageText = gameObject.GetComponent<Text>();
        }
        damageText.text = damage;
    }


    public void SetTextSize(int size)
    {
        if (damageText == null)
        {
            damageText = gameObject.GetComponent<Text>();
        }
        damageText.fontSize = size;
    }

    public int GetTextSize()
    {
        if (damageText == null)
        {
            damageText = gameObject.GetComponent<Text>();
        }
        return damageText.fontSize;
    }

    public void SetTextColor(Color color)
    {
        if (damageText == null)
        {
            damageText = gameObject.GetComponent<Text>();
        }
        
        damageText.color = color;
    }

    public void SetDamageColor(float totalLife, float remainingLife)
    {
        // Colors by remaining share of life. With a total of 100: 25 or less is red, 26 to 49.x is
        // orange, and 50 or more is white.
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

    void StartTextCrossFade()
    {
        damageText.CrossFadeAlpha(0, fadeOutTime, true);
        // Destruction comes 0.8 s after the fade starts, about 1.4 s after StartTween.
        DestroyAfterTime(destroyTimeAfterTweenStops);
    }

    public void SetTextFont(Font newFont)
    {
        if (damageText == null)
        {
            damageText = gameObject.GetComponent<Text>();
        }
        damageText.font = newFont;
    }

    public Font GetTextFont()
    {
        if (damageText == null)
        {
            damageText = gameObject.GetComponent<Text>();
        }
        return damageText.font;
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
