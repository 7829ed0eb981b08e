/*
 * Extension helpers for collections and dictionaries: random pick, removal and replacement through
 * an IIntRandom that falls back to a shared instance, bounded and wrapping index access, typed
 * dictionary lookups with fallbacks, a coroutine runner that flattens nested enumerators and
 * reports exceptions, and reshaping a flat array into a 2D grid. The random helpers check for null
 * or empty input first, index IList directly and walk other collections with ElementAt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public static class ListExtensions
{
	/// <summary>
	/// Shared default used whenever a caller passes no random source.
	/// </summary>
	private static readonly IIntRandom SystemRandom = new SystemRandom();

	/// Returns a random item from the list.
	/// This supports all enumerable types, including IDictionary
	/// for example, KeyValuePair&lt;int, List&lt;string&gt;&gt;
	public static T GetRandomItem<T>(this ICollection<T> input, IIntRandom random = null)
	{
		if (random == null)
		{
			random = SystemRandom;
		}

		if (input.IsNullOrEmpty())
		{
			return default;
		}

		var randomIndex = random.Range(0, input.Count);

		return input is IList<T> list ? list[randomIndex] : input.ElementAt(randomIndex);
	}

	/// Returns a random item from the list.
	/// This supports all enumerable types, including IDictionary
	/// for example, KeyValuePair&lt;int, List&lt;string&gt;&gt;
	public static T GetRandomItem<T>(this ICollection<T> input, int maxIndex, IIntRandom random = null)
	{
		if (random == null)
		{
			random = SystemRandom;
		}

		if (input.IsNullOrEmpty())
		{
			return default;
		}

		// maxIndex narrows the range: with 10 items and maxIndex 3 the pick comes from Range(0,
		// 3), while a larger maxIndex is cut down to Count.
		var valueIndex = random.Range(0, Math.Min(input.Count, maxIndex));

		return input is IList<T> list ? list[valueIndex] : input.ElementAt(valueIndex);

	}

	/// Removes a random item from the list
	public static bool RemoveRandomItem<T>(this ICollection<T> input, IIntRandom random = null)
	{
		if (random == null)
		{
			random = SystemRandom;
		}

		if (input.IsNullOrEmpty())
		{
			return false;
		}

		var valueIndex = random.Range(0, input.Count);

		if (input is IList<T> list)
		{
			list.RemoveAt(valueIndex);
			return true;
		}

		// Collections without an index, such as sets, are found by enumeration and then removed by
		// value.
		var valueToRemove = input.ElementAt(valueIndex);
		input.Remove(valueToRemove);

		return true;
	}

	public static bool ReplaceRandom<T>(this IList<T> input, T newItem, IIntRandom random = null)
	{
		if (input.IsNullOrEmpty())
		{
			return false;
		}

		if (random == null)
		{
			random = SystemRandom;
		}

		var randomIndex = random.Range(0, input.Count);

		input[randomIndex] = newItem;
		return true;
	}

	public static T ElementAtOrFirst<T>(this IList<T> list, int index)
	{
		// An out-of-range index falls back to the first element, or to default when the list is
		// empty.
		return 0 <= index && index < list.Count
			       ? list.ElementAt(index)
			       : list.FirstOrDefault();
	}

	public static T ElementAtOrLast<T>(this IList<T> list, int index)
	{
		return 0 <= index && index < list.Count
			       ? list.ElementAt(index)
			       : list.LastOrDefault();
	}

	public static T NextElementOrFirst<T>(this List<T> list, Predicate<T> findCurrent)
	{
		if (list.Count <= 0)
		{
			return list.FirstOrDefault();
		}

		// FindIndex gives -1 when nothing matches, so the result is then the first element; the
		// modulo also wraps the last one, e.g. a match at index 2 of 3 gives 3 % 3 = 0.
		var currentIndex = list.FindIndex(findCurrent) + 1;

		return list[currentIndex % list.Count];
	}

	public static T NextElementOrFirst<T>(this IList<T> list, T current)
	{
		if (list.Count <= 0)
		{
			return list.FirstOrDefault();
		}

		var currentIndex = list.IndexOf(current) + 1;

		return list[currentIndex % list.Count];
	}

	public static bool HasElementAt<T>(this IList<T> list, int index)
	{
		return list.Count > 0 && index >= 0 && index < list.Count;
	}

	public static bool TryGetValue<T>(this IList<T> list, int index, out T value)
	{
		value = default;

		if (!HasElementAt(list, index))
		{
			return false;
		}

		value = list[index];
		return true;
	}

	public static IEnumerable<T> Clone<T>(this IEnumerable<T> collection) where  T : ICloneable
	{
		// Select is deferred, so the items are cloned again each time the result is enumerated.
		return collection.Select(item => (T) item.Clone());
	}

	public static T2 GetValue<T1, T2>(this IDictionary<T1, T2> input, T1 key, T2 fallbackValue)
	{
		if (input == null)
		{
			throw new ArgumentNullException(nameof(input));
		}

		if (!input.ContainsKey(key))
		{
			return fallbackValue;
		}

		return input[key];
	}

	public static int GetIntValue<T1>(this IDictionary<T1, object> input, T1 key, int fallbackValue)
	{
		if (input == null)
		{
			throw new ArgumentNullException(nameof(input));
		}

		if (!input.ContainsKey(key))
		{
			return fallbackValue;
		}

		// Stored values go through Convert, so a boxed long or a numeric string also works;
		// anything Convert cannot handle throws.
		return Convert.ToInt32(input[key]);
	}

	public static float GetFloatValue<T1>(this IDictionary<T1, object> input, T1 key, float fallbackValue)
	{
		if (input == null)
		{
			throw new ArgumentNullException(nameof(input));
		}

		if (!input.ContainsKey(key))
		{
			return fallbackValue;
		}

		return Convert.ToSingle(input[key]);
	}

	public static IEnumerator SafeRun(this IEnumerator enumerator, Action<Exception> onException)
	{
		if (enumerator == null)
		{
			onException?.Invoke(new ArgumentNullException(nameof(enumerator)));
		}

		// An explicit stack runs nested coroutines inline. When the current enumerator yields
		// another IEnumerator, that one is pushed and drained first, then its parent resumes. Any
		// other yielded value is passed through to the caller.
		var stack = new Stack<IEnumerator>();
		stack.Push(enumerator);

		while (stack.Count > 0)
		{
			// C# forbids yield return inside a try that has a catch, so the value is captured here
			// and yielded after the try block.
			object next;
			var current = stack.Peek();
			try
			{
				if (!current.MoveNext())
				{
					stack.Pop();
					continue;
				}

				next = current.Current;
			}
			catch (Exception e)
			{
				// The handler runs once and the whole run ends, including every enclosing
				// enumerator still on the stack.
				onException?.Invoke(e);
				yield break;
			}

			if (next is IEnumerator nextEnumerator)
			{
				stack.Push(nextEnumerator);
				continue;
			}

			yield return next;
		}
	}

	public static bool IsEmpty<T>(this ICollection<T> input)
	{
		return input.Count <= 0;
	}

	public static bool IsNullOrEmpty<T>(this ICollection<T> input)
	{
		return input == null || input.Count <= 0;
	}

	public static T2 GetOrDefault<T1, T2>(this IDictionary<T1, T2> input, T1 key, T2 defaultValue = default)
	{
		if (input.IsNullOrEmpty())
		{
			return defaultValue;
		}

		return !input.TryGetValue(key, out var value) ? defaultValue : value;
	}

	public static bool AddUnique<T>(this ICollection<T> input, T item)
	{
		if (input.Contains(item))
		{
			return false;
		}

		input.Add(item);
		return true;
	}

	public static void AddRangeUnique<T>(this ICollection<T> input, ICollection<T> range)
	{
		if (input == null || range == null)
		{
			return;
		}
		
		foreach (var item in range)
		{
			input.AddUnique(item);
		}
	}

	public static bool TryGetValue<T>(this IDictionary<string, object> dict, string key, out T value, T @default = default)
	{
		if (dict != null && dict.ContainsKey(key) && dict[key] != null)
		{
			// Null stored values are skipped, so null entries return false with the default from
			// this method.
			if (dict[key].GetType() == typeof(T))
			{
				value = (T) dict[key];
				return true;
			}

			try
			{
				value = (T) Convert.ChangeType(dict[key], typeof(T));
				return true;
			}
			catch
			{
				// Ignored
			}
		}

		value = @default;
		return false;
	}

	public static bool TryGetValue<T>(this IDictionary<string, T> dict, string key, out T value, T @default = default)
	{
		if (dict != null && dict.ContainsKey(key) && dict[key] != null)
		{
			// The exact-type check fails for values whose runtime type derives from T, so those go
			// through ChangeType instead.
			if (dict[key].GetType() == typeof(T))
			{
				value = dict[key];
				return true;
			}

			try
			{
				value = (T) Convert.ChangeType(dict[key], typeof(T));
				return true;
			}
			catch
			{
				// Ignored
			}
		}

		value = @default;
		return false;
	}

	public static T[,] ConvertTo2D<T>(this T[] input, int width, int height)
	{
		// Fills row by row: with width 3, input index 4 lands at x = 1, y = 1. The input must hold
		// no more than width times height items.
		var arr = new T[width, height];

		for (var i = 0; i < input.Length; i++)
		{
			var y = i / width;
			var x = i % width;

			arr[x, y] = input[i];
		}

		return arr;
	}
}
