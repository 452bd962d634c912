/*
 * On Start, moves the listed canvas objects from the scene into the GUI's Panels container, and
 * destroys them when this object is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScenePanelPlacer : MonoBehaviour
{
    public List<GameObject> canvasObjects;
    // Start is called before the first frame update
    private void Start()
    {
        for (int i = 0; i < canvasObjects.Count; i++)
        {
            GameObject go = canvasObjects[i];
            go.transform.SetParent(GUIManager.Instance.content.Find("Panels"), false);
            RectTransform rt = go.GetRectTransform();

            // Stretches each object to fill the container, then runs Init on every Panel inside
            // it.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = Vector2.zero;

            Panel[] panels = go.GetComponentsInChildren<Panel>();
            foreach (var panel in panels)
            {
                panel.Init();
            }
        }
    }

    private void OnDestroy()
    {
        // After reparenting they are no longer children of this object, so they have to be
        // destroyed explicitly.
        for (int i = 0; i < canvasObjects.Count; i++)
        {
            Destroy(canvasObjects[i]);
        }
    }
}
