/*
 * Builds a 2D ribbon mesh along a chain of cubic Bezier sections and keeps a PolygonCollider2D
 * outline matched to it. Start caches the mesh, the renderer material and the collider, then draws
 * once. Update watches control point positions, and also x scales when curves are off. On any
 * change, DrawBezier resamples the path, offsets each sample sideways by a width, joins
 * neighbouring samples with AddQuad and refills colliderPoints, which Update then copies into the
 * collider. Width comes either from two AnimationCurves blended by shapeFactor or from the
 * anchors' localScale.x. Hole parameters go to the material every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class CurvedMesh : MonoBehaviour
{

    public float size = 5f;
    public int definition = 5;

    /// <summary>
    /// Read as anchor/handle pairs: even indices are anchors on the path, and each following odd
    /// index is a handle offset added to its anchor. DrawBezier reads index j+3, so there must be
    /// at least four points and an even count.
    /// </summary>
    public Transform[] controlPoints;

    [Range(0, 1)]
    public float shapeFactor;
    public AnimationCurve shape;
    public AnimationCurve alterNateShape;

    public bool useCurves;

    private Vector3[] vertices = null;

    private Vector2[] uv = null;

    private int[] triangles = null;

    /// <summary>
    /// Positions and x scales seen on the previous Update. They start at zero, so the first Update
    /// normally sees a change and redraws, and that redraw is also when the collider first receives
    /// its points.
    /// </summary>
    private Vector3[] controlPointsLastPosition;

    private float[] controlPointsLastSize;

    public bool sectionUVs = true;

    public bool usesHole;

    public Transform HoleTransform;
    public float holeRadius;
    public List<float> curveSomething;

    public PolygonCollider2D polygonCollider;
    /// <summary>
    /// Outline rebuilt by each DrawBezier; Update copies it into the collider only after a redraw.
    /// </summary>
    private List<Vector2> colliderPoints = new List<Vector2>();

    private Material material;
    private Mesh mesh;

    /// <summary>
    /// Samples of the current path; AddQuad also reads its Count to spread UVs when sectionUVs is
    /// off.
    /// </summary>
    List<Vector3> bezierEstimationPoints = new List<Vector3>();
    public string sortingLayerName = "UpperDefault";

    void Start()
    {
        mesh = GetComponent<MeshFilter>().mesh;

        DrawBezier();

        // Sized to match controlPoints at this moment; Update indexes both arrays by control
        // point, so the control point count has to stay the same afterwards.
        controlPointsLastPosition = new Vector3[controlPoints.Length];
        controlPointsLastSize = new float[controlPoints.Length];

        material = GetComponent<MeshRenderer>().material;

        SetLayer();
        // Replaces any collider assigned in the Inspector with the one on this object; Update uses
        // it on every redraw.
        polygonCollider = GetComponent<PolygonCollider2D>();
    }

    public void SetLayer()
    {
        Renderer a = GetComponent<Renderer>();
        a.sortingLayerName = sortingLayerName;
    }

    void Update()
    {
        bool stateChanged = false;

        for (int i = 0; i < controlPoints.Length; i++)
        {
            // Positions are compared in world space while DrawBezier uses local positions, so
            // moving any ancestor also triggers a redraw.
            if (controlPointsLastPosition[i] != controlPoints[i].position)
                stateChanged = true;

            controlPointsLastPosition[i] = controlPoints[i].position;

            // Scale changes only matter when widths come from localScale.x; with curves on, widths
            // come from the AnimationCurves.
            if (!useCurves)
            {
                if (controlPointsLastSize[i] != controlPoints[i].localScale.x)
                    stateChanged = true;
            }

            controlPointsLastSize[i] = controlPoints[i].localScale.x;
        }

        // Hole parameters are sent every frame, whether or not the mesh changed.
        if (usesHole && HoleTransform != null)
        {
            material.SetFloat("_HoleRadius", holeRadius);
            material.SetVector("_Hole", HoleTransform.position);
        }

        if (stateChanged)
        {
            DrawBezier();
            polygonCollider.points = colliderPoints.ToArray();
        }
    }


    Mesh DrawBezier()
    {
        bezierEstimationPoints = new List<Vector3>();
        List<float> currentSize = new List<float>();

        // Samples per section: definition spread over the Length/2 anchor pairs, rounded down.
        // Definition 12 with 6 control points gives 12 / 3 = 4; definition 5 with 6 points gives
        // 1.
        int steps = (int)Mathf.Floor((float)(definition) / ((float)(controlPoints.Length) / 2f));

        // Fraction of the first and last sections over which width ramps from zero when widths
        // come from scales.
        float curvePercent = 0.2f;

        // Incoming handle for the first section: handle offset 1 added to anchor 0.
        Vector3 distanceToNextInTriple = (controlPoints[1].localPosition + controlPoints[0].localPosition);

        // Each pass of the loop below is one section from anchor j to anchor j+2, with j stepping
        // by 2. With 6 points, j takes 0 and 2, giving two sections.
        int sectionNumber = 0;
        //foreach control point
        for (int j = 0; j < controlPoints.Length - 2; j += 2)//Local Pos
        {
            //build out all estimation points
            for (int i = 0; i < steps; i++)
            {
                // Position along the whole path in 0..1 for the shape curves. With steps 4 and 6
                // points the denominator is 8, so section 1 at i 3 gives (3 + 4) / 8 = 0.875. It
                // never reaches 1.
                float shapeT = (i + sectionNumber * steps) / (float)(steps * ((controlPoints.Length - 2) / 2f));
                // Local t within this section. It stops at (steps-1)/steps, so a section's end
                // anchor is left to the next section's t 0, and the final anchor is never sampled.
                float normal_t = (float)(i) / (float)(steps);

                // Section control points, in order: start anchor, incoming handle, end anchor plus
                // its handle offset, end anchor.
                Vector3 p = CalculateBezierPoint(normal_t, controlPoints[j].localPosition, distanceToNextInTriple, controlPoints[j + 3].localPosition + controlPoints[j + 2].localPosition, controlPoints[j + 2].localPosition);
                bezierEstimationPoints.Add(p);

                if (useCurves)
                {
                    currentSize.Add((1 - shapeFactor) * shape.Evaluate(shapeT) + shapeFactor * alterNateShape.Evaluate(shapeT));

                    continue;
                }

                // Middle sections lerp the two anchors' x scales; the first and last sections add
                // a taper. With only four points j is always 0, so only the start taper applies.
                if (j != 0 && j != controlPoints.Length - 4)
                {
                    currentSize.Add(controlPoints[j].localScale.x * (1 - normal_t) + controlPoints[j + 2].localScale.x * normal_t);
                }
                else if (j == 0)
                {
                    // Over the first 20% of steps, width rises linearly from 0 at i 0 to the
                    // lerped value at t 0.2. With steps 10, i 1 gives half of (s0*0.8 + s2*0.2).
                    if (i < steps * curvePercent)
                    {
                        currentSize.Add(((controlPoints[j].localScale.x * (1 - curvePercent) + controlPoints[j + 2].localScale.x * curvePercent)) * (normal_t) / curvePercent);

                    }
                    else
                    {
                        currentSize.Add((controlPoints[j].localScale.x * (1 - normal_t) + controlPoints[j + 2].localScale.x * normal_t));
                    }
                }
                else
                {
                    // Over the last 20% of steps in the final section, width falls linearly toward
                    // 0 as t approaches 1.
                    if (i > steps * (1 - curvePercent))
                    {
                        currentSize.Add(((controlPoints[j].localScale.x * (curvePercent) + controlPoints[j + 2].localScale.x * (1 - curvePercent))) * (1 - normal_t) / curvePercent);

                    }
                    else
                    {
                        currentSize.Add(controlPoints[j].localScale.x * (1 - normal_t) + controlPoints[j + 2].localScale.x * normal_t);
                    }
                }
            }

            // The next section's incoming handle mirrors this end anchor's offset (anchor minus
            // offset), so the curve continues through the shared anchor in the same direction.
            distanceToNextInTriple = -controlPoints[j + 3].localPosition + controlPoints[j + 2].localPosition;

            sectionNumber++;
        }

        //Using the estimation points, create a set of triangels for the mesh
        List<Vector3> v = new List<Vector3>();
        List<Vector2> u = new List<Vector2>();
        List<Vector3> n = new List<Vector3>();
        List<int> e = new List<int>();

        // The collider outline and the mesh are rebuilt from scratch on each call.
        colliderPoints.Clear();
        Vector2 lastNormal = Vector2.zero;

        for (int i = 0; i < bezierEstimationPoints.Count; i++)
        {
            Vector2 currentPoint = bezierEstimationPoints[i];
            // Neighbour indices wrap around, but at both ends the special cases below keep the
            // wrapped values from being used.
            Vector2 lastPoint = bezierEstimationPoints[(i + bezierEstimationPoints.Count - 1) % bezierEstimationPoints.Count];
            Vector2 nextPoint = bezierEstimationPoints[(i + 1) % bezierEstimationPoints.Count];

            // Edge points of the previous sample, rebuilt from lastPoint and the previous
            // iteration's lastNormal; they equal the previous ptA and ptB.
            var prevLeft = i <= 0 ? Vector3.zero : (Vector3)(lastPoint - lastNormal * currentSize[i - 1]);
            var prevRight = i <= 0 ? Vector3.zero : (Vector3)(lastPoint + lastNormal * currentSize[i - 1]);
            Vector2 tangent = Vector2.one;
            // Interior samples use the central difference of their neighbours. The ends use a
            // one-sided difference over two samples instead of wrapping.
            if (i != 0 && i != bezierEstimationPoints.Count - 1)
            {
                tangent = (lastPoint - nextPoint);
            }
            else if (i == 0)
            {
                tangent = (currentPoint - (Vector2)bezierEstimationPoints[(i + 2) % bezierEstimationPoints.Count]);
            }
            else
            {
                tangent = ((Vector2)bezierEstimationPoints[(i + bezierEstimationPoints.Count - 2) % bezierEstimationPoints.Count] - currentPoint);
            }

            // Rotating the tangent 90 degrees gives the sideways direction. With widths from
            // scales it is then scaled by size; with curves it stays unit length.
            Vector2 normal = new Vector2(-tangent.y, tangent.x);
            lastNormal = normal.normalized * (useCurves ? 1 : size);

            Vector3 ptA = currentPoint - lastNormal * currentSize[i];
            Vector3 ptB = currentPoint + lastNormal * currentSize[i];

            // ptB is appended and ptA is prepended, so the list ends up as one side reversed
            // followed by the other side, forming a closed outline around the ribbon.
            colliderPoints.Add(ptB);
            colliderPoints.Insert(0, ptA);

            if (i > 0)
            {
                // One quad per pair of consecutive samples, so N samples give N-1 quads.
                AddQuad(prevLeft, prevRight, ptA, ptB, v, n, u, e);
            }
        }

        mesh.vertices = v.ToArray();
        mesh.uv = u.ToArray();
        // Triangles are assigned after vertices so their indices refer to the new vertex array.
        mesh.triangles = e.ToArray();
        mesh.MarkDynamic();
        mesh.RecalculateBounds();

        return mesh;
    }

    /// <summary>
    /// Fills the strip between edge 1a-2a and edge 1b-2b with triangles snapped to whole units.
    /// Corners are rounded to integers and flattened to z 0. Each edge is rasterised with
    /// Bressenham and reversed if needed so it starts at its 1 corner. Triangles then alternate
    /// between the edges, each using two consecutive points of one edge and the current point of
    /// the other.
    /// </summary>
    void CreateSectionDiscrete(Vector3 point_1a, Vector3 point_1b, Vector3 point_2a, Vector3 point_2b, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        point_1a = new Vector2(Mathf.Round(point_1a.x), Mathf.Round(point_1a.y));
        point_1b = new Vector2(Mathf.Round(point_1b.x), Mathf.Round(point_1b.y));
        point_2a = new Vector2(Mathf.Round(point_2a.x), Mathf.Round(point_2a.y));
        point_2b = new Vector2(Mathf.Round(point_2b.x), Mathf.Round(point_2b.y));

        List<Vector2> verts1 = Bressenham((int)point_1a.x, (int)point_1a.y, (int)point_2a.x, (int)point_2a.y);
        List<Vector2> verts2 = Bressenham((int)point_1b.x, (int)point_1b.y, (int)point_2b.x, (int)point_2b.y);
        if (verts1[0] != (Vector2)point_1a) verts1.Reverse();
        if (verts2[0] != (Vector2)point_1b) verts2.Reverse();
        // These only decide which edge goes first: the one with more points. Bressenham returns at
        // least one point, so the divisions cannot divide by zero. With 7 and 3 points, switchB is
        // 3 and switchA is 1, so edge 1 starts; equal counts give 2 and 2, so edge 2 starts.
        int switchB = verts1.Count >= verts2.Count ? (int)(verts1.Count / verts2.Count) + 1 : 1;
        int switchA = verts2.Count >= verts1.Count ? (int)(verts2.Count / verts1.Count) + 1 : 1;
        bool addA = switchB > switchA;
        int verticeAID = 0;
        int verticeBID = 0;
        // Runs until both edges are used up. Once one edge is done, its turns add nothing and the
        // other edge fans against that edge's last point.
        while (verticeAID < verts1.Count - 1 | verticeBID < verts2.Count - 1)
        {
            if (addA)
            {
                if (verticeAID < verts1.Count - 1)
                {
                    AddTri(verts1[verticeAID++], verts1[verticeAID], verts2[verticeBID], v, n, uv, e);
                }
            }
            else
            {
                if (verticeBID < verts2.Count - 1)
                {
                    AddTri(verts2[verticeBID++], verts2[verticeBID], verts1[verticeAID], v, n, uv, e);
                }
            }
            addA = !addA;
        }
    }

    /// <summary>
    /// Called with the previous pair as tl and bl and the new pair as tr and br. Vertices are
    /// stored as bl, br, tr, tl and form triangles 0-1-2 and 0-2-3.
    /// </summary>
    void AddQuad(Vector3 tl, Vector3 bl, Vector3 tr, Vector3 br, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        v.Add(bl);
        v.Add(br);
        v.Add(tr);
        v.Add(tl);

        n.Add(Vector3.back);
        n.Add(Vector3.back);
        n.Add(Vector3.back);
        n.Add(Vector3.back);

        // With sectionUVs, each quad spans u 0..1. Otherwise u follows the quad's index, with
        // v.Count/4 counting this quad. For the first quad with 20 samples, u runs from 2/20 to
        // 3/20.
        float u1 = sectionUVs ? 0 : (v.Count / 4f + 1) / (float)bezierEstimationPoints.Count;
        float u2 = sectionUVs ? 1 : (v.Count / 4f + 2) / (float)bezierEstimationPoints.Count;
        // v runs from 0 to 1 across the ribbon width.
        uv.Add(new Vector2(u1, 0));
        uv.Add(new Vector2(u2, 0));
        uv.Add(new Vector2(u2, 1));
        uv.Add(new Vector2(u1, 1));

        int id = v.Count - 4;
        e.Add(id);
        e.Add(1 + id);
        e.Add(2 + id);

        e.Add(id);
        e.Add(2 + id);
        e.Add(3 + id);
    }

    void AddTri(Vector3 tl, Vector3 bl, Vector3 tr, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        v.Add(bl);
        v.Add(tr);
        v.Add(tl);

        n.Add(Vector3.back);
        n.Add(Vector3.back);
        n.Add(Vector3.back);

        uv.Add(new Vector2(0, 0));
        // Without sectionUVs, u2 is the triangle count so far, this one included, divided by
        // definition.
        float u2 = sectionUVs ? 1 : (v.Count / 3f) / (float)(definition);
        uv.Add(new Vector2(u2, 0));
        uv.Add(new Vector2(u2, 1));

        int id = v.Count - 3;
        e.Add(id);
        e.Add(1 + id);
        e.Add(2 + id);
    }

    /// <summary>
    /// Rasterises the integer line between two points. Steep lines swap x and y so the loop steps
    /// along the longer axis. The ends are swapped so x increases, which means the result may run
    /// from the second point to the first.
    /// </summary>
    public List<Vector2> Bressenham(int x0, int y0, int x1, int y1)
    {
        List<Vector2> verts = new List<Vector2>();
        bool steep = Mathf.Abs(y1 - y0) > Mathf.Abs(x1 - x0);

        int t;

        if (steep)
        {
            t = x0;
            x0 = y0;
            y0 = t;
            t = x1;
            x1 = y1;
            y1 = t;
        }
        if (x0 > x1)
        {
            t = x0;
            x0 = x1;
            x1 = t;
            t = y0;
            y0 = y1;
            y1 = t;
        }
        int dx = x1 - x0;
        int dy = Mathf.Abs(y1 - y0);
        int error = dx / 2;
        int ystep = (y0 < y1) ? 1 : -1;
        int y = y0;
        for (int x = x0; x <= x1; x++)
        {
            var v = !steep ? new Vector2(x, y) : new Vector2(y, x);
            if (verts.Count > 0)
            {
                // Where a step is diagonal, a corner point with the previous x and the new y is
                // inserted so consecutive points share an axis. Tracing (0,0) to (2,1): dx 2, dy
                // 1, error starts at 1, and the output is (0,0), (1,0), (1,1), (2,1).
                if (v.x != verts[verts.Count - 1].x && v.y != verts[verts.Count - 1].y)
                {
                    verts.Add(new Vector2(verts[verts.Count - 1].x, v.y));
                }
            }
            verts.Add(v);
            error -= dy;
            if (error < 0)
            {
                y += ystep;
                error += dx;
            }
        }
        return verts;
    }

    /// <summary>
    /// Cubic Bezier in Bernstein form: t 0 gives p0 and t 1 gives p3. At t 0.5 the weights are
    /// 0.125, 0.375, 0.375 and 0.125.
    /// </summary>
    Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector3 p = uuu * p0;
        p += 3 * uu * t * p1;
        p += 3 * u * tt * p2;
        p += ttt * p3;

        return p;
    }

}
