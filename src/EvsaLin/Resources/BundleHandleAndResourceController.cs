/*
 * Caches AssetBundle handles by full path and loads bundles through them.
 * ResourceController.GetBundle returns the same BundleHandle for the same path, so all callers
 * share one load state. A handle loads from file synchronously or hands itself to BundleLoader for
 * an async load, and it raises its events when loading ends. Because BundleHandle is a
 * CustomYieldInstruction, a coroutine can yield on it until isLoadingBundle turns false. The asset
 * lookup methods work only after the bundle is loaded and return null before that.
 */
using UnityEngine;
using System.IO;
using UnityEngine.Networking;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLin;

namespace EvsaLin.Resources
{
    public class BundleHandle : CustomYieldInstruction
    {
        public string path;
        public AssetBundle bundle;
        public event Action<AssetBundle> OnBundleLoaded;
        public event Action<string> OnBundleLoadedFailed;

        public bool isLoadingBundle = false;

        public bool loadingSucess = false;
        public bool loadingFailed = false;
        public string loadingFailedLog;
        /// <summary>
        /// A coroutine that yields this handle stays suspended while isLoadingBundle is true.
        /// </summary>
        public override bool keepWaiting
        {
            get { return isLoadingBundle; }
        }

        /// <summary>
        /// Caches the asset names before notifying listeners. If the load failed, bundle is null
        /// and listeners receive null.
        /// </summary>
        internal void ThrowOnBundleLoaded()
        {
            if (bundle)
            {
                _assetNames = bundle.GetAllAssetNames();
            }
            if (OnBundleLoaded != null) OnBundleLoaded(bundle);
        }

        internal void ThrowOnBundleLoadedFailed()
        {
            if (OnBundleLoadedFailed != null) OnBundleLoadedFailed(loadingFailedLog);
        }

        /// <summary>
        /// Does nothing when the bundle is already loaded or a load is in progress, so repeated
        /// calls start only one load.
        /// </summary>
        public void LoadBundleAsync()
        {
            if ((bundle == null) && !isLoadingBundle)
            {
                BundleLoader.LoadBundle(this);
            }
        }

        public void LoadBundleSync()
        {
            if ((bundle == null) && !isLoadingBundle)
            {
                // AssetBundle.LoadFromFile returns null when the file can't be loaded; the loaded
                // event is still raised in that case.
                bundle = AssetBundle.LoadFromFile(path);
                ThrowOnBundleLoaded();
            }
        }

        /// <summary>
        /// With unloadAssets false, objects already loaded from the bundle stay alive. True
        /// destroys them as well. Clearing bundle lets the handle load again later.
        /// </summary>
        public void UnloadBundle(bool unloadAssets = false)
        {
            if (bundle)
            {
                loadingSucess = false;
                bundle.Unload(unloadAssets);
                bundle = null;
            }
        }

        public T[] LoadAllAssetsContaining<T>(string path) where T : UnityEngine.Object
        {
            if (ResourceController.verbose == ResourceController.Verbose.Normal)
            {
                Debug.LogFormat("BundleHandler.LoadAllAssetsContaining({0})", path);
            }

            if (bundle == null)
            {
                if (ResourceController.verbose == ResourceController.Verbose.Normal)
                {
                    Debug.LogFormat("  bundle not loaded");
                }

                return null;
            }

            return bundle.LoadAllAssetsContaining<T>(path);
        }

        public AssetBundleRequest[] LoadAllAssetsAsyncContaining<T>(string path) where T : UnityEngine.Object
        {
            if (ResourceController.verbose == ResourceController.Verbose.Normal)
            {
                Debug.LogFormat("BundleHandler.LoadAllAssetsAsyncContaining({0})", path);
            }

            if (bundle == null)
            {
                if (ResourceController.verbose == ResourceController.Verbose.Normal)
                {
                    Debug.LogFormat("  bundle not loaded");
                }

                return null;
            }

            AssetBundleRequest[] request = null;
            // Lowercased because GetAllAssetNames returns lowercase paths. "Items/Sword" becomes
            // "items/sword" and matches both "assets/items/sword.prefab" and
            // "assets/items/swordbig.prefab".
            path = path.ToLower();

            string[] names = bundle.GetAllAssetNames();
            string[] matches = System.Array.FindAll(names, item => item.Contains(path));
            // Returns one request per matching name, in the bundle's name order, or null when
            // nothing matches.
            if (matches != null && matches.Length > 0)
            {
                request = new AssetBundleRequest[matches.Length];
                for (int i = 0; i < matches.Length; i++)
                {
                    request[i] = bundle.LoadAssetAsync<T>(matches[i]);
                }
            }

            return request;
        }

        public T LoadAssetContaining<T>(string path) where T : UnityEngine.Object
        {
            if (ResourceController.verbose == ResourceController.Verbose.Normal)
            {
                Debug.LogFormat("BundleHandler.LoadAssetContaining({0})", path);
            }

            if (bundle == null)
            {
                if (ResourceController.verbose == ResourceController.Verbose.Normal)
                {
                    Debug.LogFormat("  bundle not loaded");
                }

                return null;
            }

            return bundle.LoadAssetContaining<T>(path);
        }

        string[] _assetNames;
    }

    public class ResourceController
    {
        /// <summary>
        /// Keyed by full path; each key maps to exactly one handle, created on its first request.
        /// </summary>
        static Dictionary<string, BundleHandle> m_Bundles = new Dictionary<string, BundleHandle>();
        public enum Verbose
        {
            None = 0,
            Normal = 1
        }

        public static BundleHandle GetBundle(string path, string name)
        {
            string fullPath = path + Path.DirectorySeparatorChar + name;

            BundleHandle bundle;
            if (!m_Bundles.TryGetValue(fullPath, out bundle))
            {
                bundle = new BundleHandle();
                bundle.path = fullPath;
                m_Bundles.Add(fullPath, bundle);
            }

            return bundle;
        }

        public static BundleHandle GetBundle(string name)
        {
            // For example, "ui" resolves to the AssetBundles folder under streamingAssetsPath
            // followed by "ui".
            string fullPath = DEFAULT_ASSETBUNDLE_PATH + Path.DirectorySeparatorChar + name;

            BundleHandle bundle;
            if (!m_Bundles.TryGetValue(fullPath, out bundle))
            {
                bundle = new BundleHandle();
                bundle.path = fullPath;
                m_Bundles.Add(fullPath, bundle);
            }

            return bundle;
        }

        /// <summary>
        /// Coroutine that waits for the Resources request, then passes the result cast to T. The
        /// callback gets null when the asset is missing or of another type.
        /// </summary>
        public static IEnumerator LoadResourceAsync<T>(string path, Action<T> callback = null) where T : UnityEngine.Object
        {
            ResourceRequest req = UnityEngine.Resources.LoadAsync<T>(path);
            yield return req;

            if (callback != null)
                callback(req.asset as T);
        }

        /// <summary>
        /// Set to Normal to log each BundleHandle lookup and any attempt made before the bundle is
        /// loaded.
        /// </summary>
        public static Verbose verbose = Verbose.None;

        static string DEFAULT_ASSETBUNDLE_PATH = Application.streamingAssetsPath + Path.DirectorySeparatorChar + "AssetBundles";
        static string EDITOR_ASSETBUNDLE_PATH = Application.dataPath + Path.DirectorySeparatorChar + "StreamingAssets" + Path.DirectorySeparatorChar + "AssetBundles";
    }
}
