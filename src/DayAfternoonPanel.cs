/*
 * Shows a day-and-month banner with a wheel that slides up from below the screen and rotates to
 * mark the time of day. Show and Hide handle the slide and fade. The wheel's turn runs either as a
 * cancellable linear tween (StartWheelAnimation, with Pause, Resume and Stop acting on the stored
 * tween) or as a frame-stepped coroutine that mixes two curves for a bounce. Both paths end by
 * calling Hide.
 */
using DG.Tweening;
using EvsaLin.Languages.I2;
using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DayAfternoonPanel : Panel
{
    [Space]
    public AnimationCurve linear;
    public AnimationCurve outElastic;

    [Header("References")]
    public RectTransform transformWheel;
    public RectTransform transformDayTimeWheel;
    public Image imageFade;
    public Text textDayMonth;

    [Header("Animation Values")]
    public float rotationDuration = 1f;
    public float inOutDuration = 1f;
    public float outPosY = -9f;

    public Tween _tweenRoatation;

    public void Awake()
    {
        // Parks the wheel half its height below its anchor, the same spot Hide returns it to, so
        // the first Show slides it in from off-screen.
        transformWheel.anchoredPosition = new Vector3(0, -transformWheel.sizeDelta.y * .5f, 0);
        imageFade.color = new Color32(255, 255, 255, 0);
    }

    public void SetAngle(int angle)
    {
        transformDayTimeWheel.localRotation = Quaternion.Euler(0, 0, angle);
    }

    /// <summary>
    /// Morning maps to 180 degrees. Afternoon and any other value map to 0.
    /// </summary>
    public void SetAngle(DayTime time)
    {
        int angle = 0;

        switch (time)
        {
            case DayTime.Morning:
                angle = 180;
                break;
            case DayTime.Afternoon:
                angle = 0;
                break;
            default:
                break;
        }

        SetAngle(angle);
    }

    public void PlayWheelBounceAnimation()
    {
        // The bounce only starts after the slide-in finishes plus Show's extra half-second delay.
        Show(() =>
        {
            StartCoroutine(AnimateWheelWithBounce());
        });
    }

    public void StartWheelAnimation(float time)
    {
        Show();

        // The rotation is relative, so each call adds 180 degrees to the current angle.
        // SetUpdate(false) keeps it on scaled time, so it follows the game's time scale, unlike
        // the banner slide. It is stored so the Pause, Resume and Stop methods can reach it.
        _tweenRoatation = transformDayTimeWheel.DORotate(new Vector3(0, 0, 180), time, RotateMode.Fast)
            .SetRelative().SetUpdate(false)
            .SetEase(linear)
            .OnComplete(Hide);
    }

    public void PauseWheelAnimation()
    {
        if (_tweenRoatation != null)
        {
            _tweenRoatation.Pause();
        }
    }

    public void ResumeWheelAnimation()
    {
        if (_tweenRoatation != null)
        {
            _tweenRoatation.Play();
        }
    }

    public void StopWheelAnimation()
    {
        if (_tweenRoatation != null)
        {
            _tweenRoatation.Kill();
        }

        Hide();
    }

    public void Show(TweenCallback callback = null)
    {
        // A missing translation becomes "-". Found text is upper-cased.
        var monthText = Localization.Get("GUI/" + MoonlighterCalendar.ShortMonthNames[MoonlighterCalendar.Month]);
        if(!string.IsNullOrEmpty(monthText))
        {
            monthText = monthText.ToUpper();
        }
        else
        {
            monthText = "-";
        }

        // Japanese and Korean put the month first, followed by the day number with the localized
        // day suffix. Other languages use "day month". Day is zero-based, so day 0 shows as 1.
        if(LocalizationManager.CurrentLanguageCode.Contains("ja") || LocalizationManager.CurrentLanguageCode.Contains("ko"))
        {
            textDayMonth.text = string.Format("{1}{0}", MoonlighterCalendar.Day + 1 + Localization.Get("GUI/QUEST_DAY"), monthText);
        }
        else
        {
            textDayMonth.text = string.Format("{0} {1}", MoonlighterCalendar.Day + 1, monthText);
        }

        // These tweens run on unscaled time so the banner still animates while the game's time
        // scale is zero. The slide waits 30% of inOutDuration after the fade begins.
        imageFade.DOFade(1f, inOutDuration).SetUpdate(true);
        transformWheel.DOAnchorPosY(outPosY, inOutDuration, true).SetEase(Ease.InOutSine).OnComplete(() =>
        {
            if (callback != null)
            {
                DOVirtual.DelayedCall(.5f, callback);
            }
        }).SetDelay(inOutDuration * 0.3f).SetUpdate(true);
    }

    [ContextMenu("Hide")]
    public void Hide()
    {
        transformWheel.DOAnchorPosY(-transformWheel.sizeDelta.y * .5f, inOutDuration, true).SetEase(Ease.InOutSine);
        // The fade-out is delayed by the full slide duration, so the screen stays covered until
        // the wheel has left.
        imageFade.DOFade(0f, inOutDuration).SetDelay(inOutDuration);
    }

    IEnumerator AnimateWheelWithBounce()
    {
        float diff = 180f;
        float from = transformDayTimeWheel.localRotation.eulerAngles.z;

        float lapse = 0f;
        // The lapse advances once per frame, not by elapsed time. With rotationDuration 1, the
        // step is 0.0128, so the loop runs about 79 frames regardless of frame rate.
        float step = 0.016f / rotationDuration * 0.8f;

        float animatedValue = 0f;

        while (lapse < rotationDuration)
        {
            // The angle is the start angle plus 180 times each curve's value at the current lapse.
            // Casting it to int truncates the fraction.
            animatedValue = from + linear.Evaluate(lapse) * diff + outElastic.Evaluate(lapse) * diff;
            SetAngle((int)animatedValue);

            lapse += step;
            yield return null;
        }

        // Snaps to exactly 180 past the start once the curves finish, wrapping values past 360.
        // For example, a start of 270 gives 450, which becomes 90.
        animatedValue = from + diff;

        if (animatedValue > 360f)
        {
            animatedValue -= 360f;
        }

        SetAngle((int)animatedValue);

        DOVirtual.DelayedCall(.5f, Hide);
    }
}
