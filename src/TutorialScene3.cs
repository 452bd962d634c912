/// <summary>
/// The last tutorial scene: the first day in the town, where a New Game+ slot also begins. The town
/// is handed to the player (panels, pause and the HUD come back) and the scene ends when that day
/// turns. While it runs the pause menu may leave to the main menu, which the earlier scenes forbid.
/// </summary>
public class TutorialScene3 : TutorialScene
{
	private bool _subscribed;
	private DayTime _startDayTime;

	public override void StartScene()
	{
		GUIManager.Instance.canOpenPause = true;
		GUIManager.Instance.canOpenPanels = true;
		if (HUDManager.Instance)
		{
			HUDManager.Instance.ShowAll();
		}

		if (TimeManagerV2.Instance)
		{
			_startDayTime = TimeManagerV2.Instance.CurrrentDayTime;
			TimeManagerV2.Instance.OnDayTimeChange += OnDayTimeChange;
			_subscribed = true;
		}
	}

	/// <summary>
	/// A repeat of the same time of day (a slot reload announces it again) does not end the scene.
	/// </summary>
	private void OnDayTimeChange(DayTime dayTime)
	{
		if (dayTime == _startDayTime)
		{
			return;
		}
		Unsubscribe();
		EndScene();
	}

	public override void InterruptScene()
	{
		Unsubscribe();
	}

	public override void Dispose()
	{
		Unsubscribe();
	}

	private void Unsubscribe()
	{
		if (_subscribed && TimeManagerV2.Instance)
		{
			TimeManagerV2.Instance.OnDayTimeChange -= OnDayTimeChange;
		}
		_subscribed = false;
	}
}
