/*
 * A ScriptableObject asset holding the preview, localized text keys and counts for one town board
 * shop entry. SetInfo copies them into the UI elements it is given.
 */
using EvsaLin.Languages.I2;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "Scriptables/GUI/TownboardShopData")]
public class TownBoardShopData : ScriptableObject {
	public Sprite spritePreview;
	[Space]
	public int chestCount;
	public int showcaseCount;
	[Space]
	[TermsPopup]
	public string titleLocKey;
	[TermsPopup]
	public string descriptionLocKey;
	[TermsPopup]
	public string cannotUnlockKey;
	[Space]
    public Vector2 scaleMod = Vector2.one;

	public void SetInfo(Image preview, Text title, Text description, Text showcases, Text chests)
	{
		preview.sprite = spritePreview;
		preview.SetNativeSize();
		title.text = Localization.Get(titleLocKey);
		description.text = Localization.Get(descriptionLocKey);
		// Counts of zero or less show empty text. Format "0." prints a whole number, so 3 becomes
		// "3".
		chests.text = chestCount <= 0 ? string.Empty : chestCount.ToString("0.");
		showcases.text = showcaseCount <= 0 ? string.Empty : showcaseCount.ToString("0.");
		// The scale is applied after SetNativeSize, so it multiplies the sprite's native size.
		preview.transform.localScale = scaleMod;
    }
}
