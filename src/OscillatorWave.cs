/*
 * Fires a one-shot attack: a half-ring that grows outward and drives both a particle emitter and a
 * polygon collider. InitWave must run first, because it stores the facing code and the transform
 * to nudge and then schedules DoWave. DoWave plays the feedback, detaches this object and tweens a
 * radius outward from 0. Each tween update reshapes the particles and the collider. On completion
 * it clears the collider, stops the particles and destroys the object a second later.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class OscillatorWave : MonoBehaviour
{
    public ParticleSystem ps;

    public PolygonCollider2D waveCircle;

    public float maxRadius = 200;
    public float waveTime = 1.3f;
    public float waveThickness = 32;

    public float initialDelay;

    public Ease waveEase;

    int direction;

    Transform animationTransform;

    public void InitWave(int _direction, Transform _animTransform)
    {
        direction = _direction;
        animationTransform = _animTransform;
        Invoke("DoWave", initialDelay);
    }

    void DoWave()
    {
        DoWaveShotAttackVibrationFromAnimation();

        GetComponentInParent<SoundsOscillator>().PlayOscillatorWaveAttack();

        CameraManager.Instance.Rumble(0.1f, 1.2f, Vector3.right, 10);

        Vector3 moveDirection = Vector3.zero;

        // Facing codes: 0 is down, 1 up, 2 right and 3 left. Any other value leaves a zero offset,
        // so the nudge below does nothing.
        if(direction == 0)
        {
            moveDirection = new Vector3(0, -1, 0);
        }
        if (direction == 1)
        {
            moveDirection = new Vector3(0, 1, 0);
        }
        if (direction == 2)
        {
            moveDirection = new Vector3(1, 0, 0);
        }
        if (direction == 3)
        {
            moveDirection = new Vector3(-1, 0, 0);
        }
        animationTransform.DOLocalMove(transform.localPosition + moveDirection*16f, 0.3f).SetLoops(1);
        // This comes after the parent-based lookup above, which could no longer find the
        // oscillator once the object is detached. Detaching keeps the wave where it was fired.
        transform.parent = null;


        // Mata todos los tween de waveCircle para que no se acumulen
        var myTweens = DOTween.TweensById(waveCircle);
        if (myTweens != null)
            foreach (Tween tween in myTweens)
                tween.Kill();


        int definition = 20;

        // Iniciamos particulas del Oscilador
        ps.Play();

        // The shape module writes through to the emitter, so setting radius on this copy inside
        // the tween resizes the particles.
        ParticleSystem.ShapeModule myShape = ps.shape;

        float currentRadius = 0;

        // The centre line stops half a thickness short: with maxRadius 200 and thickness 32 it
        // ends at 184, so the outer edge reaches 200.
        DOTween.To(() => currentRadius,
            value => currentRadius = value,
            maxRadius - waveThickness * .5f, waveTime).SetUpdate(false).SetEase(waveEase).OnUpdate(() =>
                {
                    myShape.radius = currentRadius;

                    List<Vector2> erasePoints = new List<Vector2>();
                    List<Vector2> points = new List<Vector2>();

                    float angleOffset = 180;
                    // 180 / definition is integer division, giving 9, so the 20 samples sit at
                    // 180, 189 and so on up to 351.
                    float angleStep = 180 / definition;

                    for (int i = 0; i < definition; i++)
                    {
                        points.Add((Extensions.GetVectorFromAngle(angleOffset, false) * (currentRadius - waveThickness * .5f)));

                        // Outer points go in at the front so they come out in reverse order.
                        // Appended after the inner arc, they close a 40-point band from radius
                        // minus 16 to radius plus 16 at the default thickness.
                        erasePoints.Insert(0, (Extensions.GetVectorFromAngle(angleOffset, false) * (currentRadius + waveThickness * .5f)));
                        angleOffset += angleStep;
                    }

                    points.AddRange(erasePoints);

                    waveCircle.points = points.ToArray();
                }).OnComplete(()=>
                {
                    waveCircle.points = null;
                    ps.Stop();
                    Invoke("DestroyMe", 1);
                });
    }
    void DestroyMe()
    {
        Destroy(gameObject);
    }


    public void DoWaveShotAttackVibrationFromAnimation()
    {
        HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("oscilatorBeamAttacksVibrationIntensity"), Constants.GetFloat("oscilatorBeamAttacksVibrationDuration"));
    }   
}
