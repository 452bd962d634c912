/*
 * Base component for meshes drawn between a Begin and an End transform, with an enable flag and
 * shared geometry helpers. Awake caches the MeshRenderer and MeshFilter that RequireComponent
 * guarantees. Start calls the InitializeMesh hook and then sets the sorting layer. Update calls
 * the UpdateMesh hook only while the component is enabled and the time scale is above zero. The
 * base hooks are empty, so subclasses supply the drawing, using the snapped strip filler with its
 * Bressenham rasteriser, a cubic Bezier evaluator and small easing and trig functions.
 */
using System.Collections.Generic;
using UnityEngine;
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class DynamicMesh : MonoBehaviour
{
    [Header("Dynamic mesh")]
    public Transform Begin;
    public Transform End;

    public Color meshColor;

    [HideInInspector]
    public Vector3 interpolateEndPosition;

    bool _isEnabled;

    public bool isEnabled
    {
        get { return _isEnabled; }
        // Setting the same value is ignored, so OnChangedEnable runs only on a real change.
        set
        {
            if (value == _isEnabled)
                return;
            _isEnabled = value;
            OnChangedEnable();
        }
    }

    [ContextMenu("Enable")]
    public void Enable()
    {
        isEnabled = true;
    }

    [ContextMenu("Disable")]
    public void Disable()
    {
        isEnabled = false;
    }

    /// <summary>
    /// Runs after the backing field has changed, so isEnabled already holds the new value here.
    /// </summary>
    void OnChangedEnable()
    {
        if (isEnabled)
            DisableArt();
        else
            EnableArt();
    }

    protected virtual void EnableArt()
    {

    }

    protected virtual void DisableArt()
    {

    }

    protected MeshRenderer mainMeshRenderer;
    protected MeshFilter mainMeshFilter;

    protected List<MeshRenderer> secondaryRenders = new List<MeshRenderer>();
    protected List<MeshFilter> secondaryFilters = new List<MeshFilter>();

    protected List<Vector3> estimatedPoints = new List<Vector3>();
    protected Vector3[] controlPointsLastPosition;
    protected float[] controlPointsLastSize;
    public float mainSize;

    float _lapse;
    void Awake()
    {
        mainMeshRenderer = GetComponent<MeshRenderer>();
        mainMeshFilter = GetComponent<MeshFilter>();
    }

    void Start()
    {
        // The hook runs in Start, after Awake has cached the renderer and filter it may use.
        InitializeMesh();
        mainMeshRenderer.sortingLayerName = "UpperDefault";
    }

    protected virtual void InitializeMesh()
    {

    }

    void Update()
    {
        // With timeScale at zero the mesh is frozen, even while enabled.
        if (isEnabled && Time.timeScale > 0)
            UpdateMesh();
    }

    protected virtual void UpdateMesh()
    {

    }

    protected virtual void DrawMesh(Mesh mesh, float size, Vector3 begin, Vector3 end, bool isMain = false)
    {

    }
    /// <summary>
    /// Fills the strip between edge 1a-2a and edge 1b-2b with triangles snapped to whole units. It
    /// rounds the corners, rasterises both edges and alternates triangles between them, starting on
    /// the edge with more points. Every triangle gets the fixed UVs from AddTri.
    /// </summary>
    protected void CreateSectionDiscrete(Vector3 point_1a, Vector3 point_1b, Vector3 point_2a, Vector3 point_2b, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        point_1a = new Vector2(Mathf.Round(point_1a.x), Mathf.Round(point_1a.y));
        point_1b = new Vector2(Mathf.Round(point_1b.x), Mathf.Round(point_1b.y));
        point_2a = new Vector2(Mathf.Round(point_2a.x), Mathf.Round(point_2a.y));
        point_2b = new Vector2(Mathf.Round(point_2b.x), Mathf.Round(point_2b.y));

        List<Vector2> verts1 = Bressenham((int)point_1a.x, (int)point_1a.y, (int)point_2a.x, (int)point_2a.y);
        List<Vector2> verts2 = Bressenham((int)point_1b.x, (int)point_1b.y, (int)point_2b.x, (int)point_2b.y);
        if (verts1[0] != (Vector2)point_1a) verts1.Reverse();
        if (verts2[0] != (Vector2)point_1b) verts2.Reverse();

        // Bressenham always returns at least one point, so these divisions cannot divide by zero.
        // With 5 and 2 points, switchB is 3 and switchA is 1, so edge 1 starts.
        int switchB = verts1.Count >= verts2.Count ? verts1.Count / verts2.Count + 1 : 1;
        int switchA = verts2.Count >= verts1.Count ? verts2.Count / verts1.Count + 1 : 1;

        bool addA = switchB > switchA;
        int verticeAID = 0;
        int verticeBID = 0;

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
    /// Vertices are stored as bl, tr, tl, and every triangle gets u 0 to 1 regardless of its size.
    /// </summary>
    public void AddTri(Vector3 tl, Vector3 bl, Vector3 tr, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        v.Add(bl);
        v.Add(tr);
        v.Add(tl);

        n.Add(Vector3.back);
        n.Add(Vector3.back);
        n.Add(Vector3.back);

        uv.Add(new Vector2(0, 0));
        uv.Add(new Vector2(1, 0));
        uv.Add(new Vector2(1, 1));


        int id = v.Count - 3;
        e.Add(id);
        e.Add(1 + id);
        e.Add(2 + id);
    }

    /// <summary>
    /// Integer line rasteriser that steps along the longer axis and inserts a corner point at each
    /// diagonal step, so consecutive points share x or y. Swapping ends can make the list start at
    /// the second point, which CreateSectionDiscrete corrects by reversing it.
    /// </summary>
    List<Vector2> Bressenham(int x0, int y0, int x1, int y1)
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
    /// Quadratic ease-in: 0.5 maps to 0.25.
    /// </summary>
    protected float InQuad(float t)
    {
        return Mathf.Pow(t, 2);
    }

    /// <summary>
    /// Takes whole degrees; 90 gives 1.
    /// </summary>
    protected float GetSin(int angle)
    {
        return Mathf.Sin(angle * Mathf.Deg2Rad);
    }

    protected float GetCos(int angle)
    {
        return Mathf.Cos(angle * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Cubic Bezier in Bernstein form: t 0 gives p0 and t 1 gives p3, with the middle points
    /// weighted 3(1-t)²t and 3(1-t)t².
    /// </summary>
    protected Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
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
