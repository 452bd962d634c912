// Stand-in for the InControl input plug-in (InControl.PlayerAction): a named game action and the keys,
// buttons and mouse buttons bound to it. The bindings are real data (defaults, added, removed, reset,
// saved and loaded with the action set). No input device is read here, so the action's value stays 0
// and it is never pressed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace InControl
{
	public class PlayerAction : OneAxisInputControl
	{
		public string Name { get; private set; }
		public PlayerActionSet Owner { get; private set; }

		/// <summary>Called whenever the bindings change.</summary>
		public event Action OnBindingsChanged;

		private readonly List<BindingSource> defaultBindings = new List<BindingSource>();
		private readonly List<BindingSource> regularBindings = new List<BindingSource>();
		private readonly ReadOnlyCollection<BindingSource> bindings;
		private BindingListenOptions listenOptions;

		public PlayerAction(string name, PlayerActionSet owner)
		{
			Name = name;
			Owner = owner;
			bindings = regularBindings.AsReadOnly();
			LastInputType = BindingSourceType.None;
			if (owner != null)
			{
				owner.AddPlayerAction(this);
			}
		}

		public ReadOnlyCollection<BindingSource> UnfilteredBindings
		{
			get { return bindings; }
		}

		public BindingSourceType LastInputType { get; private set; }

		/// <summary>The device the owner set uses (the active device when the set has none).</summary>
		public InputDevice ActiveDevice
		{
			get { return Owner == null ? InputManager.ActiveDevice : Owner.ActiveDevice; }
		}

		public BindingListenOptions ListenOptions
		{
			get { return listenOptions ?? (Owner == null ? null : Owner.ListenOptions); }
			set { listenOptions = value; }
		}

		public void AddDefaultBinding(params Key[] keys)
		{
			AddDefaultBinding(new KeyBindingSource(keys));
		}

		public void AddDefaultBinding(InputControlType control)
		{
			AddDefaultBinding(new DeviceBindingSource(control));
		}

		/// <summary>A default binding is restored by ResetBindings; it is also added to the current ones.</summary>
		public bool AddDefaultBinding(BindingSource binding)
		{
			if (binding == null)
			{
				return false;
			}
			if (binding.BoundTo != null && binding.BoundTo != this)
			{
				throw new InvalidOperationException("Binding source is already bound to action " + binding.BoundTo.Name);
			}
			if (!defaultBindings.Contains(binding))
			{
				defaultBindings.Add(binding);
				binding.BoundTo = this;
			}
			if (!regularBindings.Contains(binding))
			{
				regularBindings.Add(binding);
				binding.BoundTo = this;
				BindingsChanged();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds the binding unless the action has it already. While the action listens for a binding,
		/// the binding is the one found: the listen options may refuse it, replace an old binding with
		/// it, or remove it from the other actions of the set; listening then ends.
		/// </summary>
		public bool AddBinding(BindingSource binding)
		{
			if (binding == null)
			{
				return false;
			}
			if (binding.BoundTo != null && binding.BoundTo != this)
			{
				throw new InvalidOperationException("Binding source is already bound to action " + binding.BoundTo.Name);
			}
			if (IsListeningForBinding)
			{
				return OnBindingFound(binding);
			}
			if (regularBindings.Contains(binding))
			{
				return false;
			}
			regularBindings.Add(binding);
			binding.BoundTo = this;
			BindingsChanged();
			return true;
		}

		private bool OnBindingFound(BindingSource binding)
		{
			BindingListenOptions options = ListenOptions ?? new BindingListenOptions();
			if (!options.CallOnBindingFound(this, binding))
			{
				return false;
			}
			BindingSource replace = options.ReplaceBinding;
			if (HasBinding(binding) && binding != replace)
			{
				options.CallOnBindingRejected(this, binding, BindingSourceRejectionType.DuplicateBindingOnAction);
				return false;
			}
			if (!options.AllowDuplicateBindingsPerSet && Owner != null && Owner.HasBinding(binding) && !HasBinding(binding))
			{
				if (!options.UnsetDuplicateBindingsOnSet)
				{
					options.CallOnBindingRejected(this, binding, BindingSourceRejectionType.DuplicateBindingOnActionSet);
					return false;
				}
				Owner.RemoveBinding(binding);
			}
			if (replace != null && HasBinding(replace))
			{
				ReplaceBinding(replace, binding);
			}
			else
			{
				if (options.MaxAllowedBindings > 0)
				{
					while (regularBindings.Count >= options.MaxAllowedBindings)
					{
						RemoveBindingAt(0);
					}
				}
				regularBindings.Add(binding);
				binding.BoundTo = this;
				BindingsChanged();
			}
			StopListeningForBinding();
			options.CallOnBindingAdded(this, binding);
			return true;
		}

		public bool ReplaceBinding(BindingSource findBinding, BindingSource withBinding)
		{
			int index = IndexOfBinding(findBinding);
			if (index < 0 || withBinding == null)
			{
				return false;
			}
			regularBindings[index].BoundTo = null;
			regularBindings[index] = withBinding;
			withBinding.BoundTo = this;
			BindingsChanged();
			return true;
		}

		public bool RemoveBinding(BindingSource binding)
		{
			int index = IndexOfBinding(binding);
			if (index < 0)
			{
				return false;
			}
			RemoveBindingAt(index);
			return true;
		}

		public void RemoveBindingAt(int index)
		{
			BindingSource binding = regularBindings[index];
			regularBindings.RemoveAt(index);
			if (!defaultBindings.Contains(binding))
			{
				binding.BoundTo = null;
			}
			BindingsChanged();
		}

		public bool HasBinding(BindingSource binding)
		{
			return IndexOfBinding(binding) >= 0;
		}

		private int IndexOfBinding(BindingSource binding)
		{
			if (binding == null)
			{
				return -1;
			}
			for (int i = 0; i < regularBindings.Count; i++)
			{
				if (regularBindings[i] == binding)
				{
					return i;
				}
			}
			return -1;
		}

		public void ClearBindings()
		{
			foreach (BindingSource binding in regularBindings)
			{
				if (!defaultBindings.Contains(binding))
				{
					binding.BoundTo = null;
				}
			}
			regularBindings.Clear();
			BindingsChanged();
		}

		/// <summary>Puts back the default bindings, dropping every other one.</summary>
		public void ResetBindings()
		{
			ClearBindings();
			foreach (BindingSource binding in defaultBindings)
			{
				regularBindings.Add(binding);
				binding.BoundTo = this;
			}
			BindingsChanged();
		}

		public void StopListeningForBinding()
		{
			if (!IsListeningForBinding)
			{
				return;
			}
			if (Owner != null)
			{
				Owner.ListenForBindingWith(null);
			}
			listening = false;
			BindingListenOptions options = ListenOptions;
			if (options != null)
			{
				options.CallOnBindingEnded(this);
			}
		}

		private bool listening;

		public bool IsListeningForBinding
		{
			get { return Owner != null ? Owner.ListeningAction == this : listening; }
		}

		private void BindingsChanged()
		{
			if (OnBindingsChanged != null)
			{
				OnBindingsChanged();
			}
		}

		internal void Save(BinaryWriter writer)
		{
			writer.Write(Name);
			writer.Write(regularBindings.Count);
			foreach (BindingSource binding in regularBindings)
			{
				writer.Write((int)binding.BindingSourceType);
				binding.Save(writer);
			}
		}

		/// <summary>Reads the bindings written by Save (after the name) and puts them in place of the current ones.</summary>
		internal static List<BindingSource> ReadBindings(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			if (count < 0)
			{
				throw new InvalidDataException("Bad binding count " + count);
			}
			var result = new List<BindingSource>();
			for (int i = 0; i < count; i++)
			{
				BindingSource binding = BindingSource.Create((BindingSourceType)reader.ReadInt32());
				binding.Load(reader);
				result.Add(binding);
			}
			return result;
		}

		internal void SetBindings(List<BindingSource> loaded)
		{
			foreach (BindingSource binding in regularBindings)
			{
				if (!defaultBindings.Contains(binding))
				{
					binding.BoundTo = null;
				}
			}
			regularBindings.Clear();
			foreach (BindingSource binding in loaded)
			{
				// A default binding read back is the default itself, so ResetBindings keeps working.
				BindingSource known = defaultBindings.Find(x => x == binding);
				BindingSource use = known ?? binding;
				if (!regularBindings.Contains(use))
				{
					regularBindings.Add(use);
					use.BoundTo = this;
				}
			}
			BindingsChanged();
		}
	}

	/// <summary>A stick made of four actions (left, right, down, up).</summary>
	public class PlayerTwoAxisAction : TwoAxisInputControl
	{
		private readonly PlayerAction negativeXAction;
		private readonly PlayerAction positiveXAction;
		private readonly PlayerAction negativeYAction;
		private readonly PlayerAction positiveYAction;

		public PlayerActionSet Owner { get; private set; }

		internal PlayerTwoAxisAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
		{
			this.negativeXAction = negativeXAction;
			this.positiveXAction = positiveXAction;
			this.negativeYAction = negativeYAction;
			this.positiveYAction = positiveYAction;
			Owner = positiveXAction != null ? positiveXAction.Owner : null;
		}
	}
}
