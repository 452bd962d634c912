/*
 * Makes a visitor agent keep a reference to its VisitorGenerator, set after spawning, so that when
 * killed it removes itself from that generator's list.
 */
using UnityEngine;

//comportamiento basico de visitante

[RequireComponent (typeof (VisitorMind))]
[RequireComponent (typeof (PolyNav2DBody))]
public class Visitor : Agent, IVisitor
{
	private VisitorGenerator _visitorGenerator;

	public void SetVisitorGenerator(VisitorGenerator visitorGenerator)
	{
		 _visitorGenerator = visitorGenerator;
	}

	protected override void OnKill()
	{
		if (_visitorGenerator)
		{
			_visitorGenerator.RemoveVisitor (this);
		}
	}
}
