/*
 * Wraps a UnityEngine.Bounds and exposes its extents as Vector2 values with z dropped. The
 * Transform constructor grows one box around the world bounds of the SpriteRenderers found by
 * GetComponentsInChildren.
 */
using UnityEngine;
using System;

[Serializable]
public class BoundingBox2D {
    // ----------------------------------
    #region Members
    private Bounds bounds;
    #endregion
    // ----------------------------------
    #region Constructors
    public BoundingBox2D() {
    }
    public BoundingBox2D(Bounds bounds) {
        this.bounds = bounds;
    }
    /// <summary>
    /// The first renderer seeds the box even without a sprite; later ones are added only if they
    /// have a sprite. With no renderers, bounds keeps its default of zero size at the origin.
    /// </summary>
    public BoundingBox2D(Transform parent) {
        bool first = true;
        foreach (SpriteRenderer spr in parent.GetComponentsInChildren<SpriteRenderer>()) {
            if (first) {
                bounds = new Bounds(spr.bounds.center, spr.bounds.size);
                first = false;
            } else {
                if (spr.sprite != null) {
                    bounds.Encapsulate(spr.bounds);
                }
            }
        }
    }
    #endregion
    // ----------------------------------
    #region Getters & Setters
    public Vector2 Min {
        get {
            return bounds.min;
        }
    }
    public Vector2 Max {
        get {
            return bounds.max;
        }
    }
    public Vector2 Center {
        get {
            return GetCenter();
        }
    }
    public Vector2 Size {
        get {
            return GetSize();
        }
    }
    #endregion
    // ----------------------------------
    #region Public Methods
    public Vector2 GetMin() {
        return this.bounds.min;
    }
    public Vector2 GetMax() {
        return this.bounds.max;
    }
    public Vector2 GetCenter() {
        return this.bounds.center;
    }
    public Vector2 GetSize() {
        return this.bounds.size;
    }
    /// <summary>
    /// The point is tested with z set to 0 against the full 3D bounds, so it matches only when the
    /// box's z range includes 0.
    /// </summary>
    public bool Contains(Vector2 point) {
        return bounds.Contains(point);
    }
    #endregion
}
