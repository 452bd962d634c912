/*
 * Builds the named InControl actions shared by the hero and menu control sets, and gives each one
 * a keyboard key and a pad control as its default binding. The string given to each
 * CreatePlayerAction is that action's name inside the set, the name its saved bindings are stored
 * under. Subclasses choose only Action2's key; every other default is fixed here.
 */
using InControl;

/// <summary>
/// The pad layout that the hero's and the menus' controls share: the face buttons, bumpers,
/// triggers and left stick, each named after its field and holding its default keyboard and pad
/// binding (Action2's key is the set's own).
/// </summary>
public abstract class PadActionSet : PlayerActionSet
{
	public PlayerAction Action1;
	public PlayerAction Action2;
	public PlayerAction Action3;
	public PlayerAction Action4;
	public PlayerAction LeftBumper;
	public PlayerAction RightBumper;
	public PlayerAction LeftTrigger;
	public PlayerAction RightTrigger;

	public PlayerAction LeftStickLeft;
	public PlayerAction LeftStickRight;
	public PlayerAction LeftStickUp;
	public PlayerAction LeftStickDown;
	public PlayerTwoAxisAction LeftStick;

	/// <summary>
	/// action2Key becomes Action2's keyboard default, so each subclass can use its own key for that
	/// button.
	/// </summary>
	protected PadActionSet(Key action2Key)
	{
		Action1 = CreatePlayerAction("Action1");
		Action2 = CreatePlayerAction("Action2");
		Action3 = CreatePlayerAction("Action3");
		Action4 = CreatePlayerAction("Action4");
		LeftBumper = CreatePlayerAction("LeftBumper");
		RightBumper = CreatePlayerAction("RightBumper");
		LeftTrigger = CreatePlayerAction("LeftTrigger");
		RightTrigger = CreatePlayerAction("RightTrigger");

		LeftStickLeft = CreatePlayerAction("LeftStickLeft");
		LeftStickRight = CreatePlayerAction("LeftStickRight");
		LeftStickUp = CreatePlayerAction("LeftStickUp");
		LeftStickDown = CreatePlayerAction("LeftStickDown");
		// The four direction actions must exist before this call, which takes them in the order
		// negative X, positive X, negative Y, positive Y. So D alone reads x = 1 and S alone reads
		// y = -1.
		LeftStick = CreateTwoAxisPlayerAction(LeftStickLeft, LeftStickRight, LeftStickDown, LeftStickUp);

		// Defaults are added in pairs, a keyboard Key first and then the matching pad
		// InputControlType.
		Action1.AddDefaultBinding(Key.Space);
		Action1.AddDefaultBinding(InputControlType.Action1);
		Action2.AddDefaultBinding(action2Key);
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

		LeftStickLeft.AddDefaultBinding(Key.A);
		LeftStickLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
		LeftStickRight.AddDefaultBinding(Key.D);
		LeftStickRight.AddDefaultBinding(InputControlType.LeftStickRight);
		LeftStickUp.AddDefaultBinding(Key.W);
		LeftStickUp.AddDefaultBinding(InputControlType.LeftStickUp);
		LeftStickDown.AddDefaultBinding(Key.S);
		LeftStickDown.AddDefaultBinding(InputControlType.LeftStickDown);
	}
}
