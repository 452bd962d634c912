/*
 * Adds an empty FindParticles context-menu action to the breakable object behaviour.
 */
using UnityEngine;

public class BreakableBoxBehaviour : BreakableObjectBehaviour
{
    [ContextMenu("FindParticles")]
    public void FindParticles()
    {

    }
}
