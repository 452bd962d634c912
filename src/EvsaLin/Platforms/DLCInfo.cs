/*
 * Data asset describing one DLC; BaseDLCController loads it from the bundle asset whose name ends
 * in info.asset and checks its minGameVersion.
 */
using UnityEngine;

namespace EvsaLin.Platforms
{
    [CreateAssetMenu(menuName = "EvsaLin/Platforms/DLC Info")]
    public class DLCInfo : ScriptableObject
    {
        public string internalId;
        public string displayNameKey;
        public SupportedPlatforms platform;
        public string platformId;
        public string minGameVersion;
        public string category;
    }
}
