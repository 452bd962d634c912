/*
 * Thief agent that stores the visitor generator it was given and, when killed, asks that generator
 * to remove it.
 */
using UnityEngine;

[RequireComponent(typeof(ThiefVisitorMind))]
[RequireComponent(typeof(PolyNav2DBody))]
public class Thief : Agent,IVisitor
{
    private VisitorGenerator _visitorGenerator;

    public void SetVisitorGenerator(VisitorGenerator visitorGenerator)
    {
        _visitorGenerator = visitorGenerator;
    }

    protected override void OnKill()
    {
        _visitorGenerator.RemoveVisitor(this);
    }
}
