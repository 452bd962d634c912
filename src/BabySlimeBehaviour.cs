/*
 * Baby slime enemy that keeps the inherited behaviour, turns off falling into holes, and on death
 * adds one to the HeroStatistics counter picked by babySlimeCulture.
 */
using UnityEngine;

public class BabySlimeBehaviour : EnemyBehaviour
{
	public CommonEnemyCulture babySlimeCulture;

    public override void Init()
    {
        // Assigned before base.Init() so the value is already in place when the base setup runs.
        fallInHoles = false;
        base.Init();
    }

    protected override void OnDeath()
    {
        base.OnDeath();

		// Cultures without a case here record no statistic beyond the base death handling.
		switch (babySlimeCulture)
		{
            case CommonEnemyCulture.Golem:
                HeroStatistics.Instance.RegisterGolemBabySlimeDeath();
                break;

            case CommonEnemyCulture.Forest:
                HeroStatistics.Instance.RegisterForestBabySlimeDeath();
                break;

            case CommonEnemyCulture.Desert:
                HeroStatistics.Instance.RegisterDesertBabySlimeDeath();
                break;

            case CommonEnemyCulture.Tech:
                HeroStatistics.Instance.RegisterTechBabySlimeDeath();
                break;

            default:
                break;
		}
    }
}
