using InControl;

/// <summary>
/// The menus' controls. Each action is named after its field, the name that button prompts and
/// GetPlayerActionByName use. A new set holds the default keyboard and pad bindings; the options
/// store the player's own through Save and Load.
/// </summary>
public class GUIActions : PlayerActionSet
{
	public PlayerAction Submit;
	public PlayerAction Action1;
	public PlayerAction Action2;
	public PlayerAction Action3;
	public PlayerAction Action4;
	public PlayerAction LeftBumper;
	public PlayerAction RightBumper;
	public PlayerAction LeftTrigger;
	public PlayerAction RightTrigger;
	public PlayerAction ButtonStart;
	public PlayerAction ButtonLeftStick;

	public PlayerAction LeftStickLeft;
	public PlayerAction LeftStickRight;
	public PlayerAction LeftStickUp;
	public PlayerAction LeftStickDown;
	public PlayerTwoAxisAction LeftStick;

	public PlayerAction RightStickLeft;
	public PlayerAction RightStickRight;
	public PlayerAction RightStickUp;
	public PlayerAction RightStickDown;
	public PlayerTwoAxisAction RightStick;

	public PlayerAction DPadLeft;
	public PlayerAction DPadRight;
	public PlayerAction DPadUp;
	public PlayerAction DPadDown;
	public PlayerTwoAxisAction DPad;

	public GUIActions()
	{
		Submit = CreatePlayerAction("Submit");
		Action1 = CreatePlayerAction("Action1");
		Action2 = CreatePlayerAction("Action2");
		Action3 = CreatePlayerAction("Action3");
		Action4 = CreatePlayerAction("Action4");
		LeftBumper = CreatePlayerAction("LeftBumper");
		RightBumper = CreatePlayerAction("RightBumper");
		LeftTrigger = CreatePlayerAction("LeftTrigger");
		RightTrigger = CreatePlayerAction("RightTrigger");
		ButtonStart = CreatePlayerAction("ButtonStart");
		ButtonLeftStick = CreatePlayerAction("ButtonLeftStick");

		LeftStickLeft = CreatePlayerAction("LeftStickLeft");
		LeftStickRight = CreatePlayerAction("LeftStickRight");
		LeftStickUp = CreatePlayerAction("LeftStickUp");
		LeftStickDown = CreatePlayerAction("LeftStickDown");
		LeftStick = CreateTwoAxisPlayerAction(LeftStickLeft, LeftStickRight, LeftStickDown, LeftStickUp);

		RightStickLeft = CreatePlayerAction("RightStickLeft");
		RightStickRight = CreatePlayerAction("RightStickRight");
		RightStickUp = CreatePlayerAction("RightStickUp");
		RightStickDown = CreatePlayerAction("RightStickDown");
		RightStick = CreateTwoAxisPlayerAction(RightStickLeft, RightStickRight, RightStickDown, RightStickUp);

		DPadLeft = CreatePlayerAction("DPadLeft");
		DPadRight = CreatePlayerAction("DPadRight");
		DPadUp = CreatePlayerAction("DPadUp");
		DPadDown = CreatePlayerAction("DPadDown");
		DPad = CreateTwoAxisPlayerAction(DPadLeft, DPadRight, DPadDown, DPadUp);

		Submit.AddDefaultBinding(Key.Return);
		Submit.AddDefaultBinding(Key.Space);
		Submit.AddDefaultBinding(InputControlType.Action1);
		Action1.AddDefaultBinding(Key.Space);
		Action1.AddDefaultBinding(InputControlType.Action1);
		Action2.AddDefaultBinding(Key.Escape);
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
		ButtonStart.AddDefaultBinding(Key.Return);
		ButtonStart.AddDefaultBinding(InputControlType.Start);
		ButtonStart.AddDefaultBinding(InputControlType.Options);
		ButtonLeftStick.AddDefaultBinding(Key.Tab);
		ButtonLeftStick.AddDefaultBinding(InputControlType.LeftStickButton);

		LeftStickLeft.AddDefaultBinding(Key.A);
		LeftStickLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
		LeftStickRight.AddDefaultBinding(Key.D);
		LeftStickRight.AddDefaultBinding(InputControlType.LeftStickRight);
		LeftStickUp.AddDefaultBinding(Key.W);
		LeftStickUp.AddDefaultBinding(InputControlType.LeftStickUp);
		LeftStickDown.AddDefaultBinding(Key.S);
		LeftStickDown.AddDefaultBinding(InputControlType.LeftStickDown);

		RightStickLeft.AddDefaultBinding(InputControlType.RightStickLeft);
		RightStickRight.AddDefaultBinding(InputControlType.RightStickRight);
		RightStickUp.AddDefaultBinding(InputControlType.RightStickUp);
		RightStickDown.AddDefaultBinding(InputControlType.RightStickDown);

		DPadLeft.AddDefaultBinding(Key.LeftArrow);
		DPadLeft.AddDefaultBinding(InputControlType.DPadLeft);
		DPadRight.AddDefaultBinding(Key.RightArrow);
		DPadRight.AddDefaultBinding(InputControlType.DPadRight);
		DPadUp.AddDefaultBinding(Key.UpArrow);
		DPadUp.AddDefaultBinding(InputControlType.DPadUp);
		DPadDown.AddDefaultBinding(Key.DownArrow);
		DPadDown.AddDefaultBinding(InputControlType.DPadDown);
	}
}
