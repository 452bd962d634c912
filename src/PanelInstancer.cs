/*
 * Instantiates UI canvas prefabs under the GUIManager content, loading each one either from
 * Resources or from a DLC bundle, and tracks how many loads are still pending. Awake registers the
 * instance in a shared static list and, if loadOnAwake is set, calls Load, which starts one
 * coroutine per configured entry. Each coroutine raises a counter before its async load and lowers
 * it when done, so IsLoading and the static IsAnyoneLoading report pending work. Each loaded
 * canvas is parented, stretched to fill its parent, has its Panel children initialized, and is
 * recorded so Unload or OnDestroy can destroy it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvsaLin;
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;

public class PanelInstancer : MonoBehaviour
{
	/// <summary>
	/// Holds every live instancer, added in Awake and removed in OnDestroy; IsAnyoneLoading scans
	/// it.
	/// </summary>
	private static List<PanelInstancer> _panelInstancers = new List<PanelInstancer>();

	[Serializable]
	public class PanelData
	{
		public string name;
		public string expectedParentName;
	}

	[Serializable]
	public class DLCPanelData
	{
		public string dlcId;
		public string name;
		public string expectedParentName;
	}


	public bool loadOnAwake = true;


	public List<PanelData> canvasPrefabs;
	public List<DLCPanelData> dlcCanvasPrefabs;

	private List<GameObject> _canvasInstances = new List<GameObject>();
	/// <summary>
	/// Counts coroutines between the start of their async load and the end of setup; IsLoading is
	/// true while it is above zero.
	/// </summary>
	private int _panelsLoading = 0;


	public bool IsLoading { get { return _panelsLoading > 0; } }
	public static bool IsAnyoneLoading 
	{
		get 
		{ 
			// True if at least one registered instancer has a pending load; false when none are
			// registered.
			return _panelInstancers.Exists(x => x.IsLoading);
		} 
	}


	private void Awake()
	{
		_panelInstancers.Add(this);

		if(loadOnAwake)
			Load();
	}


	public void Load()
	{
		// Both lists must be non-null; each entry gets its own coroutine, so loads overlap and can
		// finish in any order.
		for(int i = 0; i < canvasPrefabs.Count; ++i)
			StartCoroutine(LoadCanvas(canvasPrefabs[i]));

		for(int i = 0; i < dlcCanvasPrefabs.Count; ++i)
			StartCoroutine(TryLoadDLCCanvas(dlcCanvasPrefabs[i]));
	}


	private System.Collections.IEnumerator LoadCanvas(PanelData panelData)
	{
		// Without a GUIManager the entry is skipped before the counter is raised, so it never
		// counts as loading.
		if(!GUIManager.Instance)
			yield break;

		_panelsLoading++;

		ResourceRequest resourceRequest = Resources.LoadAsync<GameObject>(panelData.name);
		yield return resourceRequest;

		// A missing asset creates nothing but still reaches the decrement below.
		if(resourceRequest.asset)
		{
			Transform parent = GUIManager.Instance.content.Find(panelData.expectedParentName);
			// When no child under content has the expected name, the child named "Panels" is used
			// instead.
			if(parent == null)
				parent = GUIManager.Instance.content.Find("Panels");

			GameObject canvasGO = Instantiate(resourceRequest.asset as GameObject);
			canvasGO.transform.SetParent(parent, false);
			yield return null;
			RectTransform rect = canvasGO.GetRectTransform();
			rect.Reset();
			// Anchors at 0 and 1 with zero position and size delta make the canvas fill its parent
			// exactly.
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.anchoredPosition = Vector2.zero;
			rect.sizeDelta = Vector2.zero;

			Panel[] canvasPanels = canvasGO.GetComponentsInChildren<Panel>();
			foreach(Panel pnl in canvasPanels)
				pnl.Init();

			_canvasInstances.Add(canvasGO);
		}

		_panelsLoading--;
	}

	private System.Collections.IEnumerator TryLoadDLCCanvas(DLCPanelData panelData)
	{
		if (!GUIManager.Instance)
			yield break;

		DLCHandle dlcHandle = Platform.DLC.GetByName(panelData.dlcId);
		// An unknown or invalid DLC is skipped without touching the counter.
		if (dlcHandle == null || !dlcHandle.IsValid)
			yield break;

		_panelsLoading++;

		var resourceRequest = dlcHandle.bundle.LoadAssetAsyncContaining<GameObject>(panelData.name);
		yield return resourceRequest;


		if (resourceRequest.asset)
		{
			Transform parent = GUIManager.Instance.content.Find(panelData.expectedParentName);
			if (parent == null)
				parent = GUIManager.Instance.content.Find("Panels");

			GameObject canvasGO = Instantiate(resourceRequest.asset as GameObject);
			canvasGO.transform.SetParent(parent, false);
			yield return null;
			RectTransform rect = canvasGO.GetRectTransform();
			rect.Reset();
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.anchoredPosition = Vector2.zero;
			rect.sizeDelta = Vector2.zero;

			Panel[] canvasPanels = canvasGO.GetComponentsInChildren<Panel>();
			foreach (Panel pnl in canvasPanels)
				pnl.Init();

			_canvasInstances.Add(canvasGO);
		}

		_panelsLoading--;
	}

	private void OnDestroy()
	{
		_panelInstancers.Remove(this);

		Unload();
	}


	public void Unload()
	{
		// Destroyed entries fail the Unity null check and are skipped; the list is not cleared, so
		// it keeps references to destroyed objects.
		for(int i = 0; i < _canvasInstances.Count; ++i)
		{
			if(_canvasInstances[i])
				Destroy(_canvasInstances[i]);
		}
	}
}
