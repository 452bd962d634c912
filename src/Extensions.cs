using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared helpers of the game: random picks and set-like adds on lists, text formatting and
/// wrapping, 2D vector and angle math, hierarchy helpers on game objects and transforms, and the
/// extension forms of the asset bundle and sprite tween helpers.
/// Every random pick uses UnityEngine.Random, so it follows the engine's seed.
/// </summary>
public static class Extensions
{
	#region Collections

	/// <summary>
	/// A random item among the first max items (all of them when max is null). An empty list gives
	/// default(T), which generation code checks for.
	/// </summary>
	public static T GetRandom<T>(this IList<T> list, int? max = null)
	{
		int count = list.Count;
		if (max.HasValue && max.Value < count)
		{
			count = max.Value;
		}
		if (count <= 0)
		{
			return default(T);
		}
		return list[UnityEngine.Random.Range(0, count)];
	}

	/// <summary>
	/// A random item among those that match the predicate (all of them when it is null), or
	/// default(T) when none does.
	/// </summary>
	public static T GetRandom<T>(this IEnumerable<T> source, Predicate<T> predicate = null)
	{
		List<T> candidates = new List<T>();
		foreach (T item in source)
		{
			if (predicate == null || predicate(item))
			{
				candidates.Add(item);
			}
		}
		return candidates.GetRandom();
	}

	/// <summary>
	/// A random valid index of the list, or -1 when it is empty.
	/// </summary>
	public static int GetRandomIndex<T>(this IList<T> list)
	{
		return list.Count == 0 ? -1 : UnityEngine.Random.Range(0, list.Count);
	}

	/// <summary>
	/// Shuffles the list in place (Fisher-Yates).
	/// </summary>
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	/// <summary>
	/// Adds the item only when the list does not contain it yet; true when it was added.
	/// </summary>
	public static bool AddUnique<T>(this List<T> list, T item)
	{
		if (list.Contains(item))
		{
			return false;
		}
		list.Add(item);
		return true;
	}

	/// <summary>
	/// Adds, in order, each item the list does not contain yet.
	/// </summary>
	public static void AddRangeUnique<T>(this List<T> list, IEnumerable<T> items)
	{
		foreach (T item in items)
		{
			list.AddUnique(item);
		}
	}

	/// <summary>
	/// The indexes of every item that matches, in ascending order.
	/// </summary>
	public static List<int> FindAllIndexes<T>(this List<T> list, Predicate<T> match)
	{
		List<int> indexes = new List<int>();
		for (int i = 0; i < list.Count; i++)
		{
			if (match(list[i]))
			{
				indexes.Add(i);
			}
		}
		return indexes;
	}

	/// <summary>
	/// A new list with the items that match, in order.
	/// </summary>
	public static List<T> Where<T>(this List<T> list, Predicate<T> match)
	{
		return list.FindAll(match);
	}

	/// <summary>
	/// Calls the action with every item, in order.
	/// </summary>
	public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
	{
		foreach (T item in source)
		{
			action(item);
		}
	}

	/// <summary>
	/// Calls the action with every key and value. It runs over a copy of the entries, so the
	/// action may change the dictionary.
	/// </summary>
	public static void ForEach<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<TKey, TValue> action)
	{
		foreach (KeyValuePair<TKey, TValue> pair in new List<KeyValuePair<TKey, TValue>>(dictionary))
		{
			action(pair.Key, pair.Value);
		}
	}

	/// <summary>
	/// True when the collection is null or has no items.
	/// </summary>
	public static bool IsEmpty<T>(this ICollection<T> collection)
	{
		return collection == null || collection.Count == 0;
	}

	#endregion

	#region Strings

	/// <summary>
	/// string.Format with this string as the format.
	/// </summary>
	public static string FormatAs(this string format, params object[] args)
	{
		return string.Format(format, args);
	}

	/// <summary>
	/// Breaks the text into lines of at most maxLineLength characters. Existing line breaks are
	/// kept, lines are broken between words, and a word longer than a line (as in scripts written
	/// without spaces) is cut into pieces of the line length.
	/// </summary>
	public static string[] SplitLines(this string text, int maxLineLength)
	{
		List<string> lines = new List<string>();
		if (text == null)
		{
			return lines.ToArray();
		}
		foreach (string paragraph in text.Split('\n'))
		{
			string line = string.Empty;
			foreach (string word in paragraph.Split(' '))
			{
				string rest = word;
				while (rest.Length > maxLineLength && maxLineLength > 0)
				{
					if (line.Length > 0)
					{
						lines.Add(line);
						line = string.Empty;
					}
					lines.Add(rest.Substring(0, maxLineLength));
					rest = rest.Substring(maxLineLength);
				}
				if (line.Length == 0)
				{
					line = rest;
				}
				else if (line.Length + 1 + rest.Length <= maxLineLength)
				{
					line += " " + rest;
				}
				else
				{
					lines.Add(line);
					line = rest;
				}
			}
			lines.Add(line);
		}
		return lines.ToArray();
	}

	/// <summary>
	/// The color stored under this key in the constants file.
	/// </summary>
	public static Color GetColor(this string key)
	{
		return Constants.GetColor(key);
	}

	#endregion

	#region Vectors and angles

	/// <summary>
	/// The direction of an angle in degrees, counterclockwise from the right: 0 gives (1, 0) and 90
	/// gives (0, 1). Normalized unless asked not to be.
	/// </summary>
	public static Vector3 GetVectorFromAngle(this float angle, bool normalized = true)
	{
		float radians = angle * Mathf.Deg2Rad;
		Vector3 direction = new Vector3(Mathf.Cos(radians), Mathf.Sin(radians), 0f);
		return normalized ? direction.normalized : direction;
	}

	/// <summary>
	/// The angle in degrees, from 0 up to 360, turning counterclockwise from one vector to the
	/// other: from (1, 0) to (0, 1) is 90 and to (0, -1) is 270.
	/// </summary>
	public static float GetAngleFromVector(this Vector2 from, Vector2 to)
	{
		float cross = from.x * to.y - from.y * to.x;
		float dot = from.x * to.x + from.y * to.y;
		float angle = Mathf.Atan2(cross, dot) * Mathf.Rad2Deg;
		if (angle < 0f)
		{
			angle += 360f;
		}
		return angle;
	}

	/// <summary>
	/// The vector turned counterclockwise by the angle in degrees; normalized unless asked not to
	/// be.
	/// </summary>
	public static Vector2 RotateVector(this Vector2 vector, float angle, bool normalized = true)
	{
		return ((Vector3)vector).RotateVector(angle, normalized);
	}

	/// <summary>
	/// The vector turned counterclockwise by the angle in degrees, keeping its length.
	/// </summary>
	public static Vector2 Rotate(this Vector2 vector, float angle)
	{
		return vector.RotateVector(angle, false);
	}

	/// <summary>
	/// The vector turned counterclockwise around the z axis by the angle in degrees; normalized
	/// unless asked not to be.
	/// </summary>
	public static Vector3 RotateVector(this Vector3 vector, float angle, bool normalized = true)
	{
		float radians = angle * Mathf.Deg2Rad;
		float cos = Mathf.Cos(radians);
		float sin = Mathf.Sin(radians);
		Vector3 rotated = new Vector3(vector.x * cos - vector.y * sin, vector.x * sin + vector.y * cos, vector.z);
		return normalized ? rotated.normalized : rotated;
	}

	/// <summary>
	/// The distance counted along the axes, |dx| + |dy|: points at the same distance form a
	/// diamond.
	/// </summary>
	public static float DiamondDistance(this Vector3 a, Vector3 b)
	{
		return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
	}

	/// <summary>
	/// The unit vector along the vector's larger axis, keeping its sign: (3, -5) gives (0, -1). A
	/// tie goes to the x axis; the zero vector stays zero.
	/// </summary>
	public static Vector2 NormalizeOneDimensional(this Vector2 vector)
	{
		if (vector.x == 0f && vector.y == 0f)
		{
			return Vector2.zero;
		}
		if (Mathf.Abs(vector.x) >= Mathf.Abs(vector.y))
		{
			return new Vector2(Mathf.Sign(vector.x), 0f);
		}
		return new Vector2(0f, Mathf.Sign(vector.y));
	}

	/// <summary>
	/// The normal of a direction: the direction turned 90 degrees counterclockwise.
	/// </summary>
	public static Vector2 Normal(Vector2 direction)
	{
		return new Vector2(-direction.y, direction.x);
	}

	/// <summary>
	/// True when the two rectangles overlap.
	/// </summary>
	public static bool Intersect(this Rect rect, Rect other)
	{
		return rect.xMin < other.xMax && rect.xMax > other.xMin && rect.yMin < other.yMax && rect.yMax > other.yMin;
	}

	#endregion

	#region Game objects and transforms

	public static RectTransform GetRectTransform(this GameObject gameObject)
	{
		return gameObject.transform as RectTransform;
	}

	public static RectTransform GetRectTransform(this Component component)
	{
		return component.transform as RectTransform;
	}

	public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
	{
		T component = gameObject.GetComponent<T>();
		if (component == null)
		{
			component = gameObject.AddComponent<T>();
		}
		return component;
	}

	public static T GetOrAddComponent<T>(this Component component) where T : Component
	{
		return component.gameObject.GetOrAddComponent<T>();
	}

	/// <summary>
	/// The first component of the object that implements the interface, or null.
	/// </summary>
	public static T GetInterface<T>(this GameObject gameObject) where T : class
	{
		return gameObject.GetComponent<T>();
	}

	/// <summary>
	/// Instantiates the prefab as a child of the object, on the object's layer. The copy keeps the
	/// prefab's local position, rotation and scale unless resetTransform is set, which puts it at
	/// the parent's origin with no rotation and unit scale.
	/// </summary>
	public static GameObject AddChild(this GameObject parent, GameObject prefab, bool resetTransform = false)
	{
		GameObject child = UnityEngine.Object.Instantiate(prefab, parent.transform, false);
		child.layer = parent.layer;
		if (resetTransform)
		{
			child.transform.Reset();
		}
		return child;
	}

	public static GameObject AddChild(this Component parent, GameObject prefab, bool resetTransform = false)
	{
		return parent.gameObject.AddChild(prefab, resetTransform);
	}

	/// <summary>
	/// Creates a new object with the given components as a child of the object, on the object's
	/// layer; resetTransform puts it at the parent's origin with no rotation and unit scale.
	/// </summary>
	public static GameObject AddChild(this GameObject parent, string name, bool resetTransform = false, params Type[] components)
	{
		GameObject child = new GameObject(name, components);
		child.transform.SetParent(parent.transform, !resetTransform);
		child.layer = parent.layer;
		if (resetTransform)
		{
			child.transform.Reset();
		}
		return child;
	}

	public static GameObject AddChild(this Component parent, string name, bool resetTransform = false, params Type[] components)
	{
		return parent.gameObject.AddChild(name, resetTransform, components);
	}

	/// <summary>
	/// A new child with a RectTransform, placed at the parent's origin.
	/// </summary>
	public static GameObject AddRectChild(this GameObject parent, string name)
	{
		return parent.AddChild(name, true, typeof(RectTransform));
	}

	/// <summary>
	/// Eases a copy of the value to the end value over the duration; the copy is all it changes.
	/// </summary>
	public static Tweener DoFloat(this float value, float endValue, float duration)
	{
		return DOTween.To(() => value, x => value = x, endValue, duration);
	}

	/// <summary>
	/// Zero local position, no local rotation, unit local scale.
	/// </summary>
	public static void Reset(this Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// The objects of the direct children, in child order.
	/// </summary>
	public static GameObject[] GetAllChilds(this Transform transform)
	{
		GameObject[] children = new GameObject[transform.childCount];
		for (int i = 0; i < children.Length; i++)
		{
			children[i] = transform.GetChild(i).gameObject;
		}
		return children;
	}

	/// <summary>
	/// The RectTransform of the child at the index.
	/// </summary>
	public static RectTransform GetChildRect(this Transform transform, int index)
	{
		return transform.GetChild(index) as RectTransform;
	}

	#endregion

	#region Asset bundles

	public static T LoadAssetContaining<T>(this AssetBundle bundle, string filter) where T : UnityEngine.Object
	{
		return AssetBundleUtils.LoadAssetContaining<T>(bundle, filter);
	}

	public static T[] LoadAllAssetsContaining<T>(this AssetBundle bundle, string filter) where T : UnityEngine.Object
	{
		return AssetBundleUtils.LoadAllAssetsContaining<T>(bundle, filter);
	}

	public static AssetBundleRequest LoadAssetAsyncContaining<T>(this AssetBundle bundle, string filter) where T : UnityEngine.Object
	{
		return AssetBundleUtils.LoadAssetAsyncContaining<T>(bundle, filter);
	}

	#endregion
}
