public class StartTrigger : EffectTrigger
{
	private void Start()
	{
		// Applies once, when Unity starts this component.
		TriggerApply();
	}
}
