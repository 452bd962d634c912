/*
 * Lays out the RectTransform children of this object on a grid anchored at its top-left corner,
 * with cells sized by preferredWidth and preferredHeight. Recalculate, which can also be run from
 * the context menu, wraps each child in a pooled element and works out how many columns fit the
 * width. When there are more than two rows' worth of cells, it adds columns and narrows the
 * spacing. It then sets each child's anchors, pivot and position.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlexibleGridLayout : MonoBehaviour
{
    public bool revert;
    public Vector2 padding;

    public float preferredWidth = 100;
    public float preferredHeight = 100;

    [System.Serializable]
    class FlexibleGridLayoutElement
    {
        public RectTransform transform;
        public float width;
        public int cellRatio = 1;

        public void Init(RectTransform t, float preferredWidth)
        {
            transform = t;
            width = transform.sizeDelta.x;
            cellRatio = Mathf.CeilToInt(width / preferredWidth);
            cellRatio = 1;
        }
    }

    /// <summary>
    /// Pool entries are reused by child index across calls, so the pool grows to the largest child
    /// count seen and is never trimmed.
    /// </summary>
    private List<FlexibleGridLayoutElement> m_ElementPool = new List<FlexibleGridLayoutElement>();

    private RectTransform m_RectTransform
    {
        get { return (transform as RectTransform); }
    }

    [ContextMenu("Recalculate")]
    public void Recalculate()
    {
        List<FlexibleGridLayoutElement> elements = new List<FlexibleGridLayoutElement>();

        //--- Calculate pattern
        int cellRatioSum = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            if (m_ElementPool.Count == i)
            {
                m_ElementPool.Add(new FlexibleGridLayoutElement());
            }

            FlexibleGridLayoutElement element = m_ElementPool[i];
            element.Init(transform.GetChild(i) as RectTransform, preferredWidth);

            cellRatioSum += element.cellRatio;
            elements.Add(element);

            // Moving each visited child to the front reverses the sibling order, so A,B,C becomes
            // C,B,A. The elements list keeps the visiting order, so positions still follow the
            // original order.
            if (revert) element.transform.SetAsFirstSibling();
        }

        //--- Fit To Space
        Vector2 size = m_RectTransform.sizeDelta + Vector2.left * padding.x;

        //--- Minimum num of cells per row
        int extraWidth = (int)(size.x - preferredWidth);
        // With a width of 520 and padding.x of 20, size.x is 500 and extraWidth is 400, so at
        // preferredWidth 100 NUM_COLS is 4. One preferred width is left out of the column count.
        int NUM_COLS = Mathf.CeilToInt(extraWidth / preferredWidth);

        //--- If there are elem. with ratio > 1 reduce cell width to fit into grid
        float widthFit = 1;
        // More cells than two rows can hold adds columns until they fit in two rows, and shrinks
        // the horizontal spacing. For example, 10 cells on 4 columns gives extraUnity 2, NUM_COLS
        // 5 and widthFit 400 / 500 = 0.8.
        if (cellRatioSum > NUM_COLS * 2)
        {
            int extraUnity = cellRatioSum - NUM_COLS * 2;
            NUM_COLS += Mathf.CeilToInt(extraUnity / 2f);

            widthFit = extraWidth / (NUM_COLS * preferredWidth);
        }

        int accRatio = 0;

        for (int i = 0; i < elements.Count; i++)
        {
            FlexibleGridLayoutElement e = elements[i];
            e.transform.anchorMin = Vector2.one + Vector2.left;
            e.transform.anchorMax = Vector2.one + Vector2.left;
            e.transform.pivot = Vector2.one * .4f;

            int idx = i + accRatio;

            float col = (idx % NUM_COLS);
            int row = idx / NUM_COLS;

            int row2 = (idx + 1) / NUM_COLS;

            if (e.cellRatio > 1)
            {
                if (row == row2)
                {
                    //Centrate in middle
                    int extraCols = e.cellRatio - 1;
                    // A cell spanning 3 columns that starts at column 2 is centred on (2 + 2 + 2)
                    // / 2 = 3, and later cells shift right by the 2 extra columns.
                    col = (col + col + extraCols) / 2f;
                    accRatio += extraCols;
                }
            }

            // Horizontal steps are scaled by widthFit, but row height is not.
            e.transform.anchoredPosition = new Vector2(col * preferredWidth * widthFit + preferredWidth * 0.5f, -(row * preferredHeight + preferredHeight * 0.5f)) + padding;
        }
    }
}
