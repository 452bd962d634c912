/*
 * Debug helper that asks the current PolyNav2D map for a path from start to end and draws it with
 * Debug.DrawLine. It runs from an inspector button, or every frame while checkOnUpdate is set.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Assertions.Must;
using UnityEngine.Diagnostics;

public class PolynavChecker : MonoBehaviour
{
    public Transform start, end;
    public bool checkOnUpdate = false;
    
    /// <summary>
    /// True while a path request is pending, so Update starts no new request until the callback
    /// clears it.
    /// </summary>
    private bool _scheduled = false;

    private void Update()
    {
        if (checkOnUpdate && !_scheduled) Check();
    }

    [Button]
    public void Check()
    {
        _scheduled = true;
        PolyNav2D.current.FindPath(start.position, end.position, (path) =>
        {
            _scheduled = false;
            if ((path == null) || (path.Length == 0))
                Debug.Log("PolynavChecker.Check() - No path found");
            
            if (path == null) return;
            
            Vector2 origin = path[0];
            for (int i = 1; i < path.Length; i++)
            {
                // Lines last one frame when the check repeats every frame, and ten seconds for a
                // single check.
                Debug.DrawLine(origin, path[i], Color.black, checkOnUpdate ? Time.deltaTime : 10);
                origin = path[i];
            }
        });
    }
}
