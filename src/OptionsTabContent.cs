/*
 * Base for a tab body that OptionsPanel and OptionsTab load, save and select per platform.
 */
using UnityEngine;

public abstract class OptionsTabContent : MonoBehaviour 
{
    public OptionsTab _ownerTab;

    public abstract void Load ();
    public abstract void Save();
    public abstract void Select();
}
