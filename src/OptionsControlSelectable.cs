using System;
using System.Text;

/// <summary>
/// An entry of the controls tab, where the player rebinds an action. The bindings are kept through
/// GameManager.SaveOptions in the "bindings" and "guiBindings" files that OptionsPanel.Load reads
/// back; OnBindingChange tells the button prompts to redraw.
/// </summary>
public class OptionsControlSelectable : OptionsSelectable
{
	public static event Action OnBindingChange;

	/// <summary>
	/// Stores both action sets as they are bound now and announces the change.
	/// </summary>
	public static void SaveBindings()
	{
		GameManager.SaveOptions("bindings", Encoding.UTF8.GetBytes(InputActionsManager.Instance.actions.Save()));
		if (GUIManager.Instance != null && GUIManager.Instance.input != null)
		{
			GameManager.SaveOptions("guiBindings", Encoding.UTF8.GetBytes(GUIManager.Instance.input.Save()));
		}

		if (OnBindingChange != null)
		{
			OnBindingChange();
		}
	}
}
