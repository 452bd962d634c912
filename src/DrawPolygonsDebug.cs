/*
 * Shared static map from polygon vertex arrays to colours. Keys compare by array reference, and
 * Update enumerates them every frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class DrawPolygonsDebug : MonoBehaviour {

    public static Dictionary<Vector2[], Color> polygonsToDraw = new Dictionary<Vector2[], Color>();

    void Update () {
        if (polygonsToDraw == null) {
            return;
        }
        foreach (var polygon in polygonsToDraw.Keys) {
        }
	}
}
