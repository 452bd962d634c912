/*
 * Platform controller for DRM-free builds; it reports itself initialized at once.
 */
using UnityEngine;

namespace EvsaLin.Platforms
{
    public class DRMFreeManager : IPlatformController
    {
        public bool Initialized => true;
    }
}
