/*
 * A floating gold amount as Text. StartTween fades the text out over 1 s of scaled time and
 * destroys the object when its 1-second local-move tween completes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FloatingGoldIndicator : MonoBehaviour
{
    Vector3 endPosition;

    Text damageText;
    [HideInInspector]
    public Tweener floatingMove;


    void Start()
    {
        damageText = gameObject.GetComponent<Text>();
    }

    public Tweener StartTween()
    {
        Vector3 posBefore = gameObject.GetComponent<RectTransform>().localPosition;

        // SetUpdate(false) uses scaled time, so the tween pauses while Time.timeScale is 0. The
        // tween is returned so callers can chain onto it.
        floatingMove = transform.DOLocalMove(posBefore, 1).SetUpdate(false);

        floatingMove.OnComplete(DestroyNow);
        damageText.CrossFadeAlpha(0, 1, false);

        return floatingMove;
    }

    public void SetText(string damage)
    {
        if (damageText == null)
        {
            damageText = gameObject.GetComponent<Text>();
        }
        damageText.text = damage;
    }

    public void SetDestinyPosition(Vector3 destinyPos)
    {
       endPosition = destinyPos;
    }

    public void SetTextColor(Color color)
    {
        if (damageText == null)
        {
            damageText = gameObject.GetComponent<Text>();
        }

        damageText.color = color;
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
