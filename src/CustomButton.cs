/*
 * A MonoBehaviour whose empty Start and Update callbacks add no behavior.
 */
using EvsaLin;
using EvsaLin.Languages.I2;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomButton : MonoBehaviour

{
    void Start()
    {

    }

    void Update()
    {

    }
}
