// Stand-in for the InControl input plug-in (InControl.BindingSource, KeyBindingSource,
// DeviceBindingSource, MouseBindingSource): what an action is bound to (a key combination, a
// controller control or a mouse button). Bindings compare by what they bind and can be written to and
// read from the saved bindings data.
using System;
using System.IO;

namespace InControl
{
	public abstract class BindingSource : IEquatable<BindingSource>
	{
		/// <summary>The action this binding belongs to.</summary>
		public PlayerAction BoundTo { get; internal set; }

		public abstract string Name { get; }
		public abstract string DeviceName { get; }
		public abstract InputDeviceClass DeviceClass { get; }
		public abstract InputDeviceStyle DeviceStyle { get; }
		public abstract BindingSourceType BindingSourceType { get; }

		public abstract bool Equals(BindingSource other);

		internal abstract void Save(BinaryWriter writer);
		internal abstract void Load(BinaryReader reader);

		internal static BindingSource Create(BindingSourceType type)
		{
			switch (type)
			{
				case BindingSourceType.KeyBindingSource:
					return new KeyBindingSource();
				case BindingSourceType.DeviceBindingSource:
					return new DeviceBindingSource();
				case BindingSourceType.MouseBindingSource:
					return new MouseBindingSource();
			}
			throw new InvalidDataException("Unknown binding type " + type);
		}

		public override bool Equals(object other)
		{
			return Equals(other as BindingSource);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static bool operator ==(BindingSource a, BindingSource b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
			{
				return false;
			}
			return a.BindingSourceType == b.BindingSourceType && a.Equals(b);
		}

		public static bool operator !=(BindingSource a, BindingSource b)
		{
			return !(a == b);
		}

		public override string ToString()
		{
			return Name + " (" + DeviceName + ")";
		}
	}

	public class KeyBindingSource : BindingSource
	{
		public KeyCombo Control { get; protected set; }

		internal KeyBindingSource()
		{
		}

		public KeyBindingSource(params Key[] keys)
		{
			Control = new KeyCombo(keys);
		}

		public override string Name
		{
			get { return Control.ToString(); }
		}

		public override string DeviceName
		{
			get { return "Keyboard"; }
		}

		public override InputDeviceClass DeviceClass
		{
			get { return InputDeviceClass.Keyboard; }
		}

		public override InputDeviceStyle DeviceStyle
		{
			get { return InputDeviceStyle.Unknown; }
		}

		public override BindingSourceType BindingSourceType
		{
			get { return BindingSourceType.KeyBindingSource; }
		}

		public override bool Equals(BindingSource other)
		{
			var keySource = other as KeyBindingSource;
			return keySource != null && keySource.Control == Control;
		}

		public override int GetHashCode()
		{
			return Control.GetHashCode();
		}

		internal override void Save(BinaryWriter writer)
		{
			Control.Save(writer);
		}

		internal override void Load(BinaryReader reader)
		{
			var combo = new KeyCombo();
			combo.Load(reader);
			Control = combo;
		}
	}

	public class DeviceBindingSource : BindingSource
	{
		public InputControlType Control { get; protected set; }

		internal DeviceBindingSource()
		{
		}

		public DeviceBindingSource(InputControlType control)
		{
			Control = control;
		}

		/// <summary>The control's name on the device in use, else the control type's name.</summary>
		public override string Name
		{
			get
			{
				if (BoundTo != null)
				{
					InputControl control = BoundTo.ActiveDevice.GetControl(Control);
					if (!control.IsNullControl)
					{
						return control.Handle;
					}
				}
				return Control.ToString();
			}
		}

		public override string DeviceName
		{
			get
			{
				if (BoundTo != null && BoundTo.ActiveDevice != InputDevice.Null)
				{
					return BoundTo.ActiveDevice.Name;
				}
				return "Controller";
			}
		}

		public override InputDeviceClass DeviceClass
		{
			get { return InputDeviceClass.Controller; }
		}

		public override InputDeviceStyle DeviceStyle
		{
			get { return BoundTo == null ? InputDeviceStyle.Unknown : BoundTo.ActiveDevice.DeviceStyle; }
		}

		public override BindingSourceType BindingSourceType
		{
			get { return BindingSourceType.DeviceBindingSource; }
		}

		public override bool Equals(BindingSource other)
		{
			var deviceSource = other as DeviceBindingSource;
			return deviceSource != null && deviceSource.Control == Control;
		}

		public override int GetHashCode()
		{
			return Control.GetHashCode();
		}

		internal override void Save(BinaryWriter writer)
		{
			writer.Write((int)Control);
		}

		internal override void Load(BinaryReader reader)
		{
			Control = (InputControlType)reader.ReadInt32();
		}
	}

	/// <summary>
	/// There is no public constructor here, so code outside this assembly gets mouse bindings from
	/// loaded data; InControl's MouseBindingSource also has a public constructor taking the Mouse
	/// control.
	/// </summary>
	public class MouseBindingSource : BindingSource
	{
		public Mouse Control { get; protected set; }

		internal MouseBindingSource()
		{
		}

		public override string Name
		{
			get
			{
				switch (Control)
				{
					case Mouse.LeftButton: return "Left Mouse Button";
					case Mouse.RightButton: return "Right Mouse Button";
					case Mouse.MiddleButton: return "Middle Mouse Button";
					case Mouse.NegativeX: return "Mouse Left";
					case Mouse.PositiveX: return "Mouse Right";
					case Mouse.NegativeY: return "Mouse Down";
					case Mouse.PositiveY: return "Mouse Up";
					case Mouse.PositiveScrollWheel: return "Mouse Wheel Up";
					case Mouse.NegativeScrollWheel: return "Mouse Wheel Down";
				}
				return Control >= Mouse.Button4 ? "Mouse Button " + ((int)Control - (int)Mouse.Button4 + 4) : Control.ToString();
			}
		}

		public override string DeviceName
		{
			get { return "Mouse"; }
		}

		public override InputDeviceClass DeviceClass
		{
			get { return InputDeviceClass.Mouse; }
		}

		public override InputDeviceStyle DeviceStyle
		{
			get { return InputDeviceStyle.Unknown; }
		}

		public override BindingSourceType BindingSourceType
		{
			get { return BindingSourceType.MouseBindingSource; }
		}

		public override bool Equals(BindingSource other)
		{
			var mouseSource = other as MouseBindingSource;
			return mouseSource != null && mouseSource.Control == Control;
		}

		public override int GetHashCode()
		{
			return Control.GetHashCode();
		}

		internal override void Save(BinaryWriter writer)
		{
			writer.Write((int)Control);
		}

		internal override void Load(BinaryReader reader)
		{
			Control = (Mouse)reader.ReadInt32();
		}
	}
}
