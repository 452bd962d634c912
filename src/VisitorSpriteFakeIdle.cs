/*
 * Component with empty Start and Update methods that adds no behaviour.
 */
using UnityEngine;

public class VisitorSpriteFakeIdle : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
