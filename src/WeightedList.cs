using System;
using System.Collections.Generic;

/// <summary>
/// Items with weights; a random pick takes each item with a chance proportional to its weight.
/// Items with zero or negative weight are never picked. Picks use UnityEngine.Random, so they
/// follow the engine's seed.
/// </summary>
[Serializable]
public class WeightedList<T>
{
	[Serializable]
	public class WeightedListItem
	{
		public T item;
		public float weight;

		public WeightedListItem(T item, float weight)
		{
			this.item = item;
			this.weight = weight;
		}
	}

	private List<WeightedListItem> _items = new List<WeightedListItem>();

	public int Count
	{
		get { return _items.Count; }
	}

	public void AddItem(T item, float weight)
	{
		_items.Add(new WeightedListItem(item, weight));
	}

	/// <summary>
	/// Removes the first entry holding the item; false when there is none.
	/// </summary>
	public bool RemoveItem(T item)
	{
		int index = _items.FindIndex(x => EqualityComparer<T>.Default.Equals(x.item, item));
		if (index < 0)
		{
			return false;
		}
		_items.RemoveAt(index);
		return true;
	}

	/// <summary>
	/// Replaces the contents with the items, paired by position with the weights. The two must
	/// have the same count.
	/// </summary>
	public void SetItems(IEnumerable<T> items, IEnumerable<float> weights)
	{
		List<T> itemList = new List<T>(items);
		List<float> weightList = new List<float>(weights);
		if (itemList.Count != weightList.Count)
		{
			throw new ArgumentException("WeightedList.SetItems: " + itemList.Count + " items but " + weightList.Count + " weights");
		}
		_items.Clear();
		for (int i = 0; i < itemList.Count; i++)
		{
			AddItem(itemList[i], weightList[i]);
		}
	}

	public void Clear()
	{
		_items.Clear();
	}

	/// <summary>
	/// The weights, in the order the items were added.
	/// </summary>
	public List<float> Weights()
	{
		return _items.ConvertAll(x => x.weight);
	}

	/// <summary>
	/// A weighted random item, or default(T) when the list holds no item with a positive weight.
	/// </summary>
	public T GetRandom()
	{
		return GetRandom(null);
	}

	/// <summary>
	/// A weighted random item among the entries that match (all of them when the predicate is
	/// null), or default(T) when no matching entry has a positive weight.
	/// </summary>
	public T GetRandom(Predicate<WeightedListItem> match)
	{
		List<WeightedListItem> candidates = new List<WeightedListItem>();
		float total = 0f;
		for (int i = 0; i < _items.Count; i++)
		{
			WeightedListItem entry = _items[i];
			if (entry.weight > 0f && (match == null || match(entry)))
			{
				candidates.Add(entry);
				total += entry.weight;
			}
		}
		if (candidates.Count == 0)
		{
			return default(T);
		}
		float roll = UnityEngine.Random.Range(0f, total);
		for (int i = 0; i < candidates.Count; i++)
		{
			if (roll < candidates[i].weight)
			{
				return candidates[i].item;
			}
			roll -= candidates[i].weight;
		}
		// A roll equal to the total lands past the end: it belongs to the last candidate.
		return candidates[candidates.Count - 1].item;
	}
}
