/*
 * An inventory panel that hosts a staff sub-panel and a shop sub-panel. The animator bool
 * "EnchantmentOpen" records which one is showing, with true meaning the shop. The triggers switch
 * between them: right goes from staff to shop, left from shop to staff. B in the shop returns to
 * the staff side. Most other input handlers first hide the tooltip of whichever sub-panel the bool
 * marks, then defer to the base panel. Awake builds one static locked-item material shared by
 * every instance.
 */
using UnityEngine;

public class TownBoardPanel : InventoryPanel
{
	public static Material materialLocked;

    [Header("Town Board")]
	public Color          colorLocked;
	[Header("References")]
    public TownBoardStaffPanel  staffPanel;
    public TownBoardShopPanel   shopPanel;

	protected override void Awake() {
		base.Awake ();
		// The static material is replaced on each Awake, so the colorLocked of the last instance
		// to wake applies to all users. The shader is looked up by name.
		materialLocked = new Material(Shader.Find("Sprites/Diffuse Flash"));
		materialLocked.SetColor("_Color", colorLocked);
		materialLocked.SetFloat("_FlashAmount", 1);
	}

	public override void Enable()
	{
		base.Enable();
		receiveInput = true;
		HUDManager.Instance.HideAllHUDSExceptMoney();
	}

	public override void Disable()
	{
		base.Disable();
		receiveInput = false;
		// Closing restores the HUDs, disables both sub-panels and resets the animator bool to
		// false.
		HUDManager.Instance.ShowAll(false);
		staffPanel.Disable();
		shopPanel.Disable();
		animator.SetBool("EnchantmentOpen", false);
    }
	/// <summary>
	/// Only the shop is enabled here; the staff panel's state is left as it is.
	/// </summary>
	public void EnableShop()
	{
		animator.SetBool ("EnchantmentOpen", true);
		shopPanel.Enable();
	}

	public void EnableStaff()
	{
		animator.SetBool ("EnchantmentOpen", false);
		staffPanel.Enable();
	}

	public override bool OnRightTriggerChange(float lastValue) {
		// Acts only when the base accepts the input and lastValue is exactly 0. It returns true
		// even when the staff panel is not active and no switch happens.
		if (base.OnRightTriggerChange (lastValue) && lastValue == 0f) {
			if (staffPanel.gameObject.activeInHierarchy) {
				staffPanel.Disable ();
				shopPanel.Enable ();
				animator.SetBool ("EnchantmentOpen", true);
			}
			return true;
		}
		return false;
	}

	public override bool OnLeftTriggerChange(float lastValue) {
		// Mirror of the right trigger: this switches from shop back to staff.
		if (base.OnLeftTriggerChange (lastValue) && lastValue == 0f) {
			if (shopPanel.gameObject.activeInHierarchy) {
				staffPanel.Enable ();
				shopPanel.Disable ();
				animator.SetBool ("EnchantmentOpen", false);
			}
			return true;
		}
		return false;
	}

	public override bool OnBButtonPressed()
	{
		bool open = animator.GetBool ("EnchantmentOpen");
		// On the staff side, the base handler runs only if the staff panel accepts B. On the shop
		// side, an accepted B with the shop active switches back to staff. Anything else returns
		// false.
		if (!open && staffPanel.OnBPressed ()) {
			return base.OnBButtonPressed ();
		} else if (open && shopPanel.OnBPressed () && shopPanel.gameObject.activeInHierarchy) {
			staffPanel.Enable ();
			shopPanel.Disable ();
			animator.SetBool ("EnchantmentOpen", false);
			return true;
		}
		return false;
	}

	#region TooltipChanged
	/// <summary>
	/// The animator bool picks which sub-panel's tooltip to hide before the base handles the input.
	/// The handlers down to OnDPadChange repeat this pattern.
	/// </summary>
	public override bool OnXButtonPressed() {
		bool shopShowing = animator.GetBool("EnchantmentOpen");
		if (shopShowing) {
			shopPanel.DisableTooltip();
		} else {
			if (!shopShowing) {
				staffPanel.DisableTooltip();
			}
		}
		return base.OnXButtonPressed ();
	}
	public override bool OnLeftBumperButtonPressed() {
		bool shopShowing = animator.GetBool("EnchantmentOpen");
		if (shopShowing) {
			shopPanel.DisableTooltip();
		} else {
			if (!shopShowing) {
				staffPanel.DisableTooltip();
			}
		}
		return base.OnLeftBumperButtonPressed ();
	}
	public override bool OnRightBumperButtonPressed() {
		bool shopShowing = animator.GetBool("EnchantmentOpen");
		if (shopShowing) {
			shopPanel.DisableTooltip();
		} else {
			if (!shopShowing) {
				staffPanel.DisableTooltip();
			}
		}
		return base.OnRightBumperButtonPressed ();
	}
	public override bool OnStartButtonPressed() {
		bool shopShowing = animator.GetBool("EnchantmentOpen");
		if (shopShowing) {
			shopPanel.DisableTooltip();
		} else {
			if (!shopShowing) {
				staffPanel.DisableTooltip();
			}
		}
		return base.OnStartButtonPressed ();
	}
	/// <summary>
	/// Deselecting a slot also hides the tooltip of the sub-panel that is showing.
	/// </summary>
	protected override void OnInventorySlotDeselected(InventorySlotGUI obj) {
		bool shopShowing = animator.GetBool("EnchantmentOpen");
		if (shopShowing) {
			shopPanel.DisableTooltip();
		} else {
			if (!shopShowing) {
				staffPanel.DisableTooltip();
			}
		}
		base.OnInventorySlotDeselected (obj);
	}
	public override bool OnRightStickPressed(Vector2 lastValue) {
		bool shopShowing = animator.GetBool("EnchantmentOpen");
		if (shopShowing) {
			shopPanel.DisableTooltip();
		} else {
			if (!shopShowing) {
				staffPanel.DisableTooltip();
			}
		}
		return base.OnRightStickPressed (lastValue);
	}
	public override bool OnYButtonPressed() {
		bool shopShowing = animator.GetBool("EnchantmentOpen");
		if (shopShowing) {
			shopPanel.DisableTooltip();
		} else {
			if (!shopShowing) {
				staffPanel.DisableTooltip();
			}
		}
		return base.OnYButtonPressed ();
	}

	public override bool OnLeftStickMove(Vector2 direction) {
		bool shopShowing = animator.GetBool("EnchantmentOpen");
		if (shopShowing) {
			shopPanel.DisableTooltip();
		} else {
			if (!shopShowing) {
				staffPanel.DisableTooltip();
			}
		}
		return base.OnLeftStickMove (direction);
	}

	public override bool OnDPadChange(Vector2 lastValue) {
		bool shopShowing = animator.GetBool("EnchantmentOpen");
		if (shopShowing) {
			shopPanel.DisableTooltip();
		} else {
			if (!shopShowing) {
				staffPanel.DisableTooltip();
			}
		}
		return base.OnDPadChange (lastValue);
	}

	#endregion
		

}
