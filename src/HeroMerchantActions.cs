using InControl;

/// <summary>
/// The hero's controls. Each action is named after its field, the name that button prompts and
/// GetPlayerActionByName use. A new set holds the default keyboard and pad bindings; the options
/// store the player's own through Save and Load.
/// </summary>
public class HeroMerchantActions : PlayerActionSet
{
	public PlayerAction LeftStickLeft;
	public PlayerAction LeftStickRight;
	public PlayerAction LeftStickUp;
	public PlayerAction LeftStickDown;
	public PlayerTwoAxisAction LeftStick;

	public PlayerAction Action1;
	public PlayerAction Action2;
	public PlayerAction Action3;
	public PlayerAction Action4;
	public PlayerAction LeftBumper;
	public PlayerAction RightBumper;
	public PlayerAction LeftTrigger;
	public PlayerAction RightTrigger;
	public PlayerAction ButtonSelect;

	public HeroMerchantActions()
	{
		LeftStickLeft = CreatePlayerAction("LeftStickLeft");
		LeftStickRight = CreatePlayerAction("LeftStickRight");
		LeftStickUp = CreatePlayerAction("LeftStickUp");
		LeftStickDown = CreatePlayerAction("LeftStickDown");
		LeftStick = CreateTwoAxisPlayerAction(LeftStickLeft, LeftStickRight, LeftStickDown, LeftStickUp);

		Action1 = CreatePlayerAction("Action1");
		Action2 = CreatePlayerAction("Action2");
		Action3 = CreatePlayerAction("Action3");
		Action4 = CreatePlayerAction("Action4");
		LeftBumper = CreatePlayerAction("LeftBumper");
		RightBumper = CreatePlayerAction("RightBumper");
		LeftTrigger = CreatePlayerAction("LeftTrigger");
		RightTrigger = CreatePlayerAction("RightTrigger");
		ButtonSelect = CreatePlayerAction("ButtonSelect");

		LeftStickLeft.AddDefaultBinding(Key.A);
		LeftStickLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
		LeftStickLeft.AddDefaultBinding(InputControlType.DPadLeft);
		LeftStickRight.AddDefaultBinding(Key.D);
		LeftStickRight.AddDefaultBinding(InputControlType.LeftStickRight);
		LeftStickRight.AddDefaultBinding(InputControlType.DPadRight);
		LeftStickUp.AddDefaultBinding(Key.W);
		LeftStickUp.AddDefaultBinding(InputControlType.LeftStickUp);
		LeftStickUp.AddDefaultBinding(InputControlType.DPadUp);
		LeftStickDown.AddDefaultBinding(Key.S);
		LeftStickDown.AddDefaultBinding(InputControlType.LeftStickDown);
		LeftStickDown.AddDefaultBinding(InputControlType.DPadDown);

		Action1.AddDefaultBinding(Key.Space);
		Action1.AddDefaultBinding(InputControlType.Action1);
		Action2.AddDefaultBinding(Key.L);
		Action2.AddDefaultBinding(InputControlType.Action2);
		Action3.AddDefaultBinding(Key.J);
		Action3.AddDefaultBinding(InputControlType.Action3);
		Action4.AddDefaultBinding(Key.K);
		Action4.AddDefaultBinding(InputControlType.Action4);
		LeftBumper.AddDefaultBinding(Key.Q);
		LeftBumper.AddDefaultBinding(InputControlType.LeftBumper);
		RightBumper.AddDefaultBinding(Key.E);
		RightBumper.AddDefaultBinding(InputControlType.RightBumper);
		LeftTrigger.AddDefaultBinding(Key.Z);
		LeftTrigger.AddDefaultBinding(InputControlType.LeftTrigger);
		RightTrigger.AddDefaultBinding(Key.X);
		RightTrigger.AddDefaultBinding(InputControlType.RightTrigger);
		ButtonSelect.AddDefaultBinding(Key.Tab);
		ButtonSelect.AddDefaultBinding(InputControlType.Select);
	}
}
