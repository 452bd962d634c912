/*
 * A designer-created asset (via CreateAssetMenu) that holds the sprites, alpha levels and colours
 * GameSlotGUI applies to a slot in its selected, deselected, unavailable and erase states. The
 * asset is shared, so a change here restyles every slot that references it.
 */
using UnityEngine;

[CreateAssetMenu]
public class GameSlotGUIData : ScriptableObject
{
    [Space]
    public Sprite spriteGameTypeCustom;
    public Sprite spriteGameTypeNewGame;

    /// <summary>
    /// The selected and deselected alphas are used for imageBase. GameSlotGUI fades to the
    /// deselected value instantly in Init and tweens between the two on Select and Deselect.
    /// </summary>
    public float baseAlphaSelected = 1;
    public float baseAlphaDeselected = 0.4f;

    [Space]
    public float baseAlphaNotAvailable = 0.3f;

    [Space]
    public Color baseNumberBaseColorSelected = new Color(121, 112, 93, 255);
    public Color baseNumberBaseColorDeselected = new Color(20, 157, 114, 255);

    [Space]
    public Color colorRed = new Color(20, 157, 114, 255);
    public Color colorTitle = new Color(20, 157, 114, 255);
    public Color colorOptionSelected = new Color(20, 157, 114, 255);
    public Color colorOptionDeselected = new Color(20, 157, 114, 255);
    public Color colorOptionUnavailable = new Color(20, 157, 114, 255);

    [Space]
    public Color golemColorSelected = new Color(0, 208, 144, 255);
    public Color forestColorSelected = new Color(172, 181, 65, 255);
    public Color desertColorSelected = new Color(255, 109, 77, 255);
    public Color teslaColorSelected = new Color(167, 158, 191, 255);

    [Space]
    public Color golemColorDeselected = new Color(0, 208, 144, 255);
    public Color forestColorDeselected = new Color(172, 181, 65, 255);
    public Color desertColorDeselected = new Color(255, 109, 77, 255);
    public Color teslaColorDeselected = new Color(167, 158, 191, 255);
}
