/*
 * Snaps transforms to a pixel grid whose spacing is 1/pixelsToUnits world units. For a Renderer,
 * the bounds minimum is aligned relative to an anchor, by default the world point of the camera
 * viewport's lower-left corner. For a Camera, its own position is aligned to the world origin.
 * Setters assign a position, ask the getter for its snapped version, and apply it unless the
 * getter returned invalidPosition.
 */
using UnityEngine;

public class PixelGridUtilities {

    /// <summary>
    /// Sentinel with infinite components, returned when no position can be computed and compared
    /// with Equals in SetPositionPP.
    /// </summary>
    public static Vector3 invalidPosition = new Vector3(Mathf.Infinity, Mathf.Infinity, Mathf.Infinity);

    /// <summary>
    /// Tolerance below which a remainder counts as already on the grid.
    /// </summary>
    private const float epsilon = 0.00001f;

    #region PIXEL PERFECT POSITION GETTER

    /// <summary>
    /// Resolves the camera to an anchor point, falling back to Camera.main.
    /// </summary>
    public static Vector3 GetPositionPP (Transform t, Camera relativeToCamera = null, float pixelsToUnits = 100f) {
        return GetPositionPP (t, GetAnchorPositionFromCamera(relativeToCamera), pixelsToUnits);
    }

    public static Vector3 GetPositionPP(Transform t, Vector3 anchorPosition, float pixelsToUnits = 100f) {
        if (t == null) {
            Debug.Log ("Transform is null when trying to get pixel perfect position. Returning invalidPosition.");
            return invalidPosition;
        }

        // A Renderer takes priority over a Camera when both are present; an object with neither
        // yields invalidPosition.
        Renderer r = t.GetComponent<Renderer>();
        if (r != null) {
            return GetPositionPP_Renderer(t, r, anchorPosition, pixelsToUnits);
        }

        Camera c = t.GetComponent<Camera>();
        if (c != null) {
            return GetPositionPP_Camera(t, anchorPosition, pixelsToUnits);
        }

        return invalidPosition;
    }

    #endregion

    #region PIXEL PERFECT POSITION GETTER - HELPERS

    private static Vector3 GetPositionPP_Renderer(Transform t, Renderer renderer, Vector3 anchorPosition, float pixelsToUnits = 100f) {
        var gridSpacing = 1f / pixelsToUnits;
        // Example at 100 pixels per unit: spacing is 0.01, and a bounds.min.x 1.237 past the
        // anchor gives a remainder of about 0.007.
        var offset = renderer.bounds.min - anchorPosition;

        var newOffset = new Vector3 (offset.x % gridSpacing, offset.y % gridSpacing, 0);

        return GetPositionPP_Offset (t, newOffset, gridSpacing);
    }

    private static Vector3 GetPositionPP_Camera(Transform t, Vector3 anchorPosition, float pixelsToUnits = 100f) {
        var gridSpacing = 1f / pixelsToUnits;
        // C# % keeps the dividend's sign, so -1.237 gives -0.007; z is set to 0 so depth never
        // changes.
        Vector3 offset = new Vector3 (t.position.x % gridSpacing, t.position.y % gridSpacing, 0);

        return GetPositionPP_Offset (t, offset, gridSpacing);
    }

    private static Vector3 GetPositionPP_Offset(Transform t, Vector3 offset, float gridSpacing) {
        // Returns the position unchanged only when both the x and y remainders lie within epsilon
        // of 0 or of a whole spacing.
        if (gridSpacing - Mathf.Abs (offset.x) < epsilon || Mathf.Abs (offset.x) < epsilon) {
            if (gridSpacing - Mathf.Abs (offset.y) < epsilon || Mathf.Abs (offset.y) < epsilon) {
                return t.position;
            }
        }

        //Round to nearest pixel.
        if (Mathf.Abs(offset.x) > gridSpacing * 0.5f) {
            // A remainder over half a spacing moves to the neighbouring grid line: 0.007 becomes
            // -0.003, and subtracting it shifts the position by +0.003 so the edge lands on 1.240.
            offset.x += Mathf.Sign(offset.x) * -1f * gridSpacing;
        }

        if (Mathf.Abs(offset.y) > gridSpacing * 0.5f) {
            offset.y += Mathf.Sign(offset.y) * -1f * gridSpacing;
        }

        // A remainder at or below half a spacing is subtracted directly; for example, 0.003 moves
        // the position by -0.003.
        return t.position - offset;
    }

    #endregion

    #region PIXEL PERFECT POSITION FIXERS

    public static void MakePositionPP (Transform t, Camera relativeToCamera = null, float pixelsToUnits = 100f) {
        SetPositionPP (t, t.position, relativeToCamera, pixelsToUnits);
    }

    public static void MakePositionPP(Transform t, Vector3 anchorPosition, float pixelsToUnits = 100f) {
        SetPositionPP (t, t.position, anchorPosition, pixelsToUnits);
    }

    public static void SetPositionPP (Transform t, Vector3 position, Camera relativeToCamera = null, float pixelsToUnits = 100f) {
        SetPositionPP (t, position, GetAnchorPositionFromCamera(relativeToCamera), pixelsToUnits);
    }

    public static void SetPositionPP (Transform t, Vector3 position, Vector3 anchorPosition, float pixelsToUnits = 100f) {
        if (t == null) {
            Debug.Log ("Transform is null when trying to set pixel perfect position");
            return;
        }

        // Assigned first because the getter reads the current position and the renderer bounds it
        // produces.
        t.position = position;

        var newPosition = GetPositionPP (t, anchorPosition, pixelsToUnits);
        // When no snap is possible, the transform keeps the unsnapped position just assigned.
        if (!newPosition.Equals(invalidPosition)) {
            t.position = newPosition;
        }
    }

    public static void FixChildrenPositionPP (Transform t,
        Camera relativeToCamera = null,
        bool includeInactive = false, float pixelsToUnits = 100f) {
        if (t == null) {
            Debug.Log ("Transform is null when trying to set children's pixel perfect position");
            return;
        }

        // GetComponentsInChildren includes t's own renderer, and each renderer is snapped on its
        // own through MakePositionPP.
        foreach (var r in t.GetComponentsInChildren<Renderer>(includeInactive)) {
            PixelGridUtilities.MakePositionPP(r.transform, relativeToCamera, pixelsToUnits);
        }
    }

    private static Vector3 GetAnchorPositionFromCamera (Camera camera) {
        if (camera == null) {
            // Falls back to Camera.main; without it, the error is logged and invalidPosition is
            // used as the anchor.
            camera = Camera.main;

            if (camera == null) {
                Debug.LogError("No camera parameter given and main camera could not be found. " +
                    "Can't get pixel-perfect position. Returning invalidPosition.");

                return invalidPosition;
            }
        }

        // World point of the viewport's lower-left corner, the origin the renderer grid is
        // measured from.
        return camera.ViewportToWorldPoint(Vector3.zero);
    }

    #endregion
}
