// Stand-in for the Unity engine (UnityEngine.AsyncOperation, ResourceRequest, AssetBundleRequest,
// AssetBundleCreateRequest): a load that finishes on a later frame; coroutines can yield it.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		Action<AsyncOperation> completedHandlers;
		bool done;
		float progressValue;

		public bool isDone { get { return done; } }
		public bool allowSceneActivation { get; set; } = true;

		internal void SetProgress(float p) { progressValue = p; }

		internal void Complete()
		{
			if (done) return;
			done = true;
			progressValue = 1f;
			Action<AsyncOperation> h = completedHandlers;
			completedHandlers = null;
			if (h != null) h(this);
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Func<Object> loader;
		internal Object result;
		internal bool loaded;

		// Reading asset before the load is done finishes it at once, as in the engine.
		public Object asset
		{
			get
			{
				Finish();
				return result;
			}
		}

		internal void Finish()
		{
			if (!loaded)
			{
				loaded = true;
				result = loader != null ? loader() : null;
			}
			Complete();
		}
	}

	public class AssetBundleRequest : ResourceRequest
	{
		internal Func<Object[]> allLoader;
		Object[] all;

		public new Object asset { get { return base.asset; } }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal Func<AssetBundle> loader;
		AssetBundle bundle;
		bool loaded;

		public AssetBundle assetBundle
		{
			get
			{
				Finish();
				return bundle;
			}
		}

		internal void Finish()
		{
			if (!loaded)
			{
				loaded = true;
				bundle = loader != null ? loader() : null;
			}
			Complete();
		}
	}
}
