/*
 * Asset holding a decoration's sprite, I2 term keys for its name and description, and whether its
 * value is a percentage.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Scriptables/GUI/Decoration GUI Data")]
public class DecorationGUIData : ScriptableObject
{
	public Sprite sprite;

	[TermsPopup("")]
	public string I2KeyName;

	[FormerlySerializedAs("I2Key"), TermsPopup("")]
	public string I2KeyDescription;

	[Space]
	public bool isPercentage;
}
