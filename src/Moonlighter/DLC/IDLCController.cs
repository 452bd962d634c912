using EvsaLin.Platforms;

namespace Moonlighter.DLC
{
    /// <summary>
    /// The game-content side of a DLC, held in GameManager.dlcControllers. The game enables it for
    /// a slot only through a valid (owned) handle: CanManageDLC, then OnSlotLoaded, then Enable.
    /// </summary>
    public interface IDLCController
    {
        bool CanManageDLC(DLCHandle handle);
        void OnSlotLoaded(GameSlot slot);
        void Enable();
        void Disable();
    }
}
