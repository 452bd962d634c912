using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
#pragma warning disable 618

/// <summary>
/// Start and Update are empty, so this component does nothing at runtime.
/// </summary>
public class NPCSlot : MonoBehaviour {
    void Start () {
        
    }
    
    // Update is called once per frame
    void Update () {
        
    }
}
