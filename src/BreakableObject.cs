/*
 * Breakable prop built as an enemy. On death it can rebuild the navigation map, then it turns off
 * its nav agent.
 */
using DarkTonic.MasterAudio;
using EvsaLin.Platforms;
using UnityEngine;

public class BreakableObject : Enemy
{
    public string prefabName;
    public bool regeneratePolynavOnDestroy = true;
    // Start is called before the first frame update
    void Start()
    {
        Init(prefabName);
        Awake();
        enemyStats.OnDeath += BreakableDeath;
    }

    void BreakableDeath()
    {
        if (regeneratePolynavOnDestroy)
        {
            // Rebuilds the navigation map so paths can go through the space the broken object no
            // longer blocks.
            PolyNav2D.current.GenerateMap(true);
        }

        if (navAgent) navAgent.enabled = false;
    }
}
