// Stand-in for the InControl input plug-in (InControl.BindingListenOptions): how an action listens for
// a new binding, and the callbacks that accept or reject what it finds.
using System;

namespace InControl
{
	public class BindingListenOptions
	{
		public uint MaxAllowedBindings = 0;
		public bool AllowDuplicateBindingsPerSet = false;
		public bool UnsetDuplicateBindingsOnSet = false;
		public BindingSource ReplaceBinding = null;

		/// <summary>Called with each binding found; returning false ignores it.</summary>
		public Func<PlayerAction, BindingSource, bool> OnBindingFound = null;
		public Action<PlayerAction, BindingSource> OnBindingAdded = null;
		public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected = null;
		public Action<PlayerAction> OnBindingEnded = null;

		internal bool CallOnBindingFound(PlayerAction playerAction, BindingSource bindingSource)
		{
			return OnBindingFound == null || OnBindingFound(playerAction, bindingSource);
		}

		internal void CallOnBindingAdded(PlayerAction playerAction, BindingSource bindingSource)
		{
			if (OnBindingAdded != null)
			{
				OnBindingAdded(playerAction, bindingSource);
			}
		}

		internal void CallOnBindingRejected(PlayerAction playerAction, BindingSource bindingSource, BindingSourceRejectionType bindingSourceRejectionType)
		{
			if (OnBindingRejected != null)
			{
				OnBindingRejected(playerAction, bindingSource, bindingSourceRejectionType);
			}
		}

		internal void CallOnBindingEnded(PlayerAction playerAction)
		{
			if (OnBindingEnded != null)
			{
				OnBindingEnded(playerAction);
			}
		}
	}
}
