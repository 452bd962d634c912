/*
 * Displays an ingredient sprite that bobs endlessly through DOTween, or blanks it out.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CraftAnimationIngredient : MonoBehaviour
{
    public Image item;
    public Image shadow;

    private static Vector3 itemHoverMov = new Vector3(0, 10f);

    void Start()
    {
    }

    public void Show(Sprite itemSprite)
    {
        this.StopAnim();

        item.color = Color.white;
        shadow.color = Color.white;

        item.sprite = itemSprite;

        // Resetting the start position first keeps repeated Show calls from stacking offsets.
        item.GetRectTransform().anchoredPosition = new Vector2(0, 5);

        var itemY = itemHoverMov.y + item.GetRectTransform().anchoredPosition.y;

        // The target is 10 + 5 + 5 = 20, so the item yoyos between y 5 and 20; the random start
        // delay keeps several ingredients out of step.
        item.GetRectTransform().DOAnchorPosY(itemY + 5, 1f).SetLoops(-1, LoopType.Yoyo).SetDelay(Random.Range(0.0f, 1.0f));
    }

    public void StopAnim()
    {
        item.transform.DOKill();
    }

    public void Hide()
    {
        item.sprite = null;

        item.color = Color.clear;
        shadow.color = Color.clear;

        item.GetRectTransform().DOKill();
    }
}
