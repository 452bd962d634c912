/*
 * Wraps a GoogleAnalyticsV4 component as a scene singleton. Awake keeps the first instance, and
 * Start opens the session and begins sending hits on a fixed interval. The Log methods pass
 * screens, events, purchases and exceptions straight through, and quitting closes the session.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsManager : MonoBehaviour
{
	public static GoogleAnalyticsManager Instance;

	public GoogleAnalyticsV4 googleAnalytics;

	public bool isTesting;

	public float hitDispatcherTime = 20f;

	private void Awake()
	{
		// A second copy destroys its whole GameObject, so Instance stays on the first one.
		if (Instance != null)
		{
			Object.Destroy(base.gameObject);
		}
		else
		{
			Instance = this;
		}
	}

	private void Start()
	{
		googleAnalytics.StartSession();
		StartCoroutine(DispatchHits(hitDispatcherTime));
		if (isTesting)
		{
			// Sample hits are sent only when isTesting is set in the inspector.
			TestLogs();
		}
	}

	private void TestLogs()
	{
		Debug.Log("Testing Google Analytics");
		LogScreen("Menu Screen");
		LogEvent("Achievement", "Unlocked", "Slay 10 dragons", 5L);
		LogSinglePurchase("compraTestId", "ItemId", "ItemName", 30f, 1L);
	}

	public void LogEvent(EventHitBuilder hit)
	{
		googleAnalytics.LogEvent(hit);
	}

	public void LogEvent(string category, string action, string label, long value, Dictionary<string, object> amplitudeProperties = null)
	{
		googleAnalytics.LogEvent(category, action, label, value);
	}

	public void LogScreen(string screenName)
	{
		googleAnalytics.LogScreen(screenName);
	}

	public void LogSinglePurchase(string transactionId, string boughtItemId, string boughtItemName, float price, long quanity)
	{
		googleAnalytics.LogItem(new ItemHitBuilder().SetTransactionID(transactionId).SetSKU(boughtItemId).SetName(boughtItemName)
			.SetPrice(price)
			.SetQuantity(quanity));
	}

	public void LogException(string exceptionMessage)
	{
		googleAnalytics.LogException(new ExceptionHitBuilder().SetExceptionDescription(exceptionMessage));
	}

	private IEnumerator DispatchHits(float time)
	{
		// Sends queued hits at once, then again every time seconds. The loop ends only when Unity
		// stops the coroutine, for example when this object is disabled or destroyed.
		while (true)
		{
			googleAnalytics.DispatchHits();
			yield return new WaitForSeconds(time);
		}
	}

	private void OnApplicationQuit()
	{
		googleAnalytics.StopSession();
	}
}
