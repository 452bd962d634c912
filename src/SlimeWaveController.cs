/*
 * Expands a ring-shaped wave outward from this object over waveTime seconds. DoWave restarts each
 * particle effect at a tiny radius, then one linear tween drives a local radius. On each update
 * the ring is rebuilt as the PolygonCollider2D outline, the outer edge is drawn by the
 * LineRenderer, and the particle shapes widen to match. When the tween ends, the collider points
 * are cleared and the effects stop.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class SlimeWaveController : MonoBehaviour
{
    public PolygonCollider2D waveCircle; 
    public List<ParticleSystem> waveEffects;
    public LineRenderer waveLine;
    public float waveTime = 1.0f;
    public float torusSize = 64f;
    public float finalLenght = 550f;
    public int definition = 20;
    public float extraRadius = 10;

    [ContextMenu("DoWave")]
    public void DoWave()
    {
        foreach (var item in waveEffects)
        {
            var shape = item.shape;
            item.Stop();
            shape.radius = 0.1f;
            item.Play();
        }

        var currentRadius = 0.1f;

        var shape0 = waveEffects[0].GetComponent<ParticleSystem>().shape;
        // The tween ends at finalLenght minus half the torus width, so the outer edge stops
        // exactly at finalLenght; with the defaults the centre radius ends at 550 - 32 = 518.
        // SetUpdate(true) keeps it running while the time scale is zero.
        DOTween.To(() => currentRadius, (value) => currentRadius = value, finalLenght - torusSize * 0.5f, waveTime)
            .SetUpdate(true).SetEase(Ease.Linear).OnUpdate(()=>
            {
                List<Vector2> outerRing = new List<Vector2>();
                List<Vector2> convex = new List<Vector2>();

                float initialAngle = 0;
                // With the default definition of 20 this gives 360 / 20 = 18 degrees between
                // points, so 20 points go once around the circle.
                float deltaAngle = 360 / definition;
                shape0.radius = currentRadius + extraRadius;

                for (int i = 0; i < definition; i++)
                {

                    convex.Add(initialAngle.GetVectorFromAngle() * (currentRadius - torusSize * 0.5f));
                    outerRing.Insert(0, initialAngle.GetVectorFromAngle() * (currentRadius + torusSize * 0.5f));
                    initialAngle += deltaAngle;
                }
                
                // The inner ring is closed and then followed by the outer ring, which was built in
                // reverse by inserting at index 0. The collider thus gets one outline that runs
                // around the inside and back around the outside, leaving the centre out of the
                // shape.
                convex.Add(convex[0]);
                outerRing.Add(outerRing[0]);
                convex.AddRange(outerRing);
                waveCircle.points = convex.ToArray();
                waveLine.positionCount = outerRing.Count;
                waveLine.SetPositions(ToVector3Array(outerRing));

                foreach (var item in waveEffects)
                {
                    var shape1 = item.shape;
                    shape1.radius = currentRadius + extraRadius;
                }
            }).OnComplete(() =>
            {
                waveCircle.points = null;
                foreach (var item in waveEffects)
                {
                    var shape = item.shape;
                    item.Stop();
                    shape.radius = 1;
                }
                
            });
    }

    Vector3[] ToVector3Array(List<Vector2> input)
    {
        List<Vector3> list = new List<Vector3>();
        foreach (var item in input)
        {
            list.Add(item);
        }

        return list.ToArray();
    }
}
