/*
 * Shop agent for a haggling visitor, which unregisters itself from the VisitorGenerator it was
 * given when it is killed.
 */
using Moonlighter.Shop;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon.Shop
{
	[RequireComponent(typeof(HaggleVisitorMind))]
	[RequireComponent(typeof(PolyNav2DBody))]
	public class HaggleVisitor : Agent, IVisitor
	{
		public bool isMale = true;

		private VisitorGenerator _visitorGenerator;

		public void SetVisitorGenerator(VisitorGenerator visitorGenerator)
		{
			_visitorGenerator = visitorGenerator;
		}

		/// <summary>
		/// Needs SetVisitorGenerator to have been called first.
		/// </summary>
		protected override void OnKill()
		{
			_visitorGenerator.RemoveVisitor(this);			
		}
	}
}
