/*
 * Static access point to the running platform's services. The single instance is created on first
 * use; until Init runs, every service accessor returns null and IsControllerInitialized is false.
 * Init wires up the Steam implementations: the SteamManager instance is the controller, cloud save
 * and achievements come from GetOrAddComponent on it, and the file system, store and DLC
 * controllers are plain objects. Init also sets CurrentPlatform, and a second call only logs.
 */
namespace EvsaLin.Platforms
{
    public class Platform
    {
        private static Platform _instance;

        private bool m_Initialized;

        private IPlatformController m_Controller;
        private IPersistenFilesController m_CloudSave;
        private IAchievementController m_Achievements;
        private IStreamingFilesController m_FileSystem;
        private IDLCController m_DLC;
        private IStoreController m_StoreController;
        
        /// <summary>
        /// A public static field, so any code can change it; Init sets it to STEAM.
        /// </summary>
        public static SupportedPlatforms CurrentPlatform;

        private static Platform Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Platform();
                }
                return _instance;
            }
        }

        public static IPlatformController Controller
        {
            get
            {
                return Instance.m_Controller;
            }
        }

        public static IPersistenFilesController CloudSave
        {
            get
            {
                return Instance.m_CloudSave;
            }
        }

        public static IAchievementController Achievements
        {
            get
            {
                return Instance.m_Achievements;
            }
        }

        public static IStreamingFilesController FileSystem
        {
            get
            {
                return Instance.m_FileSystem;
            }
        }

        public static IDLCController DLC
        {
            get
            {
                return Instance.m_DLC;
            }
        }

        public static IStoreController StoreController
        {
            get
            {
                return Instance.m_StoreController;
            }
        }

        /// <summary>
        /// m_Initialized is checked first, so before Init the null controller is never
        /// dereferenced.
        /// </summary>
        public static bool IsControllerInitialized => Instance.m_Initialized && Instance.m_Controller.Initialized;

        public static void Init()
        {
            if (Instance.m_Initialized)
            {
                UnityEngine.Debug.Log("Platform - Aleady Initialized");
                return;
            }

            var steamManager = SteamManager.Instance;
            Instance.m_Controller = steamManager;
            Instance.m_CloudSave = steamManager.GetOrAddComponent<SteamCloudSaveController>();
            Instance.m_Achievements = steamManager.GetOrAddComponent<CustomSteamAchievementController>();
            Instance.m_FileSystem = new StandaloneFileSystemController();
            Instance.m_StoreController = new SteamStoreController();
            Instance.m_DLC = new SteamDLCController();

            CurrentPlatform = SupportedPlatforms.STEAM;

            UnityEngine.Debug.Log("Platform - Initialized");
            // Set last, after every service is assigned, so IsControllerInitialized cannot report
            // true while a service is still missing.
            Instance.m_Initialized = true;
        }
    }
}
