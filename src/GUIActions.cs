using InControl;

/// <summary>
/// The menus' controls: the shared pad layout (Action2 on Escape), Submit, Start, the left stick's
/// button, the right stick and the D-pad. Each action is named after its field, the name that
/// button prompts and GetPlayerActionByName use. A new set holds the default keyboard and pad
/// bindings; the options store the player's own through Save and Load.
/// </summary>
public class GUIActions : PadActionSet
{
	public PlayerAction Submit;
	public PlayerAction ButtonStart;
	public PlayerAction ButtonLeftStick;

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

	public GUIActions() : base(Key.Escape)
	{
		Submit = CreatePlayerAction("Submit");
		ButtonStart = CreatePlayerAction("ButtonStart");
		ButtonLeftStick = CreatePlayerAction("ButtonLeftStick");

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
		ButtonStart.AddDefaultBinding(Key.Return);
		ButtonStart.AddDefaultBinding(InputControlType.Start);
		ButtonStart.AddDefaultBinding(InputControlType.Options);
		ButtonLeftStick.AddDefaultBinding(Key.Tab);
		ButtonLeftStick.AddDefaultBinding(InputControlType.LeftStickButton);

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
