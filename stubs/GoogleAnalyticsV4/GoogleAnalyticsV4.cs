// Stand-in for the Google Analytics for Unity plug-in (GoogleAnalyticsV4 and its hit builders
// EventHitBuilder, ItemHitBuilder, ExceptionHitBuilder): nothing is sent anywhere. Hits logged during
// a session wait in a queue that DispatchHits empties, as the plug-in's dispatcher does.
using System.Collections.Generic;
using UnityEngine;

public class EventHitBuilder
{
	public string EventCategory = "";
	public string EventAction = "";
	public string EventLabel = "";
	public long EventValue;

	public EventHitBuilder SetEventCategory(string eventCategory)
	{
		EventCategory = eventCategory;
		return this;
	}

	public EventHitBuilder SetEventAction(string eventAction)
	{
		EventAction = eventAction;
		return this;
	}

	public EventHitBuilder SetEventLabel(string eventLabel)
	{
		EventLabel = eventLabel;
		return this;
	}

	public EventHitBuilder SetEventValue(long eventValue)
	{
		EventValue = eventValue;
		return this;
	}
}

public class ItemHitBuilder
{
	public string TransactionID = "";
	public string Name = "";
	public string SKU = "";
	public double Price;
	public long Quantity;

	public ItemHitBuilder SetTransactionID(string transactionID)
	{
		TransactionID = transactionID;
		return this;
	}

	public ItemHitBuilder SetName(string name)
	{
		Name = name;
		return this;
	}

	public ItemHitBuilder SetSKU(string sku)
	{
		SKU = sku;
		return this;
	}

	public ItemHitBuilder SetPrice(double price)
	{
		Price = price;
		return this;
	}

	public ItemHitBuilder SetQuantity(long quantity)
	{
		Quantity = quantity;
		return this;
	}
}

public class ExceptionHitBuilder
{
	public string ExceptionDescription = "";

	public ExceptionHitBuilder SetExceptionDescription(string exceptionDescription)
	{
		ExceptionDescription = exceptionDescription;
		return this;
	}
}

public class GoogleAnalyticsV4 : MonoBehaviour
{
	private readonly List<object> pendingHits = new List<object>();
	private bool sessionStarted;

	public void StartSession()
	{
		sessionStarted = true;
	}

	public void StopSession()
	{
		sessionStarted = false;
	}

	/// <summary>Sends the queued hits: here they are only dropped from the queue.</summary>
	public void DispatchHits()
	{
		pendingHits.Clear();
	}

	public void LogScreen(string title)
	{
		Queue(title);
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		LogEvent(new EventHitBuilder().SetEventCategory(eventCategory).SetEventAction(eventAction).SetEventLabel(eventLabel).SetEventValue(value));
	}

	public void LogEvent(EventHitBuilder builder)
	{
		Queue(builder);
	}

	public void LogItem(ItemHitBuilder builder)
	{
		Queue(builder);
	}

	public void LogException(ExceptionHitBuilder builder)
	{
		Queue(builder);
	}

	// Hits outside a session are dropped, as the plug-in does before StartSession.
	private void Queue(object hit)
	{
		if (sessionStarted)
		{
			pendingHits.Add(hit);
		}
	}
}
