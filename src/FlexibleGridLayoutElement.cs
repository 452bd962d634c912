/*
 * Holds a RectTransform with border and offset values and derives a content width that tells how
 * many grid cells of a given width the element spans.
 */
using System;
using UnityEngine;

[Serializable]
public class FlexibleGridLayoutElement
{
    public Vector4 border;
    public Vector4 extraOffset;
    public Vector2 pivot = Vector2.one * 0.5f;

    private float m_Width;
    public float Width { get { return m_Width; } }

    private RectTransform m_RectTransform;

    public void Init(RectTransform transform, Vector4 b, Vector4 e, Vector2 p)
    {
        m_RectTransform = transform;
        border = b;
        extraOffset = e;

        if (m_RectTransform)
        {
            m_RectTransform.anchorMin = Vector2.one + Vector2.left;
            m_RectTransform.anchorMax = Vector2.one + Vector2.left;
            m_RectTransform.pivot = p;

            m_Width = m_RectTransform.sizeDelta.x;
        }

        // A 200-wide rect with borders of 10 and 10 and offsets of 5 and 5 ends at 200 - 20 + 10 =
        // 190.
        m_Width += -(border.x + border.z) + (extraOffset.x + extraOffset.z);
    }

    public int CellRatio(float preferredWidth)
    {
        // Rounds up, so 190 or 200 over 100 spans 2 cells, and 201 spans 3.
        return Mathf.CeilToInt(m_Width / preferredWidth);
    }
}
