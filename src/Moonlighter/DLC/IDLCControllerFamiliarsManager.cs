namespace Moonlighter.DLC
{
    /// <summary>
    /// A DLC controller that adds familiars; null while it has none to show.
    /// </summary>
    public interface IDLCControllerFamiliarsManager
    {
        FamiliarSlotGUIResources GetGUIResources();
    }
}
