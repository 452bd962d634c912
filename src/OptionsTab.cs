/*
 * Manages one options tab: a fading CanvasGroup, its list of selectable rows, up and down scroll
 * arrows, and one of two content objects chosen by platform. Content returns the standalone body
 * on standalone platforms and the console body otherwise, and Init registers this tab as that
 * content's owner. Select activates the content, refreshes it and fades the tab in, then focuses
 * the first active row. Deselect hides the content at once, fades out and clears focus. Tween ids
 * built from the object name let each call cancel the opposite call's pending fade.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class OptionsTab : MonoBehaviour
{
    public OptionsSelectable[] optionSelectables;

    public Image imageTopArrow;
    public Image imageBotArrow;

    public OptionsTabContent standaloneContent;
    public OptionsTabContent consoleContent;

    CanvasGroup _canvasGroup;
    float _animationStep;

    string _selectTweenId;
    string _deselectTweenId;

    public OptionsTabContent Content
    {
        get 
        {
            if (EvsaLin.Platforms.Platform.CurrentPlatform == EvsaLin.Platforms.SupportedPlatforms.DRM_FREE || 
                EvsaLin.Platforms.Platform.CurrentPlatform == EvsaLin.Platforms.SupportedPlatforms.NONE || 
                EvsaLin.Platforms.Platform.CurrentPlatform == EvsaLin.Platforms.SupportedPlatforms.UNIVERSAL_APP)
                return standaloneContent;
            else
                return consoleContent;
        }
    }

    /// <summary>
    /// Looked up on every access, including inactive children; null when the content has no
    /// ScrollRect.
    /// </summary>
    ScrollRect ScrollRect
    {
        get { return Content.GetComponentInChildren<ScrollRect>(true); }
    }

    void Awake ()
    {
		// Both bodies start inactive; Select turns on only the platform's one.
		if (consoleContent)
            consoleContent.gameObject.SetActive(false);

        if (standaloneContent)
            standaloneContent.gameObject.SetActive(false);

        // Ids are unique per tab only while tab object names differ.
        _selectTweenId = "OptionsTab - " + name + " Select";
        _deselectTweenId = "OptionsTab - " + name + " Deselect";

        _canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Editor menu helper that chains the rows' Selectables into explicit up and down navigation in
    /// array order. The first row gets no up target, and the last row keeps whatever down target it
    /// already had. Built-in transitions are switched off so only the row's own colour tweens show
    /// focus.
    /// </summary>
    [ContextMenu ("Reset Navigation")]
    void SetNavigation ()
    {
        Selectable prevSelectable = null;
        Selectable selectable = null;

		for (int i = 0; i < optionSelectables.Length; i++)
		{
            selectable = optionSelectables[i].GetComponent<Selectable>();
            selectable.transition = Selectable.Transition.None;

            Navigation nav = selectable.navigation;
            
            nav.mode = Navigation.Mode.Explicit;

            if (i > 0)
            {
                prevSelectable = optionSelectables[i-1].GetComponent<Selectable>();
                prevSelectable.transition = Selectable.Transition.None;

                Navigation prevNav = prevSelectable.navigation;
                prevNav.mode = Navigation.Mode.Explicit;

                prevNav.selectOnDown = selectable;

                prevSelectable.navigation = prevNav;
            }

            nav.selectOnUp = prevSelectable;

            selectable.navigation = nav;
		}
    }

    void Start()
    {
        // Tabs start invisible until Select fades them in.
        _canvasGroup.alpha = 0f;
    }

	void ScrollRect_OnValueChange (Vector2 pos)
	{
		// At either end of the scroll range both arrows are hidden. Between them, 1 is the top:
		// pos.y 0.5 shows both arrows, while 0.05 shows only the top one.
		if (ScrollRect.verticalNormalizedPosition != 0f && ScrollRect.verticalNormalizedPosition != 1f)
		{
            if (imageBotArrow)
                imageBotArrow.enabled = pos.y > 0.1f;
                
            if (imageTopArrow)
                imageTopArrow.enabled = pos.y < 0.9f;
		}
		else
		{
            if (imageBotArrow)
                imageBotArrow.enabled = false;

            if (imageTopArrow)
                imageTopArrow.enabled = false;
		}
	}

    public void Init (Gradient gradient, Sprite sprite, float animationStep)
    {
        _animationStep = animationStep;

		for (int i = 0; i < optionSelectables.Length; i++)
        	optionSelectables[i].Init(gradient, sprite, animationStep);

        // Requires the platform's content to be assigned, since it is dereferenced here.
        Content._ownerTab = this;

        if (ScrollRect)
        {
            // The listener is added on each Init call.
            ScrollRect.onValueChanged.AddListener(ScrollRect_OnValueChange);
        }
    }

    public void Select(float delay = 0f)
    {
        Content.gameObject.SetActive(true);

        SoundManager.Instance.PlayUIMovement();

        // Stops a running deselect fade so it can't hide the tab after it is shown again.
        DOTween.Kill(_deselectTweenId);

        Content.Select();

        // find first
        OptionsSelectable sel = optionSelectables[0];
        
        for (int i = 0; !sel.gameObject.activeInHierarchy && i < optionSelectables.Length; i++)
            sel = optionSelectables[i + 1];

        // Focus is given only when the fade-in finishes, after the optional delay used when
        // switching tabs.
        _canvasGroup.DOFade(1f, _animationStep).SetDelay(delay).SetUpdate(true).OnComplete (sel.Select).SetId(_selectTweenId);	

        if (imageTopArrow)
            imageTopArrow.enabled = false;

         if (imageBotArrow)
            imageBotArrow.enabled = true;

        // Each selection opens scrolled to the top, where only the bottom arrow makes sense.
        if (ScrollRect)
            ScrollRect.verticalNormalizedPosition = 1f;
    }

    public void Deselect()
    {
        Content.gameObject.SetActive(false);

        // Cancels a pending select fade so its OnComplete cannot focus a row on a tab that is
        // being left.
        DOTween.Kill(_selectTweenId);

		// The scroll is reset only once the fade-out completes, so the visible list doesn't jump
		// while fading.
		_canvasGroup.DOFade (0f, _animationStep).SetUpdate(true).OnComplete(() =>
        {
            if (ScrollRect)
                ScrollRect.verticalNormalizedPosition = 1f;
        }).SetId(_deselectTweenId);	

		for (int i = 0; i < optionSelectables.Length; i++)
            optionSelectables[i].Deselect();
    }
}
