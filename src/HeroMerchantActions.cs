using InControl;

/// <summary>
/// The hero's controls: the shared pad layout (Action2 on L), the D-pad on the left stick's
/// actions, and Select. Each action is named after its field, the name that button prompts and
/// GetPlayerActionByName use. A new set holds the default keyboard and pad bindings; the options
/// store the player's own through Save and Load.
/// </summary>
public class HeroMerchantActions : PadActionSet
{
	public PlayerAction ButtonSelect;

	public HeroMerchantActions() : base(Key.L)
	{
		ButtonSelect = CreatePlayerAction("ButtonSelect");

		LeftStickLeft.AddDefaultBinding(InputControlType.DPadLeft);
		LeftStickRight.AddDefaultBinding(InputControlType.DPadRight);
		LeftStickUp.AddDefaultBinding(InputControlType.DPadUp);
		LeftStickDown.AddDefaultBinding(InputControlType.DPadDown);
		ButtonSelect.AddDefaultBinding(Key.Tab);
		ButtonSelect.AddDefaultBinding(InputControlType.Select);
	}
}
