using UnityEngine;

/// <summary>
/// Asset slot for an enemy's champion stats; EnemyStats keeps the reference but reads the champion
/// stats from EnemyStatManager.
/// </summary>
public class EnemyStatsContainer : ScriptableObject
{
}
