/*
 * Serializable data for one UI button prompt: an Image and Text to update, the InControl control
 * and action name, and a GUI-or-Player action-set tag.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ButtonSwitchConfig
{
    #region Auxiliary types

    public enum TargetPlayerActionSet
    {
        GUI,
        Player
    }

    #endregion Auxiliary types

    public Image targetImage;
    public Text targetText;
    public InControl.InputControlType button;
    public string actionName;
    public TargetPlayerActionSet target;
}
