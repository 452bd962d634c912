/*
 * Loads an asset bundle from disk asynchronously on a temporary GameObject. LoadBundle creates the
 * object and calls Init, which resets the handle's flags and starts the load coroutine. The
 * coroutine stores the bundle or the failure on the handle, raises the matching handle event,
 * clears isLoadingBundle and destroys its own GameObject. WWWLoadBundleCoroutine does the same
 * through a file URL and records the request's error text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvsaLin.Resources
{
    public class BundleLoader : MonoBehaviour
    {
        private Coroutine m_Coroutine;

        public static void LoadBundle(BundleHandle handle)
        {
            GameObject go = new GameObject();
            
            go.AddComponent<BundleLoader>().Init(handle);

            // Kept across scene loads so a scene change does not destroy the loader mid-load.
            GameObject.DontDestroyOnLoad(go);
        }

        private void Init(BundleHandle handle)
        {
            handle.isLoadingBundle = true;
            handle.loadingSucess = false;
            handle.loadingFailed = false;
            handle.loadingFailedLog = string.Empty;
            m_Coroutine = StartCoroutine(LoadBundleCoroutine(handle));
        }

        private IEnumerator LoadBundleCoroutine(BundleHandle handle)
        {
            AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(handle.path);
            yield return request;
            // A null assetBundle means the load failed; this path records no error text in the
            // handle.
            if(request.assetBundle)
            {
                handle.bundle = request.assetBundle;
                handle.loadingSucess = true;
                handle.ThrowOnBundleLoaded();
            }
            else
            {
                handle.loadingFailed = true;
                handle.loadingFailedLog = string.Empty;
                handle.ThrowOnBundleLoadedFailed();
            }

            // Cleared after the events fire, so listeners still see isLoadingBundle as true.
            handle.isLoadingBundle = false;

            GameObject.Destroy(this.gameObject);
        }

        private IEnumerator WWWLoadBundleCoroutine(BundleHandle handle)
        {
            WWW www = new WWW("file://" + handle.path);
            yield return www;
            if(string.IsNullOrEmpty(www.error))
            {
                handle.bundle = www.assetBundle;
                handle.loadingSucess = true;
                handle.ThrowOnBundleLoaded();
            }
            else
            {
                handle.loadingFailed = true;
                handle.loadingFailedLog = www.error;
                handle.ThrowOnBundleLoadedFailed();
            }

            handle.isLoadingBundle = false;

            GameObject.Destroy(this.gameObject);
        }
    }
}
