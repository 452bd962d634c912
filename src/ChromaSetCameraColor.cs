/*
 * Writes _mColor to the background of this object's camera every frame, doing nothing when there
 * is no camera.
 */
using UnityEngine;

public class ChromaSetCameraColor : MonoBehaviour
{
    public Color _mColor = Color.black;

    void Update()
    {
        Camera lCamera = GetComponent<Camera>();

        if(lCamera)
        {
            lCamera.backgroundColor = _mColor;
        }
    }
}
