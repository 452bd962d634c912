/*
 * Has only empty Start and Update methods, so it does nothing at runtime.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

public class ItemDetailsPanel : MonoBehaviour
{

    void Start()
    {
        
    }

    void Update()
    {

    }

}
