/*
 * Agent for a quest visitor that asks the VisitorGenerator that made it to drop it when killed.
 */
using UnityEngine;

[RequireComponent(typeof(QuestVisitorMind))]
[RequireComponent(typeof(PolyNav2DBody))]
public class QuestVisitor : Agent, IVisitor
{
    private VisitorGenerator _visitorGenerator;
    public bool isMale = true;

    public void SetVisitorGenerator(VisitorGenerator visitorGenerator)
    {
        _visitorGenerator = visitorGenerator;
    }

    protected override void OnKill()
    {
        // SetVisitorGenerator must have run before the visitor is killed.
        _visitorGenerator.RemoveVisitor(this);
    }
}
