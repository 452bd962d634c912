/// <summary>
/// Applies the effect whenever current health falls below the last value seen, starting from the
/// health read at Enable. A rise only updates the stored value. Two such triggers are equal
/// whenever the base check passes.
/// </summary>
public class PlayerDamagedTrigger : EffectTrigger
{
	private float _lastHealth;

	public override void Enable()
	{
		HeroMerchant.Instance.heroMerchantStats.currentHealth.OnStateUpdated += CurrentHealth_OnStateUpdated;
		_lastHealth = HeroMerchant.Instance.heroMerchantStats.currentHealth.Value;
	}

	private void CurrentHealth_OnStateUpdated(float health)
	{
		if (health < _lastHealth)
		{
			TriggerApply();
		}
		_lastHealth = health;
	}

	public override void Disable()
	{
		HeroMerchant.Instance.heroMerchantStats.currentHealth.OnStateUpdated -= CurrentHealth_OnStateUpdated;
	}

	public override bool IsEqualTo(EffectTrigger other)
	{
		if (base.IsEqualTo(other))
		{
			return other is PlayerDamagedTrigger;
		}
		return false;
	}
}
