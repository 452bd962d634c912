// Stand-in for the InControl input plug-in (InControl.OneAxisInputControl, InputControl,
// TwoAxisInputControl): a control's value and its pressed state. A value written with UpdateWithValue
// or UpdateWithState during a tick takes effect on Commit; the previous one stays readable as
// LastValue, and WasPressed/WasReleased compare the two. No hardware feeds them here.
using System;
using UnityEngine;

namespace InControl
{
	public class OneAxisInputControl
	{
		public float LowerDeadZone = 0f;
		public float UpperDeadZone = 1f;
		public float StateThreshold = 0f;

		private float thisValue;
		private float lastValue;
		private bool thisState;
		private bool lastState;
		private float pendingValue;
		private bool pendingCommit;
		private ulong pendingTick;

		public ulong UpdateTick { get; protected set; }

		public float Value
		{
			get { return thisValue; }
		}

		public float LastValue
		{
			get { return lastValue; }
		}

		public float RawValue { get; private set; }

		public bool State
		{
			get { return thisState; }
		}

		public bool IsPressed
		{
			get { return thisState; }
		}

		public bool WasPressed
		{
			get { return thisState && !lastState; }
		}

		public bool WasReleased
		{
			get { return !thisState && lastState; }
		}

		/// <summary>Key-repeat presses; there is no repeat timer here, so only real presses count.</summary>
		public bool WasRepeated
		{
			// In InControl a control that stays held also reports repeated presses after a delay,
			// so menus can scroll; this stub always returns false, so anything written against
			// repeats sees only the first press.
			get { return false; }
		}

		public bool HasChanged
		{
			get { return thisValue != lastValue || thisState != lastState; }
		}

		public void UpdateWithState(bool state, ulong updateTick, float deltaTime)
		{
			UpdateWithValue(state ? 1f : 0f, updateTick, deltaTime);
		}

		/// <summary>Keeps the strongest value written during a tick until Commit.</summary>
		public void UpdateWithValue(float value, ulong updateTick, float deltaTime)
		{
			if (!pendingCommit || updateTick != pendingTick)
			{
				pendingValue = 0f;
				pendingTick = updateTick;
				pendingCommit = true;
			}
			if (Mathf.Abs(value) > Mathf.Abs(pendingValue))
			{
				pendingValue = value;
			}
		}

		public void Commit()
		{
			lastValue = thisValue;
			lastState = thisState;
			float raw = pendingCommit ? pendingValue : 0f;
			RawValue = raw;
			thisValue = ApplyDeadZone(raw);
			thisState = Mathf.Abs(thisValue) > StateThreshold;
			if (pendingCommit)
			{
				UpdateTick = pendingTick;
			}
			pendingCommit = false;
			pendingValue = 0f;
		}

		public void ClearInputState()
		{
			thisValue = lastValue = 0f;
			thisState = lastState = false;
			pendingValue = 0f;
			pendingCommit = false;
			RawValue = 0f;
		}

		private float ApplyDeadZone(float value)
		{
			float magnitude = Mathf.Abs(value);
			if (magnitude <= LowerDeadZone)
			{
				return 0f;
			}
			if (magnitude >= UpperDeadZone || UpperDeadZone <= LowerDeadZone)
			{
				return Mathf.Sign(value);
			}
			return Mathf.Sign(value) * (magnitude - LowerDeadZone) / (UpperDeadZone - LowerDeadZone);
		}

		public static implicit operator bool(OneAxisInputControl instance)
		{
			return instance != null && instance.State;
		}

		public static implicit operator float(OneAxisInputControl instance)
		{
			return instance == null ? 0f : instance.Value;
		}
	}

	/// <summary>One control of a device (a button, a trigger, one direction of a stick).</summary>
	public class InputControl : OneAxisInputControl
	{
		/// <summary>The control a device lacks: never pressed.</summary>
		public static readonly InputControl Null = new InputControl(InputControlType.None, "None");

		public string Handle { get; protected set; }
		public InputControlType Target { get; protected set; }

		public InputControl(InputControlType target, string handle)
		{
			Target = target;
			Handle = handle;
		}

		public bool IsNullControl
		{
			get { return ReferenceEquals(this, Null); }
		}

		public bool IsButton
		{
			get
			{
				switch (Target)
				{
					case InputControlType.LeftStickButton:
					case InputControlType.RightStickButton:
					case InputControlType.LeftBumper:
					case InputControlType.RightBumper:
					case InputControlType.Back:
					case InputControlType.Start:
					case InputControlType.Select:
					case InputControlType.System:
					case InputControlType.Options:
					case InputControlType.Pause:
					case InputControlType.Menu:
					case InputControlType.Share:
					case InputControlType.Home:
					case InputControlType.View:
					case InputControlType.Power:
					case InputControlType.Capture:
					case InputControlType.Plus:
					case InputControlType.Minus:
					case InputControlType.TouchPadButton:
						return true;
				}
				return (Target >= InputControlType.Action1 && Target <= InputControlType.Action12)
				       || (Target >= InputControlType.Button0 && Target <= InputControlType.Button19);
			}
		}
	}

	/// <summary>A stick or d-pad: an x and a y axis, with the four directions as controls.</summary>
	public class TwoAxisInputControl
	{
		public readonly OneAxisInputControl Left = new OneAxisInputControl();
		public readonly OneAxisInputControl Right = new OneAxisInputControl();
		public readonly OneAxisInputControl Up = new OneAxisInputControl();
		public readonly OneAxisInputControl Down = new OneAxisInputControl();

		public float StateThreshold = 0f;

		private Vector2 thisValue;
		private Vector2 lastValue;
		private bool thisState;
		private bool lastState;

		public ulong UpdateTick { get; protected set; }

		public float X
		{
			get { return thisValue.x; }
		}

		public float Y
		{
			get { return thisValue.y; }
		}

		public Vector2 Value
		{
			get { return thisValue; }
		}

		public Vector2 LastValue
		{
			get { return lastValue; }
		}

		public bool State
		{
			get { return thisState; }
		}

		public bool IsPressed
		{
			get { return thisState; }
		}

		public bool HasChanged
		{
			get { return thisValue != lastValue; }
		}

		/// <summary>Sets both axes at once; the directions follow (Left is the negative x, and so on).</summary>
		public void UpdateWithAxes(float x, float y, ulong updateTick, float deltaTime)
		{
			lastValue = thisValue;
			lastState = thisState;
			thisValue = new Vector2(x, y);
			thisState = thisValue.magnitude > StateThreshold;
			UpdateTick = updateTick;
			Left.UpdateWithValue(Mathf.Max(0f, -x), updateTick, deltaTime);
			Right.UpdateWithValue(Mathf.Max(0f, x), updateTick, deltaTime);
			Down.UpdateWithValue(Mathf.Max(0f, -y), updateTick, deltaTime);
			Up.UpdateWithValue(Mathf.Max(0f, y), updateTick, deltaTime);
			Left.Commit();
			Right.Commit();
			Down.Commit();
			Up.Commit();
		}

		public static implicit operator bool(TwoAxisInputControl instance)
		{
			return instance != null && instance.State;
		}

		public static implicit operator Vector2(TwoAxisInputControl instance)
		{
			return instance == null ? Vector2.zero : instance.Value;
		}

		public static implicit operator Vector3(TwoAxisInputControl instance)
		{
			return instance == null ? Vector3.zero : (Vector3)instance.Value;
		}
	}
}
