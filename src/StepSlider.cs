/*
 * A selectable bar of segment images in which the step value is the number of lit segments, from 0
 * to stepCount, with segments 0 to step - 1 lit. Awake builds or reuses the segment images under
 * stepParent. SetStep, the Step setter and left or right moves animate segments between
 * stepOffHeight and stepOnHeight using activationCurve, then refresh colour and labels and raise
 * OnStepChange. Init sets the same state without animating or raising the event.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class StepSlider : Selectable
{
    [Header("Step Slider")]
    public Sprite stepSprite;
    public Gradient stepSpriteColor;

    [Space]
    public float stepSpacing;
    public int stepCount;

    public RectTransform stepParent;
    public Text textPercentage;
    public Text textUnits;

    [Space]
    public Vector4 offset;


    [Header("Animation")]
    public float stepWidth;
    public float stepOffHeight;
    public float stepOnHeight;

    public AnimationCurve activationCurve;
    public float stepAnimationDuration;
    [Space] public bool animateColor = false;

    public bool allowNoValue = false;

    [Header("Private")]
    [SerializeField]
    private List<Image> m_StepImages;
    private Vector2 m_BackgroundSize;
    private int m_CurrentStep;
    public int Step
    {
        get { return m_CurrentStep; }
        set { SetStep(value); }
    }
    public event Action<int> OnStepChange = delegate { };

    protected override void Awake()
    {
        InitializeSteps();
    }

    public void SetStep(int step)
    {
        Debug.Log("Current stop in stepSlider: " + step + " of a total of: " + m_StepImages.Count);
        if (m_StepImages == null || m_StepImages.Count == 0) return;

        // Clamped to the image count, so 0 lights none and Count lights all.
        step = Mathf.Clamp(step, 0, m_StepImages.Count);

        if (m_CurrentStep > step)
        {
            for (int i = step; i < m_CurrentStep; i++)
            {
                InternalTurnOff(i, stepAnimationDuration);
            }
        }
        else if (m_CurrentStep < step)
        {
            // Going from 2 to 5 lights images 2, 3 and 4. Going down turns off the images from
            // step up to the old value minus one.
            for (int i = m_CurrentStep; i < step; i++)
            {
                InternalTurnOn(i, stepAnimationDuration);
            }
        }

        m_CurrentStep = step;
        UpdateColor();
        UpdateLabels();
        // The event fires even when step equals the current value.
        OnStepChange(m_CurrentStep);
    }

    private void UpdateLabels()
    {
        if (textPercentage)
        {
            // Rounds down to tens: 7 of 12 steps is 0.583, which times 10 floors to 5, giving 50.
            textPercentage.text = (Mathf.Floor(m_CurrentStep / (float)stepCount * 10) * 10).ToString("00.") + "%";
        }

        if (textUnits)
        {
            textUnits.text = m_CurrentStep.ToString("0.");
        }
    }

    /// <summary>
    /// Sets state with no animation and no OnStepChange. As in SetStep, step counts lit segments,
    /// so Init(3) lights three.
    /// </summary>
    public void Init(int step)
    {
        m_CurrentStep = step;
        for (int i = 0; i < stepCount; i++)
        {
            if (i < step)
            {
                InternalTurnOn(i, 0);
            }
            else
            {
                InternalTurnOff(i, 0);
            }
        }
        UpdateColor();
        UpdateLabels();
    }

    private void UpdateColor()
    {
        if (!animateColor) return;
        // All segments tween to one colour, taken from the gradient at the lit fraction; for
        // example, 3 of 10 samples 0.3.
        Color c = stepSpriteColor.Evaluate(m_CurrentStep / (float)stepCount);

        m_StepImages.ForEach(x =>
        {
            x.DOColor(c, stepAnimationDuration);
        });
    }

    private void InitializeSteps()
    {
        m_BackgroundSize = stepParent.rect.size;

        if (m_StepImages == null)
        {
            m_StepImages = new List<Image>();
        }
        // The list is rebuilt from scratch. Existing children are reused by index, and children
        // past stepCount are left alone.
        m_StepImages.Clear();

        for (int i = 0; i < stepCount; i++)
        {
            if (i >= stepParent.childCount)
            {
                // A missing step is created and placed under stepParent.
                m_StepImages.Add(CreateStep(i));
                PlaceStepInPosition(m_StepImages[i].rectTransform, i);
            }
            else
            {
                RectTransform rt = stepParent.GetChild(i) as RectTransform;
                Image img = rt.GetComponent<Image>();
                if (!img)
                {
                    // Destroy takes effect at the end of the frame, so childCount does not change
                    // during this loop.
                    Destroy(rt.gameObject);
                    m_StepImages.Add(CreateStep(i));
                }
                else
                {
                    img.type = Image.Type.Sliced;
                    img.sprite = stepSprite;
                    img.color = stepSpriteColor.Evaluate(0);
                    m_StepImages.Add(img);
                    //--- Position in pos
                    PlaceStepInPosition(rt, i);
                }
            }
        }
        UpdateColor();
        UpdateLabels();
    }

    [ContextMenu("Update Steps")]
    void UpdateSteps()
    {
        InitializeSteps();

        for (int i = 0; i < m_StepImages.Count; i++)
        {
            PlaceStepInPosition(m_StepImages[i].rectTransform, i);
        }
    }

    Image CreateStep(int index)
    {
        GameObject gameObject = new GameObject("Step-" + index, typeof(Image));

        return gameObject.GetComponent<Image>();
    }

    void PlaceStepInPosition(RectTransform rect, int index)
    {
        rect.SetParent(stepParent, false);
        rect.anchorMin = Vector2.up * 0.5f;
        rect.anchorMax = Vector2.up * 0.5f;
        rect.pivot = Vector2.one * 0.5f;
        // Segments sit left to right from the parent's left middle. Width 20, spacing 5, index 3
        // and offset.x 10 give 3 * 25 + 10 + 10 = 95. Each placed segment starts at the off
        // height.
        rect.anchoredPosition = new Vector2((stepWidth + stepSpacing) * index + stepWidth * 0.5f + offset.x, 0);
        rect.sizeDelta = new Vector2(stepWidth, stepOffHeight);
    }

    private void InternalIncrementStep()
    {
        // Lights the image at the old count, which is the next unlit one, then counts it. From 3,
        // image 3 lights and the step becomes 4. At stepCount nothing happens.
        int newValue = Mathf.Min(m_CurrentStep + 1, stepCount);

        if (newValue != m_CurrentStep)
        {
            InternalTurnOn(m_CurrentStep, stepAnimationDuration);
            m_CurrentStep = newValue;
            UpdateColor();
            UpdateLabels();
            OnStepChange(m_CurrentStep);
        }
    }

    private void InternalDecrementStep()
    {
        // The lower bound is 0 only when allowNoValue is set, and 1 otherwise. The count drops
        // first, so the image turned off is the last lit one: from 4, the step becomes 3 and image
        // 3 turns off.
        int newValue = Mathf.Max(m_CurrentStep - 1, allowNoValue ? 0 : 1);

        if (newValue != m_CurrentStep)
        {
            m_CurrentStep = newValue;
            InternalTurnOff(m_CurrentStep, stepAnimationDuration);
            UpdateColor();
            UpdateLabels();
            OnStepChange(m_CurrentStep);
        }
    }

    private void InternalTurnOff(int i, float time)
    {
        // DOKill stops any running tween on this segment's rect so the new size tween does not
        // fight it.
        m_StepImages[i].rectTransform.DOKill();
        m_StepImages[i].rectTransform.DOSizeDelta(new Vector2(stepWidth, stepOffHeight), time).SetEase(TurnOffEaseFunction);
    }

    private float TurnOffEaseFunction(float time, float duration, float overshootOrAmplitude, float period)
    {
        // Plays activationCurve backwards: at a fraction t of the duration it returns 1 - curve(1
        // - t), so a turn-off mirrors a turn-on.
        return 1 - activationCurve.Evaluate(1 - (time / duration));
    }

    private void InternalTurnOn(int i, float time)
    {
        m_StepImages[i].rectTransform.DOKill();
        m_StepImages[i].rectTransform.DOSizeDelta(new Vector2(stepWidth, stepOnHeight), time).SetEase(activationCurve);
    }

    public override void OnMove(AxisEventData eventData)
    {
        if (eventData.moveDir == MoveDirection.Right)
        {
            InternalIncrementStep();
        }
        else if (eventData.moveDir == MoveDirection.Left)
        {
            InternalDecrementStep();
        }
        else
        {
            base.OnMove(eventData);
        }
    }
}
