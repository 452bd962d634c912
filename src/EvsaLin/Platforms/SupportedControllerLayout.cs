namespace EvsaLin.Platforms
{
	/// <summary>
	/// Button prompt layouts. The value indexes ControllerButtonsEntry.sprites; COUNT also stands
	/// for "the current layout".
	/// </summary>
	public enum SupportedControllerLayout
	{
		KEYBOARD,
		XBOX_ONE,
		PLAYSTATION_4,
		SWITCH,
		GENERIC,
		COUNT
	}
}
