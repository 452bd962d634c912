/*
 * Holds a bird reference; its visibility callback is empty.
 */
using UnityEngine;

public class BirdRenderer : MonoBehaviour 
{
    public BirdBehaviour bird;

    private void OnBecameVisible()
    {
    }
}
