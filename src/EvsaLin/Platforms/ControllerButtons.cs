/*
 * Asset mapping InControl controller inputs, keyboard keys and mouse buttons to the sprites shown
 * for them, plus default keyboard sprites. Each typed indexer scans its array in order and returns
 * the first entry whose button matches, or null if none matches.
 */
using UnityEngine;

namespace EvsaLin.Platforms
{
	[CreateAssetMenu(menuName = "Scriptables/Platform/ControllerButtons")]
	public class ControllerButtons : ScriptableObject
	{
		public int Count
		{
			get
			{
				return this.buttons.Length;
			}
		}

		public ControllerButtonsEntry this[InControl.InputControlType key]
		{
			get
			{
				for (int i = 0; i < this.buttons.Length; i++)
				{
					if (this.buttons[i].button == key)
					{
						return this.buttons[i];
					}
				}
				return null;
			}
		}

		public KeyboardButtonsEntry this[InControl.Key key]
		{
			get
			{
				for (int i = 0; i < this.keyboardButtons.Length; i++)
				{
					if (this.keyboardButtons[i].button == key)
					{
						return this.keyboardButtons[i];
					}
				}
				return null;
			}
		}

		public MouseButtonsEntry this[InControl.Mouse key]
		{
			get
			{
				for (int i = 0; i < this.mouseButtons.Length; i++)
				{
					if (this.mouseButtons[i].button == key)
					{
						return this.mouseButtons[i];
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Positional access to controller entries only. Count reads the same array, so valid
		/// indexes run from 0 to Count minus 1.
		/// </summary>
		public ControllerButtonsEntry this[int i]
		{
			get
			{
				return this.buttons[i];
			}
		}

		public ControllerButtonsEntry[] buttons;

		public KeyboardButtonsEntry[] keyboardButtons;

		public MouseButtonsEntry[] mouseButtons;

		public Sprite defaultKeyboardSprite;

		public Sprite defaultKeyboardOutlineSprite;
	}
}
