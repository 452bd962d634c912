// Stand-in for the InControl input plug-in (InControl.InputDevice): a controller and its controls.
// Subclasses add their controls and write their state each tick with UpdateWithState/UpdateWithValue
// and Commit. There is no hardware here and no rumble, so Vibrate does nothing.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	public class InputDevice
	{
		/// <summary>The device InputManager.ActiveDevice gives when no device is active.</summary>
		public static readonly InputDevice Null = new InputDevice("None");

		private readonly InputControl[] controls = new InputControl[(int)InputControlType.Count];
		private readonly List<InputControl> controlList = new List<InputControl>();

		public string Name { get; protected set; }
		public string Meta { get; protected set; }
		public int SortOrder { get; protected set; }
		public InputDeviceClass DeviceClass { get; protected set; }
		public InputDeviceStyle DeviceStyle { get; protected set; }
		public bool IsAttached { get; internal set; }

		public readonly TwoAxisInputControl LeftStick = new TwoAxisInputControl();
		public readonly TwoAxisInputControl RightStick = new TwoAxisInputControl();

		public InputDevice(string name)
		{
			Name = name;
			Meta = "";
			SortOrder = int.MaxValue;
			DeviceClass = InputDeviceClass.Unknown;
			DeviceStyle = InputDeviceStyle.Unknown;
		}

		public InputControl AddControl(InputControlType controlType, string handle)
		{
			var control = new InputControl(controlType, handle);
			controls[(int)controlType] = control;
			controlList.Add(control);
			return control;
		}

		public InputControl AddControl(InputControlType controlType, string handle, float lowerDeadZone, float upperDeadZone)
		{
			InputControl control = AddControl(controlType, handle);
			control.LowerDeadZone = lowerDeadZone;
			control.UpperDeadZone = upperDeadZone;
			return control;
		}

		public InputControl GetControl(InputControlType controlType)
		{
			InputControl control = controls[(int)controlType];
			return control ?? InputControl.Null;
		}

		public void UpdateWithState(InputControlType controlType, bool state, ulong updateTick, float deltaTime)
		{
			GetControlForUpdate(controlType).UpdateWithState(state, updateTick, deltaTime);
		}

		public void UpdateWithValue(InputControlType controlType, float value, ulong updateTick, float deltaTime)
		{
			GetControlForUpdate(controlType).UpdateWithValue(value, updateTick, deltaTime);
		}

		/// <summary>Writes the stick's two axes into its four direction controls (up is positive y).</summary>
		public void UpdateLeftStickWithValue(Vector2 value, ulong updateTick, float deltaTime)
		{
			UpdateStick(InputControlType.LeftStickLeft, InputControlType.LeftStickRight, InputControlType.LeftStickUp, InputControlType.LeftStickDown, value, updateTick, deltaTime);
		}

		public void UpdateRightStickWithValue(Vector2 value, ulong updateTick, float deltaTime)
		{
			UpdateStick(InputControlType.RightStickLeft, InputControlType.RightStickRight, InputControlType.RightStickUp, InputControlType.RightStickDown, value, updateTick, deltaTime);
		}

		private void UpdateStick(InputControlType left, InputControlType right, InputControlType up, InputControlType down, Vector2 value, ulong updateTick, float deltaTime)
		{
			UpdateWithValue(left, Mathf.Max(0f, -value.x), updateTick, deltaTime);
			UpdateWithValue(right, Mathf.Max(0f, value.x), updateTick, deltaTime);
			UpdateWithValue(up, Mathf.Max(0f, value.y), updateTick, deltaTime);
			UpdateWithValue(down, Mathf.Max(0f, -value.y), updateTick, deltaTime);
		}

		/// <summary>Makes this tick's values current and updates the sticks from their directions.</summary>
		public void Commit(ulong updateTick, float deltaTime)
		{
			foreach (InputControl control in controlList)
			{
				control.Commit();
			}
			LeftStick.UpdateWithAxes(
				GetControl(InputControlType.LeftStickRight).Value - GetControl(InputControlType.LeftStickLeft).Value,
				GetControl(InputControlType.LeftStickUp).Value - GetControl(InputControlType.LeftStickDown).Value,
				updateTick, deltaTime);
			RightStick.UpdateWithAxes(
				GetControl(InputControlType.RightStickRight).Value - GetControl(InputControlType.RightStickLeft).Value,
				GetControl(InputControlType.RightStickUp).Value - GetControl(InputControlType.RightStickDown).Value,
				updateTick, deltaTime);
		}

		/// <summary>Reads the hardware for this tick; a plain device has none.</summary>
		public virtual void Update(ulong updateTick, float deltaTime)
		{
		}

		/// <summary>The first button held down, or InputControl.Null.</summary>
		public InputControl AnyButton
		{
			get
			{
				foreach (InputControl control in controlList)
				{
					if (control.IsButton && control.IsPressed)
					{
						return control;
					}
				}
				return InputControl.Null;
			}
		}

		public virtual void Vibrate(float leftMotor, float rightMotor)
		{
		}

		public void Vibrate(float intensity)
		{
			Vibrate(intensity, intensity);
		}

		// Writes to a control the device lacks go nowhere (not into the shared Null control).
		private static readonly InputControl Discard = new InputControl(InputControlType.None, "None");

		private InputControl GetControlForUpdate(InputControlType controlType)
		{
			return controls[(int)controlType] ?? Discard;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
