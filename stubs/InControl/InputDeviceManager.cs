// Stand-in for the InControl input plug-in (InControl.InputDeviceManager): the base of the classes
// that find devices of one kind and attach them to InputManager.
using System.Collections.Generic;

namespace InControl
{
	public abstract class InputDeviceManager
	{
		protected readonly List<InputDevice> devices = new List<InputDevice>();

		public abstract void Update(ulong updateTick, float deltaTime);

		public virtual void Destroy()
		{
		}
	}
}
