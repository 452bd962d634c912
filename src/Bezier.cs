using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws a Bezier curve through its control points every frame (a chain between a thrower and its
/// ball), onto the LineRenderer beside it when there is one, and hands the drawn points, in world
/// space, to OnCurveDrawed.
/// </summary>
public class Bezier : MonoBehaviour
{
    public List<Transform> controlPoints = new List<Transform>();

    /// <summary>
    /// Points drawn along the curve, both ends included.
    /// </summary>
    public int segments = 20;

    public event Action<List<Vector2>> OnCurveDrawed;

    private LineRenderer lineRenderer;
    private readonly List<Vector2> curve = new List<Vector2>();
    private readonly List<Vector2> work = new List<Vector2>();

    private void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
    }

    private void LateUpdate()
    {
        if (controlPoints.Count < 2)
        {
            return;
        }

        curve.Clear();
        for (int i = 0; i <= segments; i++)
        {
            curve.Add(Evaluate((float)i / segments));
        }

        if (lineRenderer)
        {
            lineRenderer.positionCount = curve.Count;
            for (int i = 0; i < curve.Count; i++)
            {
                lineRenderer.SetPosition(i, curve[i]);
            }
        }

        if (OnCurveDrawed != null)
        {
            OnCurveDrawed(curve);
        }
    }

    /// <summary>
    /// De Casteljau: the control polygon is cut at t until one point is left.
    /// </summary>
    private Vector2 Evaluate(float t)
    {
        work.Clear();
        foreach (var point in controlPoints)
        {
            work.Add(point.position);
        }

        for (int level = work.Count - 1; level > 0; level--)
        {
            for (int i = 0; i < level; i++)
            {
                work[i] = Vector2.Lerp(work[i], work[i + 1], t);
            }
        }

        return work[0];
    }
}
