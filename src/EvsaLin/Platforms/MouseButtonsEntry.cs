/*
 * Pairs an InControl mouse button with the sprite shown for it.
 */
using System;
using UnityEngine;

namespace EvsaLin.Platforms
{
	[Serializable]
	public class MouseButtonsEntry
	{
		public InControl.Mouse button;

		public Sprite sprite;
	}
}
