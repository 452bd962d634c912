/*
 * Asset settings: damage effect prefab, stats name, item damage interval.
 */
using UnityEngine;

[CreateAssetMenu]
public class SlimeDamageAreaInfo : ScriptableObject
{
    public DamageOverTimeEffect damageEffectPrefab;
    public string enemyStatsName;
    public float itemDamageTime;
}
