/*
 * Base for the results tabs: holds the stacked sections, scroll view and fade group, records the
 * rows built by Init so they can be destroyed, and drives tweened scrolling. Scroll and IsAtBottom
 * both work on the content's anchored Y, which is small at the top and large at the bottom.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class ShopResultsTab : MonoBehaviour
{
    /// <summary>
    /// A section is hidden by disabling its icon and Canvas, so its rows stay in the hierarchy.
    /// </summary>
    [System.Serializable]
    public class ShopResultTabSection
    {
        public Image tabIcon;
        public RectTransform tabContent;
        public RectTransform tabInternalContent;
        public Canvas tabCanvas;

        [Space(10)]
        public float extraSpace;

        public void SetActive(bool enabled)
        {
            tabIcon.enabled = enabled;
            tabCanvas.enabled = enabled;
        }
        public GameObject AddElement(GameObject prefabItemSold)
        {
            return Instantiate(prefabItemSold, tabInternalContent);
        }
        public float GetHeight()
        {
            // The layout is rebuilt first so rows instantiated this frame are measured.
            LayoutRebuilder.ForceRebuildLayoutImmediate(tabInternalContent);

            return LayoutUtility.GetPreferredHeight(tabInternalContent) + extraSpace;
        }
        public void SetPosition(float currentHeight)
        {
            tabContent.anchoredPosition = new Vector2(0, currentHeight);
            LayoutRebuilder.ForceRebuildLayoutImmediate(tabContent);
        }
    }

    [Space(10), Header("UI Content")]
    public ShopResultTabSection[] tabs;
    public float initialHeight;
    public float finalHeight;

    public RectTransform content;

    public ScrollRect scroll;
    public Image imageBase;
    public CanvasGroup canvasGroup;

    protected List<GameObject> _createdObjects = new List<GameObject>();
    protected Vector2 initialContentSize;
    protected Tween _scrollTween;

    public bool IsScrolling { get { return _scrollTween != null && _scrollTween.IsPlaying(); } }
    
    void Awake()
    {
        // The authored size is captured so later resizes can keep it as a minimum.
        initialContentSize = scroll.GetRectTransform().sizeDelta;
    }

    public virtual void Init()
    {

    }

    public void Enable()
    {
        canvasGroup.alpha = 1;
    }
    public void Disable()
    {    
        canvasGroup.alpha = 0;
    }
    public void DestroyCreatedItems()
    {
        _createdObjects.ForEach(x => Destroy(x));
        _createdObjects.Clear();
    }
    public Tween Scroll(float target, float speed)
    {
        float clampedTarget = Mathf.Clamp(Mathf.Abs(target), 0, 1);

        if(_scrollTween != null) _scrollTween.Kill();

        // Mathf.Lerp clamps target to 0..1: 0 goes to the height minus up to 240, and 1 to Y 1.
        // Content 1000 high gives 760 for 0. Speed is in units per second.
        _scrollTween = scroll.content.DOAnchorPosY(Mathf.Lerp(scroll.content.sizeDelta.y - Mathf.Min(240f, scroll.content.sizeDelta.y), 1, target), speed, false)
            .SetSpeedBased().SetUpdate(true);

        return _scrollTween;
    }
    public void StopScroll()
    {
        if(_scrollTween != null && _scrollTween.IsPlaying())
            _scrollTween.Kill();
    }

    public bool IsAtBottom()
    {
        Vector2 contentSize = scroll.content.sizeDelta;

        // For height 1000, Y 760 gives 1060 > 1000 (bottom) and Y 600 gives 900 (not); Scroll(0)
        // always ends past this check.
        if(contentSize.y < 300) return true;

        Vector2 contentPos = scroll.content.anchoredPosition;

        return Mathf.Abs(contentPos.y) + 300 > scroll.content.sizeDelta.y;
    }
}
