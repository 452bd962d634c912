/*
 * Feeds one controller's state into InControl from Unity's legacy Input. The constructor derives a
 * joystick number from the user id, builds the KeyCode and axis name for every button and axis,
 * and registers the controls. Each Update reads those names, converts the sticks and the d-pad,
 * and commits the frame. The PS4Button and PS4Axis ordinals are the indices used in those names,
 * so the enum order fixes the mapping. Vibration and light colour are accepted and ignored.
 */
using InControl;
using UnityEngine;


// @cond nodoc
public class Playstation4InputDevice : InputDevice
{
	/// <summary>
	/// Each ordinal is the button number in Unity's joystick KeyCode name; Count only sizes the
	/// array.
	/// </summary>
	enum PS4Button
	{
		Cross,
		Circle,
		Square,
		Triangle,
		LeftShoulder,
		RightShoulder,
		TouchPad,
		Options,
		L3,
		R3,
		Count
	}

	/// <summary>
	/// Each ordinal is the number in the analog axis name, so reordering members reads a different
	/// axis.
	/// </summary>
	enum PS4Axis
	{
		LeftStickHorizontal,
		LeftStickVertical,
		RightTrigger,
		RightStickHorizontal,
		RightStickVertical,
		DPadHorizontal,
		DPadVertical,
		LeftTrigger,
		Count
	}


	KeyCode[] buttonKeyCode;
	string[] axisName;

	/// <summary>
	/// Passed as the lower and upper dead zones of the stick, trigger and d-pad controls; the
	/// buttons are registered without them.
	/// </summary>
	const float LowerDeadZone = 0.2f;
	const float UpperDeadZone = 0.9f;

	public Playstation4InputDevice( int userId )
		: base( "Playstation 4 Controller" )
	{
		UserId = userId;
		// Unity numbers joysticks from 1, so user 0 reads the Joystick1 keys and the "joystick 1
		// ..." axes.
		JoystickId = userId + 1;

		SortOrder = userId;

		Meta = "Playstation 4 Device #" + userId;

		DeviceClass = InputDeviceClass.Controller;
		DeviceStyle = InputDeviceStyle.PlayStation4;

		// Must run before the first Update, which indexes these arrays.
		CacheNames();

		AddControl( InputControlType.LeftStickLeft, "Left Stick Left", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.LeftStickRight, "Left Stick Right", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.LeftStickUp, "Left Stick Up", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.LeftStickDown, "Left Stick Down", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.RightStickLeft, "Right Stick Left", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.RightStickRight, "Right Stick Right", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.RightStickUp, "Right Stick Up", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.RightStickDown, "Right Stick Down", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.LeftTrigger, "Left Trigger", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.RightTrigger, "Right Trigger", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.DPadUp, "DPad Up", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.DPadDown, "DPad Down", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.DPadLeft, "DPad Left", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.DPadRight, "DPad Right", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.DPadX, "DPad X", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.DPadY, "DPad Y", LowerDeadZone, UpperDeadZone );
		AddControl( InputControlType.Action1, "Cross" );
		AddControl( InputControlType.Action2, "Circle" );
		AddControl( InputControlType.Action3, "Square" );
		AddControl( InputControlType.Action4, "Triangle" );
		AddControl( InputControlType.LeftBumper, "Left Bumper" );
		AddControl( InputControlType.RightBumper, "Right Bumper" );
		AddControl( InputControlType.LeftStickButton, "Left Stick Button" );
		AddControl( InputControlType.RightStickButton, "Right Stick Button" );
		AddControl( InputControlType.Share, "Share" );
		AddControl( InputControlType.Options, "Options" );
		AddControl( InputControlType.TouchPadButton, "Touch Pad Button" );
	}
	
	internal int UserId { get; private set; }

	public int JoystickId { get; private set; }
	
	public bool IsConnected
	{
		get { return false; }
	}
	
	/// <summary>
	/// Buttons are simple on/off states, while sticks and triggers pass analog values. Commit runs
	/// last, once every control has its value for this tick.
	/// </summary>
	public override void Update( ulong updateTick, float deltaTime )
	{

		UpdateWithState( InputControlType.Action1, 			GetButtonState( (int) PS4Button.Cross ), updateTick, deltaTime );
		UpdateWithState( InputControlType.Action2, 			GetButtonState( (int) PS4Button.Circle ),	updateTick, deltaTime );
		UpdateWithState( InputControlType.Action3, 			GetButtonState( (int) PS4Button.Square ),	updateTick, deltaTime );
		UpdateWithState( InputControlType.Action4, 			GetButtonState( (int) PS4Button.Triangle ),	updateTick, deltaTime );
		UpdateWithState( InputControlType.LeftBumper, 		GetButtonState( (int) PS4Button.LeftShoulder ),	updateTick, deltaTime );
		UpdateWithState( InputControlType.RightBumper, 		GetButtonState( (int) PS4Button.RightShoulder ),	updateTick, deltaTime );
		UpdateWithState( InputControlType.TouchPadButton, 	GetButtonState( (int) PS4Button.TouchPad ),	updateTick, deltaTime );
		UpdateWithState( InputControlType.LeftStickButton, 	GetButtonState( (int) PS4Button.L3 ),	updateTick, deltaTime );
		UpdateWithState( InputControlType.RightStickButton, GetButtonState( (int) PS4Button.R3 ),	updateTick, deltaTime );
		UpdateWithState( InputControlType.Options, 			GetButtonState( (int) PS4Button.Options ),	updateTick, deltaTime );


		// The vertical axes are negated here; DPadUp below is read from a positive y after that
		// flip.
		Vector2 leftStickAxis = new Vector2( GetAnalogValue( (int) PS4Axis.LeftStickHorizontal ), -GetAnalogValue( (int) PS4Axis.LeftStickVertical ) );
		UpdateLeftStickWithValue( leftStickAxis, updateTick, deltaTime );		

		UpdateWithValue( InputControlType.RightTrigger, GetAnalogValue( (int) PS4Axis.RightTrigger ), updateTick, deltaTime );

		Vector2 rightStickAxis = new Vector2( GetAnalogValue( (int) PS4Axis.RightStickHorizontal ), -GetAnalogValue( (int) PS4Axis.RightStickVertical ) ); 
		UpdateRightStickWithValue( rightStickAxis, updateTick, deltaTime );		
		
		Vector2 dpadAxis = new Vector2( GetAnalogValue( (int) PS4Axis.DPadHorizontal ), -GetAnalogValue( (int) PS4Axis.DPadVertical ) );

		// The d-pad arrives as two axes. Each direction is on when its axis has the matching sign,
		// so a reading of exactly 0 leaves both directions off. The raw values also go to DPadX
		// and DPadY.
		UpdateWithState( InputControlType.DPadUp, 	( dpadAxis.y > 0.0f ), 	updateTick, deltaTime );
		UpdateWithState( InputControlType.DPadDown,	( dpadAxis.y < 0.0f ), 	updateTick, deltaTime );
		UpdateWithState( InputControlType.DPadLeft, ( dpadAxis.x < 0.0f ), 	updateTick, deltaTime );
		UpdateWithState( InputControlType.DPadRight,( dpadAxis.x > 0.0f ), 	updateTick, deltaTime );
		
		UpdateWithValue( InputControlType.DPadX, dpadAxis.x, updateTick, deltaTime );
		UpdateWithValue( InputControlType.DPadY, dpadAxis.y, updateTick, deltaTime );
		
		UpdateWithValue( InputControlType.LeftTrigger, GetAnalogValue( (int) PS4Axis.LeftTrigger ), updateTick, deltaTime );
		Commit( updateTick, deltaTime );	
	}
	
	bool GetButtonState( int button )
	{
		return Input.GetKey( buttonKeyCode[ button ] );
	}
	
	float GetAnalogValue( int button )
	{
		// GetAxisRaw returns the unsmoothed value; the cached axis names have to exist in the
		// project's Input Manager settings.
		return Input.GetAxisRaw( axisName[ button ] );
	}
	
	
	public override void Vibrate( float leftMotor, float rightMotor )
	{
		// Do nothing.
	}
	
	
	public void ChangeColor( Color32 color )
	{
		// Do nothing.
	}
	
	void CacheButtoKeycode( PS4Button button ) 
	{
		var buttonIndex = (int) button;
		// Builds a name such as "Joystick1Button1" (Circle on JoystickId 1) and parses it into a
		// KeyCode. Enum.Parse throws if no KeyCode has that name.
		buttonKeyCode[ buttonIndex ] = (KeyCode) System.Enum.Parse( typeof( KeyCode ), string.Format( "Joystick{0}Button{1}", JoystickId, buttonIndex ) );
	}
	
	void CacheAnalogAxisName( PS4Axis axis )
	{
		var axisIndex = (int) axis; 
		// For example, DPadVertical, ordinal 6, on JoystickId 1 gives "joystick 1 analog 6".
		axisName[ axisIndex ] = string.Format( "joystick {0} analog {1}", JoystickId, axisIndex );
	}
	
	void CacheNames()
	{
		// The Count members size the arrays so that every ordinal has a slot.
		buttonKeyCode = new KeyCode[ (int) PS4Button.Count ];
		axisName = new string[ (int) PS4Axis.Count ];

		CacheButtoKeycode( PS4Button.Cross );
		CacheButtoKeycode( PS4Button.Circle );
		CacheButtoKeycode( PS4Button.Square );
		CacheButtoKeycode( PS4Button.Triangle );
		CacheButtoKeycode( PS4Button.LeftShoulder );
		CacheButtoKeycode( PS4Button.RightShoulder );
		CacheButtoKeycode( PS4Button.TouchPad );
		CacheButtoKeycode( PS4Button.Options );
		CacheButtoKeycode( PS4Button.L3 );
		CacheButtoKeycode( PS4Button.R3 );

		CacheAnalogAxisName( PS4Axis.LeftStickHorizontal );
		CacheAnalogAxisName( PS4Axis.LeftStickVertical );
		CacheAnalogAxisName( PS4Axis.RightTrigger );
		CacheAnalogAxisName( PS4Axis.RightStickHorizontal );
		CacheAnalogAxisName( PS4Axis.RightStickVertical );
		CacheAnalogAxisName( PS4Axis.DPadHorizontal );
		CacheAnalogAxisName( PS4Axis.DPadVertical );
		CacheAnalogAxisName( PS4Axis.LeftTrigger );
	}
}
// @endcond
