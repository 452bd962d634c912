/*
 * Pairs an InControl keyboard key with the sprite shown for it.
 */
using System;
using UnityEngine;

namespace EvsaLin.Platforms
{
	[Serializable]
	public class KeyboardButtonsEntry
	{
		public InControl.Key button;

		public Sprite sprite;
	}
}
