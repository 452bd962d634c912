/*
 * A selectable control that steps through a list of strings with left and right input, shows the
 * current one in a label and raises index and option events. Options come from the inspector list
 * at Awake or from SetOptions. ShowNext and ShowPrevious move the index, wrapping when cyclic and
 * clamping otherwise, and replay a short nudge on the matching arrow. InternalShow is where the
 * label is written and both events fire, and it skips any index outside the list.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HorizontalOptionSelector : Selectable 
{
    [Header("HorizontalOptionSelector")]
    public Text label;
    public RectTransform leftArrow;
    public RectTransform rightArrow;
    public int Index
    {
        get { return m_Index; }
        set { SetIndex(value); }
    }
    public List<string> options;
    public bool cyclic;
    /// <summary>
    /// Starting both events with an empty delegate lets them be raised without a null check.
    /// </summary>
    public event Action<int> OnIndexChange = delegate {};
    public event Action<string> OnOptionChange = delegate {};
    private List<string> m_Options = new List<string>();
    private int m_Index;
    private DG.Tweening.Tween m_RightArrowAnimation;
    private DG.Tweening.Tween m_LeftArrowAnimation;
    private float lastTimePressed = 0;

    protected override void Awake()
    {
        options.RemoveAll(string.IsNullOrEmpty);

        // Inspector options are copied only while the internal list is still empty, so options
        // already set through SetOptions are kept.
        if (options.Count > 0 && m_Options != null && m_Options.Count == 0)
        {
            SetOptions(options);
        }
        
        if (rightArrow)
            m_RightArrowAnimation = rightArrow.DOAnchorPos(rightArrow.anchoredPosition + Vector2.right * 5, 0.1f).SetLoops(2, LoopType.Yoyo).SetUpdate(true).Pause().SetAutoKill(false).SetRecyclable(true);
        if (leftArrow)
            m_LeftArrowAnimation = leftArrow.DOAnchorPos(leftArrow.anchoredPosition + Vector2.left * 5, 0.1f).SetLoops(2, LoopType.Yoyo).SetUpdate(true).Pause().SetAutoKill(false).SetRecyclable(true);
    }

    public void SetOptions(IEnumerable<string> options, int selectIndex = 0)
    {
        m_Options.Clear();
        m_Options.AddRange(options);
        
        // An empty list keeps the old index and raises no event.
        if (m_Options.Count > 0)
        {
            SetIndex(selectIndex);
        }
    }

    public void SetIndex(int index)
    {
        // The index is stored even when it is out of range. InternalShow then ignores it, so the
        // label and events stay as they were.
        m_Index = index;
        InternalShow(index);
    }

    public void SetOption(string option)
    {
        // Uses exact string match, and the first match wins. An unknown option changes nothing.
        int index = m_Options.FindIndex(x => x == option);
        
        if (index != -1)
        {
            SetIndex(index);
        }
    }

    public void ShowNext()
    {
        InternalIncrementIndex();
        // At the end of a non-cyclic list the index stays put, but the label is redrawn and both
        // events fire again with the same value.
        InternalShow(m_Index);

        if (rightArrow)
        {
            InternalPlayRightArrowAnimation();
        }
    }

    public void ShowPrevious()
    {
        InternalDecrementIndex();
        InternalShow(m_Index);

        if (leftArrow)
        {
            InternalPlayLeftArrowAnimation();
        }
    }

    public override void OnMove(AxisEventData eventData)
    {
        // Moves within 0.35 s of the last accepted one are dropped entirely, vertical ones
        // included. The timestamp is taken before the interactable check.
        if (Time.realtimeSinceStartup - lastTimePressed > 0.35f)
        {
            lastTimePressed = Time.realtimeSinceStartup;

            if (!interactable)
            {
                base.OnMove(eventData);
                return;
            }

            Vector2 moveVector = eventData.moveVector;

            if (moveVector.x > 0)
            {
                ShowNext();
            }
            else if (eventData.moveVector.x < 0)
            {
                ShowPrevious();
            }
            else
            {
                base.OnMove(eventData);
            }
        }
    }

    private void InternalIncrementIndex()
    {
        m_Index++;

        if (m_Index >= m_Options.Count)
        {
            if (cyclic)
            {
                m_Index = 0;
            }
            else
            {
                m_Index = m_Options.Count - 1;
            }
        }
    }

    private void InternalDecrementIndex()
    {
        m_Index--;

        if (m_Index < 0)
        {
            if (cyclic)
            {
                m_Index = m_Options.Count - 1;
            }
            else
            {
                m_Index = 0;
            }
        }
    }

    private void InternalShow(int index)
    {
        if (m_Options == null || index < 0 || index >= m_Options.Count) return;

        Localize locComponent = label.GetComponent<Localize>();
        // If the label carries a Localize component whose Term is not "-", the option string is
        // used as a localization term. Otherwise it is shown as raw text.
        if (locComponent && locComponent.Term != "-")
        {
            locComponent.SetTerm(m_Options[index], "FONT_BIG");
        }
        else
        {
            label.text = m_Options[index];
        }

        // OnIndexChange fires before OnOptionChange.
        OnIndexChange(index);
        OnOptionChange(m_Options[index]);
    }

    private void InternalPlayRightArrowAnimation()
    {
        m_RightArrowAnimation.Goto(0, true);
    }
    
    private void InternalPlayLeftArrowAnimation()
    {
        m_LeftArrowAnimation.Goto(0, true);
    }
}
