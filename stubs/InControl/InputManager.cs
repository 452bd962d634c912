// Stand-in for the InControl input plug-in (InControl.InputManager): the attached devices and the
// active one. No hardware is read here, so devices are only those a device manager or a script
// attaches, and the active device stays InputDevice.Null (a device becomes active when it is used).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
	public static class InputManager
	{
		public static event Action<InputDevice> OnDeviceAttached;
		public static event Action<InputDevice> OnDeviceDetached;
		public static event Action<InputDevice> OnActiveDeviceChanged;

		private static readonly List<InputDevice> devices = new List<InputDevice>();
		private static readonly List<InputDeviceManager> deviceManagers = new List<InputDeviceManager>();
		private static InputDevice activeDevice = InputDevice.Null;

		public static bool IsSetup { get; private set; }

		public static InputDevice ActiveDevice
		{
			get { return activeDevice ?? InputDevice.Null; }
		}

		/// <summary>Prepares the manager once; later calls do nothing and return false.</summary>
		public static bool SetupInternal()
		{
			if (IsSetup)
			{
				return false;
			}
			IsSetup = true;
			return true;
		}

		public static void AddDeviceManager<T>() where T : InputDeviceManager, new()
		{
			foreach (InputDeviceManager manager in deviceManagers)
			{
				if (manager is T)
				{
					return;
				}
			}
			AddDeviceManager(new T());
		}

		public static void AddDeviceManager(InputDeviceManager deviceManager)
		{
			if (deviceManager != null && !deviceManagers.Contains(deviceManager))
			{
				deviceManagers.Add(deviceManager);
			}
		}

		/// <summary>Adds the device (kept in SortOrder) and raises OnDeviceAttached.</summary>
		public static void AttachDevice(InputDevice inputDevice)
		{
			if (inputDevice == null || devices.Contains(inputDevice))
			{
				return;
			}
			devices.Add(inputDevice);
			devices.Sort((a, b) => a.SortOrder.CompareTo(b.SortOrder));
			inputDevice.IsAttached = true;
			if (OnDeviceAttached != null)
			{
				OnDeviceAttached(inputDevice);
			}
		}

		/// <summary>Removes the device; if it was the active one, no device is active any more.</summary>
		public static void DetachDevice(InputDevice inputDevice)
		{
			if (inputDevice == null || !devices.Remove(inputDevice))
			{
				return;
			}
			inputDevice.IsAttached = false;
			if (activeDevice == inputDevice)
			{
				activeDevice = InputDevice.Null;
				if (OnActiveDeviceChanged != null)
				{
					OnActiveDeviceChanged(activeDevice);
				}
			}
			if (OnDeviceDetached != null)
			{
				OnDeviceDetached(inputDevice);
			}
		}
	}
}
