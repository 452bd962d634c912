/*
 * One controller input with its sprites and its outline sprites for keyboard and device display.
 */
using System;
using UnityEngine;

namespace EvsaLin.Platforms
{
	[Serializable]
	public class ControllerButtonsEntry
	{
		public InControl.InputControlType button;

		public Sprite[] sprites;

		public Sprite outlineSpriteKeyboard;

		public Sprite outlineSpriteDevice;
	}
}
