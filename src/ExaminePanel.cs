/*
 * Shows an item panel that, once a key press is handled, hands input back to the panel stored in
 * origin and hides itself.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ExaminePanel : Panel {
	public Image imageItem;
	public Text labelItemName;
	public Text labelItemDescription;
	private Panel origin;

	public ExaminePanel () {
	}

	public override void Enable() {
		base.Enable();
		gameObject.SetActive(true);
		// EnableInput runs 0.1 seconds later through DOTween, not at once.
		DOVirtual.DelayedCall(0.1f, EnableInput);
	}

	public override void Disable() {
		base.Disable();
		gameObject.SetActive(false);
	}

	public override bool OnAnyKeyPressed() {
		if (base.OnAnyKeyPressed()) {
			GUIManager.Instance.currentInventory = origin;
			// Flags that the active panel changed during this input.
			GUIManager.Instance.panelChangedDuringInput = true;
			origin.receiveInput = true;
			origin = null;
			Disable();
			return true;
		}
		return false;
	}
}
