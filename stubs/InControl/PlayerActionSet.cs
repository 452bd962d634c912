// Stand-in for the InControl input plug-in (InControl.PlayerActionSet): the base of a game's set of
// actions. It creates the actions, finds them by name, resets them to their default bindings, and
// saves the bindings to a string and loads them back (the options keep that string). No input device
// is read here, so nothing is pressed and LastInputType stays None.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using UnityEngine;

namespace InControl
{
	public abstract class PlayerActionSet
	{
		// "BIND" and the layout version at the head of saved data.
		private const uint DataHeader = 0x444E4942;
		private const ushort DataVersion = 1;

		private readonly List<PlayerAction> actions = new List<PlayerAction>();
		private readonly Dictionary<string, PlayerAction> actionsByName = new Dictionary<string, PlayerAction>();
		private readonly List<OneAxisInputControl> oneAxisActions = new List<OneAxisInputControl>();
		private readonly List<TwoAxisInputControl> twoAxisActions = new List<TwoAxisInputControl>();

		public event Action<BindingSourceType> OnLastInputTypeChanged;

		public InputDevice Device { get; set; }
		public bool Enabled { get; set; }
		public bool PreventInputWhileListeningForBinding { get; set; }
		public BindingListenOptions ListenOptions = new BindingListenOptions();
		public BindingSourceType LastInputType { get; private set; }

		internal PlayerAction ListeningAction { get; private set; }

		protected PlayerActionSet()
		{
			Enabled = true;
			PreventInputWhileListeningForBinding = true;
			LastInputType = BindingSourceType.None;
			Actions = actions.AsReadOnly();
		}

		public ReadOnlyCollection<PlayerAction> Actions { get; private set; }

		/// <summary>The set's own device, else the active one.</summary>
		public InputDevice ActiveDevice
		{
			get { return Device ?? InputManager.ActiveDevice; }
		}

		protected PlayerAction CreatePlayerAction(string name)
		{
			return new PlayerAction(name, this);
		}

		internal void AddPlayerAction(PlayerAction action)
		{
			if (actionsByName.ContainsKey(action.Name))
			{
				throw new InvalidOperationException("Action '" + action.Name + "' already exists in this set.");
			}
			actions.Add(action);
			actionsByName.Add(action.Name, action);
		}

		protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
		{
			var action = new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
			twoAxisActions.Add(action);
			return action;
		}

		/// <summary>The action of that name, or null.</summary>
		public PlayerAction GetPlayerActionByName(string actionName)
		{
			PlayerAction action;
			return actionName != null && actionsByName.TryGetValue(actionName, out action) ? action : null;
		}

		internal bool HasBinding(BindingSource binding)
		{
			foreach (PlayerAction action in actions)
			{
				if (action.HasBinding(binding))
				{
					return true;
				}
			}
			return false;
		}

		internal void RemoveBinding(BindingSource binding)
		{
			foreach (PlayerAction action in actions)
			{
				action.RemoveBinding(binding);
			}
		}

		internal void ListenForBindingWith(PlayerAction action)
		{
			if (action != null && ListeningAction != null && ListeningAction != action)
			{
				ListeningAction.StopListeningForBinding();
			}
			ListeningAction = action;
		}

		/// <summary>Puts every action back to its default bindings.</summary>
		public void Reset()
		{
			foreach (PlayerAction action in actions)
			{
				action.ResetBindings();
			}
		}

		/// <summary>Ends listening for a binding; the set is no longer used.</summary>
		public void Destroy()
		{
			if (ListeningAction != null)
			{
				ListeningAction.StopListeningForBinding();
			}
		}

		/// <summary>The bindings of every action, as a base-64 string that Load reads back.</summary>
		public string Save()
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new BinaryWriter(stream, Encoding.UTF8))
				{
					writer.Write(DataHeader);
					writer.Write(DataVersion);
					writer.Write(actions.Count);
					foreach (PlayerAction action in actions)
					{
						action.Save(writer);
					}
				}
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>
		/// Gives each action named in data the bindings saved for it; actions it does not name keep
		/// theirs. Data that can't be read is reported and the defaults are restored.
		/// </summary>
		public void Load(string data)
		{
			if (data == null)
			{
				return;
			}
			try
			{
				var loaded = new List<KeyValuePair<string, List<BindingSource>>>();
				using (var stream = new MemoryStream(Convert.FromBase64String(data)))
				using (var reader = new BinaryReader(stream, Encoding.UTF8))
				{
					if (reader.ReadUInt32() != DataHeader)
					{
						throw new InvalidDataException("Unknown data format.");
					}
					ushort version = reader.ReadUInt16();
					if (version != DataVersion)
					{
						throw new InvalidDataException("Unknown data format version: " + version);
					}
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						string name = reader.ReadString();
						loaded.Add(new KeyValuePair<string, List<BindingSource>>(name, PlayerAction.ReadBindings(reader)));
					}
				}
				foreach (var entry in loaded)
				{
					PlayerAction action = GetPlayerActionByName(entry.Key);
					if (action != null)
					{
						action.SetBindings(entry.Value);
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Provided state could not be loaded:\n" + e.Message);
				Reset();
			}
		}
	}
}
