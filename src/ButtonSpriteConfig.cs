/*
 * Plain data for one world-space button prompt: sprite, outline and text targets, the InControl
 * control and action name, and a GUI-or-Player action-set tag.
 */
using InControl;
using UnityEngine;

public class ButtonSpriteConfig
{
    #region Auxiliary types

    public enum TargetPlayerActionSet
    {
        GUI,
        Player
    }

    #endregion Auxiliary types

    public SpriteRenderer targetSprite;
    public SpriteRenderer targetOutlineSprite;
    public TextMesh targetText;
    public InControl.InputControlType button;
    public string actionName;
    public TargetPlayerActionSet target;
}
