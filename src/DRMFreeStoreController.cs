/*
 * Store controller for the DRM-free build; asking it to open the store to DLC does nothing.
 */
using EvsaLin.Platforms;
public class DRMFreeStoreController : IStoreController
{
    public void OpenStoreToDLC()
    {
    }
}
