/*
 * Spins a PixelRotation in repeating quarter turns. Each cycle waits, eases through 45 degrees,
 * then finishes the 90-degree step, and its completion launches the next cycle.
 */
using UnityEngine;
using DG.Tweening;
using PixelArtRotation;

public class Test : MonoBehaviour
{
    private PixelRotation pixelRotation;

    public float speed = 1f;
    public float wait = 1f;
    private float _target = 0;
    // Start is called before the first frame update
    void Start()
    {
        pixelRotation = GetComponent<PixelRotation>();
        OnComplete();
    }

    float GetAngle()
    {
        return pixelRotation.Angle;
    }

    void SetAngle(float v)
    {
        // The angle is truncated to a whole number.
        pixelRotation.Angle = (int)v;
    }

    void OnComplete()
    {
        LaunchTween();
    }

    private void LaunchTween()
    {
        DOTween.To(GetAngle, SetAngle, _target +  45, speed * 0.5f).SetDelay(wait).SetEase(Ease.InSine);
        DOTween.To(GetAngle, SetAngle, _target + 90, speed).SetDelay(wait + speed * 0.5f + 0.1f).OnComplete(OnComplete).SetEase(Ease.OutSine);
        _target += 90;
        // Keeps the target between 0 and 359, so 270 plus 90 wraps to 0.
        _target %= 360;
    }
}
