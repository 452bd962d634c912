/// <summary>
/// Something the hero can act on through an action trigger: an instant action (a press) and a
/// long-pressed one (a hold). The trigger shows each prompt with its text, greyed out while the
/// action is blocked.
/// </summary>
public interface IActionable
{
	string GetInstantActionText();

	string GetLongPressedActionText();

	bool IsInstantActionBlocked();

	bool IsLongPressedActionBlocked();
}
