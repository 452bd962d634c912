/*
 * Picks the menu logo term: the wanderer term when that DLC is found and valid, otherwise the
 * normal term. It also falls back to the normal term if an Image target ends up with no sprite,
 * then sizes any Image target to its sprite.
 */
using EvsaLin.Platforms;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuLogoSequence : MonoBehaviour {
	[TermsPopup("")]public string normalKey;
	[TermsPopup("")]public string wandererKey;
	[SerializeField]private Localize _localize;
	const string _wandererDLCName = "wanderer_dlc";

	void Start() {
		var dlc = Platform.DLC.GetByName(_wandererDLCName.ToUpper());
		var installed = dlc != null && dlc.IsValid;

		if (installed) {
			_localize.SetTerm(wandererKey);
		}

		var image = _localize.mTarget as Image;
		if (!installed || (image != null && image.sprite == null)) {
			_localize.SetTerm(normalKey);
		}

		if (image != null) {
			image.SetNativeSize();
		}
	}
}
