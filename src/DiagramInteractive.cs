/*
 * Readable diagram whose warning sign shows until read, unless the defeated boss culture is
 * Developer.
 */
using EvsaLin.Platforms;
using EvsaLin.Languages.I2;
using UnityEngine;

public class DiagramInteractive : MonoBehaviour, IActionable
{

	#region Instance Fields
	public GameObject WarningSignal;
	#endregion
	#region Methods
	private void Start()
    {
		WarningSignal.SetActive(GameManager.Instance.bossDefeatedCulture != ItemMaster.Culture.Developer);
	}

	public void ShowDiagram()
	{
		WarningSignal.SetActive(false);
		GUIManager.Instance.GoToDiagramPanel();
	}

	#region Interface
	public string GetInstantActionText()
	{

		return Localization.Get("GUI/ACTION_TRIGGER_READ");
	}

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsInstantActionBlocked()
	{
		// Reading is blocked while any inventory is open.
		return GUIManager.Instance.currentInventory != null;
	}

    public bool IsLongPressedActionBlocked()
    {
        return false;
    }

    #endregion
    #endregion
}
