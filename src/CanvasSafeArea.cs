/*
 * Keeps a static registry of live instances and announces each one on Awake, so other code can
 * resize them through UpdateMargin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CanvasSafeArea: MonoBehaviour
{
    public static List<CanvasSafeArea> safeAreas = new List<CanvasSafeArea>();
    public static event Action<CanvasSafeArea> OnCanvasSafeAreaAdded;
    RectTransform content;

    void Awake()
    {
        content = transform as RectTransform;
        // Entries stay until OnDestroy removes them.
        safeAreas.Add(this);

        OnCanvasSafeAreaAdded?.Invoke(this);
    }

    private void OnDestroy()
    {
        safeAreas.Remove(this);
    }

    public void UpdateMargin(float margin)
    {
        Rect area = gameObject.GetRectTransform().rect;
        // The margin acts as a fraction of the rect, so 0.9 on a 1000-wide rect gives sizeDelta.x
        // of -100.
        content.sizeDelta = new Vector2((margin - 1) * area.width, (margin - 1) * area.height);
    }
}
