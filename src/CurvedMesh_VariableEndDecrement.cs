using UnityEngine;
using System.Collections.Generic;
using Sirenix.OdinInspector;


    /// <summary>
    /// Bends a flat strip along a chain of cubic Bezier segments. Control points come in pairs: an
    /// even index is an anchor the curve passes through, and the odd index after it is a handle
    /// whose local position is added to the anchor's. Each segment runs from anchor i to anchor i +
    /// 2, so the array needs an even count of at least four. MeshFilter, MeshRenderer and
    /// PolygonCollider2D must sit on the same object.
    /// </summary>
    public class CurvedMesh_VariableEndDecrement : MonoBehaviour
    {
        // The transforms which will determine the shape of the Bezier curve
        public Transform[] controlPoints;

        //The mesh's width
        public float size = 5;

        //The mesh's definition. Higher definition adds resolution to the mesh, making it smoother
        public int definition = 5;

        //Portion of the first and last sections over which the width tapers off
        [Range(0, 1)]
        public float beginEndDecremment = 0.2f;

        // The factor (X between 0 and 1) that determines the shape of the Bezier curve.
        [Range(0, 1)]
        public float shapeFactor;

        //The 2 possible "shapes" of the Bezier curve.  
        //Adjust these curves to create either uniformly sized, or more interesting meshes.
        public AnimationCurve shape;
        public AnimationCurve alterNateShape;

        // If true uses the animations curves over the distance between control points
        // can cause holes.
        public bool useCurves;
        /// <summary>
        /// When set and HoleTransform is assigned, the hole's world position and radius go to the
        /// material's _Hole and _HoleRadius every frame.
        /// </summary>
        public bool usesHole;
        public Transform HoleTransform;
        public float holeRadius;

        public List<float> curveSomething;

        /// <summary>
        /// True gives each section the full 0-to-1 u range, repeating the texture; false spreads u
        /// along the strip.
        /// </summary>
        public bool sectionUVs = true; //Do we want segmented UVs?

        /////////////////////////////////////////////////////////////

        //The below variables usually don't need to be accessed

        //A List of Vector3 Values, which represent new points along the Bezier curve.
        //The amount of these points is made larger as the definition value increases,
        //giving the newly formed mesh greater resolution (or definition.. lol)
        //These points are more or less guidelines when building the mesh, as each
        //value in the list represents a point directly in the middle of the mesh
        //at some poit along the curve
        private List<Vector3> bezierEstimationPoints = new List<Vector3>();

        //Mesh building variables
        private Vector3[] vertices;
        private Vector2[] uv;
        private int[] triangles;

        private Vector3[] controlPointsLastPosition;
        private float[] controlPointsLastSize;

        private Material material;

        private Mesh mesh;

    public string sortingLayerName = "UpperDefault";
    public PolygonCollider2D polygonCollider;
    private List<Vector2> colliderPoints = new List<Vector2>();

    /////////////////////////////////////////////////////////////

    //Called once before the first frame update.
    void Start()
    {
        //Get reference to the mesh filter component
        //we store it in a variable called mesh for
        //easy access. Result: Each call to mesh 
        //will be same as gameObject.MeshFilter.mesh
        mesh = GetComponent<MeshFilter>().mesh;

        DrawBezier();

        // The last-seen arrays start zeroed. The first Update therefore treats any control point
        // off the world origin, or with a nonzero x-scale when curves are off, as changed; it
        // rebuilds and fills the collider, which Start leaves unset. They are sized once here, so
        // the control point count must not grow afterwards.
        controlPointsLastPosition = new Vector3[controlPoints.Length];
        controlPointsLastSize = new float[controlPoints.Length];
        // Renderer.material gives this renderer its own material instance, so the hole values set
        // in Update affect only this object.
        material = GetComponent<MeshRenderer>().material;
        SetLayer();
        // Replaces any collider assigned in the inspector with the one on this object.
        polygonCollider = GetComponent<PolygonCollider2D>();
    }

    /// <summary>
    /// Start applies sortingLayerName through this; call it again after changing the name.
    /// </summary>
    public void SetLayer()
    {
        Renderer r = GetComponent<Renderer>();
        r.sortingLayerName = sortingLayerName;
    }


        //Called once per frame
        void Update()
        {
            bool didChange = false;
            for (int i = 0; i < controlPoints.Length; i++)
            {
                // Compares world positions while the mesh is built from local ones, so moving a
                // parent also triggers a rebuild.
                if (controlPointsLastPosition[i] != controlPoints[i].position)
                {
                    didChange = true;
                }

                controlPointsLastPosition[i] = controlPoints[i].position;

                // With useCurves the widths come from the curves, so scale changes alone do not
                // rebuild. Only positions and scales are watched; edits to size, definition,
                // shapeFactor or the curves show up at the next watched change.
                if (!useCurves)
                {
                    if (controlPointsLastSize[i] != controlPoints[i].localScale.x)
                    {
                        didChange = true;
                    }
                }

                controlPointsLastSize[i] = controlPoints[i].localScale.x;
            }

            // These are pushed every frame whether or not didChange is set, so the hole follows
            // its transform without a mesh rebuild.
            if (usesHole && HoleTransform != null)
            {
                material.SetFloat("_HoleRadius", holeRadius);
                material.SetVector("_Hole", HoleTransform.position);
            }

            if (didChange)
            {
                DrawBezier();
                // Mesh vertices and PolygonCollider2D points are both in this object's local
                // space, so the outline is copied as is.
                polygonCollider.points = colliderPoints.ToArray();

            }
        }



    /// <summary>
    /// The function responsible for creating a Bezier Spline
    /// </summary>
    Mesh DrawBezier() //Uses the array of control points (the Transforms that guide the 2D spline)
    {
        //clear the current list of estimation points to ensure we have no have
        //control points that are not as they should be
        bezierEstimationPoints = new List<Vector3>();

        // Holds one width multiplier per estimation point, index for index; the mesh loop below
        // reads entries i and i - 1.
        List<float> currentSize = new List<float>();

        //define int 'd' for definition. Every 2 points along the control points array 
        //represents a "Curvature" so, if we have a flat board (4 control points) and define our definition
        //as 5, we will add 5 points to the bezierEstimationPoints list, that define the shape of that 
        //curvature with the definition of 5
        var d = Mathf.FloorToInt(definition / (controlPoints.Length / 2f));

        //start the control point a right angle from the first control point to start the spline
        Vector3 tangent0 = controlPoints[1].localPosition + controlPoints[0].localPosition;

        //iterate through every two control points
        int iteration = 0;

        //Iterate to each double control point set ( [0][1], [2][3] )
        for (int i = 0; i < controlPoints.Length - 2; i += 2)
        {
            //Iterate for number of points set for definition
            for (int j = 0; j < d; j++)
            {
                //Define 'linePosition', the position along the whole spline, used to evaluate the shape curves
                var linePosition = (j + (iteration * d)) / (float)(d * ((controlPoints.Length - 2) / 2f));

            // This is t within the current segment, from 0 to (d - 1) / d, so t = 1 is never
            // sampled: each later anchor is reached as t = 0 of the next segment, and the final
            // anchor is not sampled. The handle of anchor i + 2 enters this segment as anchor +
            // handle and leaves into the next one mirrored as anchor - handle, which keeps the
            // joint smooth. With 4 control points and definition 5, d = floor(5 / 2) = 2; with
            // definition 1, d is 0.
            var linePosition2 = (float)j / (float)d;

            //Calculate the position on the Bezier curve in 2D cartesian space (same as it is in unity)
            //build the mesh using the Vector3 values that represent the bounding points for brkt
            //new vertices along that curve. The length of the curve depends on the shape and the
            //definition of the curve - this is where accuracy in the line's "position" comes in. This
            //accuracy ensures that each value in the vector3 list "bezeirEstimationPoints" is equidistant
            //from the other values in respect to the Bezier function.
            var position = CalculateBezierPoint(linePosition2, controlPoints[i].localPosition, tangent0, controlPoints[i + 3].localPosition + controlPoints[i + 2].localPosition, controlPoints[i + 2].localPosition);

                //Add this new value on the curve to our list of estimation points so it can be used to build our mesh
                bezierEstimationPoints.Add(position);

                if(useCurves)
                {
                    // Blends the two curves at linePosition, the 0-to-1 position along the whole
                    // spline. shapeFactor 0 uses only shape, 1 only alterNateShape, and 0.25 gives
                    // 0.75 × shape + 0.25 × alterNateShape. Here the normal is unit length, so
                    // this value is the half-width itself and size plays no part.
                    currentSize.Add((1 - shapeFactor) * shape.Evaluate(linePosition) + shapeFactor * alterNateShape.Evaluate(linePosition));
                }
                else
                {
                    // Middle segments blend the x-scales of their two anchors. i == Length - 4
                    // marks the last segment. With exactly four control points the only segment is
                    // also the first, the i == 0 branch wins, and only the start tapers.
                    if(i != 0 && i != controlPoints.Length-4)
                    {
                        currentSize.Add(controlPoints[i].localScale.x * (1 - linePosition2) + controlPoints[i + 2].localScale.x * linePosition2);
                    }
                    else 
                    {
                    if (i == 0)
                    {
                        // Over the first beginEndDecremment of the segment the width ramps from 0
                        // at t = 0 up to the plain blend's value at t = beginEndDecremment. With
                        // 0.2 and d = 10, j 0 and 1 ramp, and t = 0.1 gives half the blend at 0.2.
                        // At 0 the condition never holds, so the division is not reached.
                        if(j < d*beginEndDecremment)
                        {
                            currentSize.Add((controlPoints[i].localScale.x * (1 - beginEndDecremment) + controlPoints[i + 2].localScale.x * beginEndDecremment) * linePosition2 / beginEndDecremment);
                        }
                        else
                        {
                            currentSize.Add(controlPoints[i].localScale.x * (1 - linePosition2) + controlPoints[i + 2].localScale.x * linePosition2);
                        }
                    }
                    else
                    {
                        // Mirrors the start taper: past 1 - beginEndDecremment the width falls
                        // toward 0 at t = 1. With 0.2 and d = 10 only j = 9 qualifies, and t = 0.9
                        // gives half the blend at 0.8.
                        if(j > d * (1-beginEndDecremment))
                        {
                            currentSize.Add((controlPoints[i].localScale.x * beginEndDecremment + controlPoints[i + 2].localScale.x * (1-beginEndDecremment)) * (1-linePosition2)/beginEndDecremment);
                        }
                        else
                        {
                            currentSize.Add(controlPoints[i].localScale.x * (1 - linePosition2) + controlPoints[i + 2].localScale.x * linePosition2);
                        }
                    }
                    }
                }

            }

            //Store the value of the last control point of this pair as the next tangent0
            tangent0 = -controlPoints[i + 3].localPosition + controlPoints[i + 2].localPosition;

            //iterate the iteration
            iteration++;
        }









        ///////////////////////////////

        //lists of vertices/uvs/normals to be updated


        List<Vector3> _vertices = new List<Vector3>();
        List<Vector3> _normals = new List<Vector3>();
        List<Vector2> _uv = new List<Vector2>();
        List<int> _triangles = new List<int>();

        //The variables used to build the position of the triangles that make up the mesh,
        //Because the bezierEstimationPoints are calculated to represent a curve, they are unordered going from left to right,
        //meaning they do not bound a closed area and instead represent points along a curve. The values below
        //calculate and store the positions of the curve at a set distance along the normal above and below the curve's estimation
        //points, giving the estimation points enough width to be a mesh instead of a line.
            Vector2 edgeOffset = Vector2.zero;
            Vector3 point_1a, point_1b, point_2a, point_2b;

        colliderPoints.Clear();

        // With d = 0 the list is empty, no quad is added and an empty mesh is assigned.
        for (int i = 0; i < bezierEstimationPoints.Count; i++)
        {
            Vector2 bezierPoint = bezierEstimationPoints[i];
            Vector2 prevPoint = bezierEstimationPoints[(i + bezierEstimationPoints.Count - 1) % bezierEstimationPoints.Count];

            Vector2 nextPoint = bezierEstimationPoints[(i + 1) % bezierEstimationPoints.Count];

            // edgeOffset still holds the previous point's normal here, so point_1a/1b equal the
            // previous iteration's point_2a/2b and neighbouring quads share their edge exactly.
            // For i = 0 these are placeholders, and no quad is added then.
            point_1a = i <= 0 ? Vector3.zero : (Vector3)(prevPoint - edgeOffset * currentSize[i - 1]);
            point_1b = i <= 0 ? Vector3.zero : (Vector3)(prevPoint + edgeOffset * currentSize[i - 1]);


            ////////

            Vector2 parallelLine = Vector2.one;
            //if not the first or last point on the mesh
            if (i != 0 && i != bezierEstimationPoints.Count - 1)
            {
                // All three cases point from a later sample toward an earlier one, so the
                // perpendicular keeps each side of the strip on the same side throughout. The two
                // ends use the point two steps away instead of wrapping round.
                parallelLine = prevPoint - nextPoint;
            }
            else if (i == 0)
            {
                parallelLine = bezierPoint - (Vector2)bezierEstimationPoints[(i + 2) % bezierEstimationPoints.Count];
            }
            else
            {
                parallelLine = (Vector2)bezierEstimationPoints[(i + bezierEstimationPoints.Count - 2) % bezierEstimationPoints.Count] - bezierPoint;
            }

            //Calculate the perpendicular to the line, represneting the length of the curve at this Bezier point
            Vector2 bezierNormal;

            // Rotates the direction 90° counter-clockwise.
            Vector2 perpendicularLine = new Vector2(-parallelLine.y, parallelLine.x);

            // Without curves the normal is scaled by size, and the blended anchor x-scales
            // multiply it. Scale 1 and size 5 put each edge 5 units from the centre, 10 across.
            bezierNormal = (!useCurves) ? perpendicularLine.normalized * size : perpendicularLine.normalized;

            edgeOffset = bezierNormal;

            point_2a = bezierPoint - edgeOffset * currentSize[i];
            point_2b = bezierPoint + edgeOffset * currentSize[i];

            // Appending the b side and prepending the a side gives one closed outline: a points
            // from last to first, then b points from first to last.
            colliderPoints.Add(point_2b);
            colliderPoints.Insert(0, point_2a);

            if (i > 0)
            {
                // Each quad spans from the previous sample's edge pair to this one's, so n samples
                // give n - 1 quads.
                AddQuad(point_1a, point_1b, point_2a, point_2b, _vertices, _normals, _uv, _triangles);
            }
        }

        //Apply the built mesh
        mesh.vertices = _vertices.ToArray();
        mesh.uv = _uv.ToArray();
        mesh.triangles = _triangles.ToArray();

        mesh.MarkDynamic();
        mesh.RecalculateBounds();

        return mesh;
    }
    /// <summary>
    /// Fills the area between four points with triangles laid along Bressenham lines,
    /// so pixels will map to pixels without any interpolation between them
    /// Potential Downside: We lose colour information between the estimation points, but it may have better
    /// performance.
    /// </summary>
    void CreateSectionDiscrete(Vector3 point_1a, Vector3 point_1b, Vector3 point_2a, Vector3 point_2b, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        point_1a = new Vector2(Mathf.Round(point_1a.x), Mathf.Round(point_1a.y));
        point_1b = new Vector2(Mathf.Round(point_1b.x), Mathf.Round(point_1b.y));
        point_2a = new Vector2(Mathf.Round(point_2a.x), Mathf.Round(point_2a.y));
        point_2b = new Vector2(Mathf.Round(point_2b.x), Mathf.Round(point_2b.y));

        List<Vector2> leftLine = Bressenham((int)point_1a.x, (int)point_1a.y, (int)point_2a.x, (int)point_2a.y);
        List<Vector2> rightLine = Bressenham((int)point_1b.x, (int)point_1b.y, (int)point_2b.x, (int)point_2b.y);

        // just make sure the first points are the right ones.
        if (leftLine[0] != (Vector2)point_1a)
        {
            // Bressenham starts from the end with the smaller walked coordinate, not from its
            // first argument. Reversing puts the point_1 end at index 0, so both lines run from
            // the previous edge to the next.
            leftLine.Reverse();
        }

        if (rightLine[0] != (Vector2)point_1b)
        {
            rightLine.Reverse();
        }


        // distribsted triangles according to proportion instead of alternating them
        int totalQuad = leftLine.Count >= rightLine.Count ? leftLine.Count / rightLine.Count + 1 : 1;
        // Each list holds at least one point, so neither division is by zero. With 7 left and 3
        // right points, totalQuad = 7 / 3 + 1 = 3 and totalTri = 1, so the left side goes first.
        // Equal counts give 2 and 2, and the right side goes first.
        int totalTri = rightLine.Count >= leftLine.Count ? rightLine.Count / leftLine.Count + 1 : 1;

        bool doQuad = totalQuad > totalTri;

        int currentQuad = 0;
        int currentTri = 0;

        while (currentQuad < leftLine.Count - 1 || currentTri < rightLine.Count - 1)
        {
            if (doQuad)
            {
                if (currentQuad < leftLine.Count - 1)
                {
                    // Arguments evaluate left to right, so the first is the old index and the
                    // second the one after it. With currentQuad 0 this uses points 0 and 1, fanned
                    // to the current right point.
                    AddTri(leftLine[currentQuad++], leftLine[currentQuad], rightLine[currentTri], v, n, uv, e);
                }
            }
            else
            {
                if (currentTri < rightLine.Count - 1)
                {
                    AddTri(rightLine[currentTri++], rightLine[currentTri], leftLine[currentQuad], v, n, uv, e);
                }
            }

            // After the first turn the sides just alternate. Once one side has no next point its
            // turns add nothing, so the other side advances every second pass.
            doQuad = !doQuad;
        }
    }

    void AddQuad(Vector3 tl, Vector3 bl, Vector3 tr, Vector3 br, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        v.Add(bl); //index = currentMaxIndex + 0
        v.Add(br); //index = currentMaxIndex + 1
        v.Add(tr); //index = currentMaxIndex + 2
        v.Add(tl); //index = currentMaxIndex + 3

        // Vector3.back is (0, 0, -1), pointing toward a camera that looks along +Z.
        n.Add(Vector3.back); //index = currentMaxIndex + 0
        n.Add(Vector3.back); //index = currentMaxIndex + 1
        n.Add(Vector3.back); //index = currentMaxIndex + 2
        n.Add(Vector3.back); //index = currentMaxIndex + 3

        // Both bounds assume v holds only quads, so v.Count / 4 counts them, 1 for the first. With
        // 10 estimation points and sectionUVs off, the first quad spans u 0.2 to 0.3; with it on,
        // every quad spans 0 to 1.
        var uvOrigin = !sectionUVs ? (float)(v.Count / 4 + 1) / (float)bezierEstimationPoints.Count : 0;
        var uvEnd = !sectionUVs ? (float)(v.Count / 4 + 2) / (float)bezierEstimationPoints.Count : 1f;

        uv.Add(new Vector2(uvOrigin, 0));
        uv.Add(new Vector2(uvEnd, 0));
        uv.Add(new Vector2(uvEnd, 1f));
        uv.Add(new Vector2(uvOrigin, 1));

        int startIndex = v.Count - 4;

        // The triangles 0-1-2 and 0-2-3 share the diagonal from bl to tr.
        e.Add(0 + startIndex); //index = currentMaxIndex + 0 = (v.Count-1) - 3 + 0 = v.count - 4
        e.Add(1 + startIndex); //index = currentMaxIndex + 1
        e.Add(2 + startIndex); //index = currentMaxIndex + 2
        e.Add(0 + startIndex); //index = currentMaxIndex + 0
        e.Add(2 + startIndex); //index = currentMaxIndex + 2
        e.Add(3 + startIndex); //index = currentMaxIndex + 3
    }

    /// <summary>
    /// Counterpart of AddQuad that adds a single triangle, with its normals and UVs
    /// </summary>
    void AddTri(Vector3 tl, Vector3 bl, Vector3 tr, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> e)
    {
        v.Add(bl); //index = currentMaxIndex + 0
        v.Add(tr); //index = currentMaxIndex + 1
        v.Add(tl); //index = currentMaxIndex + 2

        n.Add(Vector3.back);
        n.Add(Vector3.back);
        n.Add(Vector3.back);

        uv.Add(new Vector2(0, 0));

        // v.Count / 3 is integer division and counts triangles. With definition 5, the second
        // triangle ends at u = 2 / 5 = 0.4.
        var uvEnd = !sectionUVs ? (float)(v.Count / 3) / definition : 1f;
        
        uv.Add(new Vector2(uvEnd, 0));
        uv.Add(new Vector2(uvEnd, 1));

        int startIndex = v.Count - 3;

        e.Add(0 + startIndex); //index = currentMaxIndex + 0
        e.Add(1 + startIndex); //index = currentMaxIndex + 1
        e.Add(2 + startIndex); //index = currentMaxIndex + 2
    }

    /// <summary>
    /// returns pixels on a line using Bressenham's Method- allows access to screen - space pixels. Currently may only work on line segments
    /// with postivie X values, since we are using only positive Y values. Issue should be fixed if we extended to negative Y values with math.Abs
    /// </summary>
    public List<Vector2> Bressenham(int x0, int y0, int x1, int y1)
        {

            // Yields a 4-connected run of grid points, inserting a corner on each diagonal step.
            // (0,0) to (4,2) gives (0,0), (1,0), (1,1), (2,1), (3,1), (3,2), (4,2). There is
            // always at least one point, since x0 <= x1 after the swaps.
            List<Vector2> line = new List<Vector2>();

            //store the boolean Steep, which is dependant on whether or not the change in Y between the two points is
            //greater than the change in X between the two points
            bool steep = Mathf.Abs((float)y1 - (float)y0) > Mathf.Abs((float)x1 - (float)x0);

            //Swap X0 and Y0, and X1, Y1 IF the line is Steep, to ensure that while moving through the line from left to right,
            //we do not generate a line that has gaps in it.
            //Larger change in x and thus 
            //greater density is we step by 1 pixel at each iteration
            if (steep)
            {
                // Steep lines are walked along y, so each step moves one unit along the longer
                // axis and leaves no gaps; the point is swapped back when added.
                int temp;
                temp = x0;
                x0 = y0;
                y0 = temp;

                temp = x1;
                x1 = y1;
                y1 = temp;
            }

            //Swap X and Y values if the current line direction is right to left, to ensure that we always work left to right,
            //to allow for matching screen resolution
            if (x0 > x1)
            {
                // After this swap, output starts at the end with the smaller walked coordinate,
                // whichever argument that was.
                int temp;
                temp = x0;
                x0 = x1;
                x1 = temp;

                temp = y0;
                y0 = y1;
                y1 = temp;
            }

            //calculate the delta points- the distance between the two X and two Y points
            int deltaX = x1 - x0;
            //use Mathf.Abs for deltaY so if we are traveling to the bottom left, or top right, the deltaY will still be positive
            int deltaY = Mathf.Abs(y1 - y0);

            //Used to track the error value as we move through the points, initialized as half the delta X
            int error = deltaX / 2;
            //If at this pixel it is below the line, we step up, otherwise we step down
            int yStep = y0 < y1 ? 1 : -1;
            int y = y0;

            //iterate across the x axis points, add a vector to represent every pixel in the line, depending
            //on some arithmetic
            for (int x = x0; x <= x1; x++)
            {
                Vector2 point = !steep ? new Vector2(x, y) : new Vector2(y, x);

                if(line.Count > 0)
                {
                    // When both coordinates changed, the corner with the previous x and the new y
                    // goes in between.
                    if (point.x != line[line.Count - 1].x)
                        if(point.y != line[line.Count - 1].y)
                            line.Add(new Vector2(line[line.Count - 1].x, point.y));
                }

                line.Add(point);


                // error starts at deltaX / 2, so y steps once the accumulated deltaY passes half a
                // cell, rounding to the nearest row.
                error -= deltaY;

                //If the error value is less than the equivalent of 0.5f, we move up (since we round)
                if (error < 0)
                {
                    y += yStep;
                    error += deltaX;
                }
            }

            return line;
        }
    

    /// <summary>
    /// Returns a Vector3 that represents a position on a Bezier spline formed by the four points p0,p1,p2,p3
    /// The input value 't' is dependant on the definition of the Bezier curve
    /// </summary>
    Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // The cubic Bernstein weights sum to 1. t = 0 returns p0 and t = 1 returns p3; t = 0.5
        // weights the four points 0.125, 0.375, 0.375, 0.125. The curve passes only through p0 and
        // p3.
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
