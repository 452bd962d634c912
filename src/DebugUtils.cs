/*
 * Draws a cross of three Debug.DrawLine segments centred on position along world x, y and z. Each
 * segment is size long, so size 2 at the origin spans -1 to +1 on each axis. The lines show in the
 * Scene view, or in the Game view when gizmos are on.
 */
using UnityEngine;

public class DebugUtils
{
    public static void DrawCross(Vector3 position, float size, Color color, float duration = -1.0f)
    {
        Vector3 horizontalLineStart = new Vector3(position.x + size * 0.5f, position.y, position.z);
        Vector3 horizontalLineEnd = new Vector3(position.x - size * 0.5f, position.y, position.z);
        Debug.DrawLine(horizontalLineStart, horizontalLineEnd, color, duration);

        Vector3 verticalLineStart = new Vector3(position.x, position.y + size * 0.5f, position.z);
        Vector3 verticalLineEnd = new Vector3(position.x, position.y - size * 0.5f, position.z);
        Debug.DrawLine(verticalLineStart, verticalLineEnd, color, duration);

        Vector3 forwardLineStart = new Vector3(position.x, position.y, position.z + size * 0.5f);
        Vector3 forwardLineEnd = new Vector3(position.x, position.y, position.z - size * 0.5f);
        Debug.DrawLine(forwardLineStart, forwardLineEnd, color, duration);
    }
}
