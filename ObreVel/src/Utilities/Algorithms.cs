/*
 * Generic helpers that scan a sequence once with a predicate to filter, count or find items, and
 * that edit an IList in place. The value-based finders and the set tests reuse the predicate
 * FindIndex, and Assign reuses Insert after clearing.
 */
using System;
using System.Collections.Generic;

namespace ObreVel.Utilities
{
	static public class Algorithms
	{
		/// <summary>
		/// Lazy: the predicate runs only while the result is enumerated.
		/// </summary>
		static public IEnumerable<T> Where<T>(IEnumerable<T> enumerable, Predicate<T> predicate)
		{
			foreach (var value in enumerable)
				if (predicate(value))
					yield return value;
		}

		static public int Count<T>(IEnumerable<T> enumerable, Predicate<T> predicate)
		{
			var count = 0;
			foreach (var value in enumerable)
				if (predicate(value))
					++count;
			return count;
		}

		static public T Find<T>(IEnumerable<T> enumerable, T val)
		{
			return Find(enumerable, x => x.Equals(val));
		}

		static public int FindIndex<T>(IEnumerable<T> enumerable, T val)
		{
			return FindIndex(enumerable, x => x.Equals(val));
		}

		static public T Find<T>(IEnumerable<T> enumerable, Predicate<T> predicate)
		{
			foreach (var value in enumerable)
				if (predicate(value))
					return value;
			// No match yields default(T), which a matching null or zero also returns.
			return default(T);
		}

		static public int FindIndex<T>(IEnumerable<T> enumerable, Predicate<T> predicate)
		{
			var index = 0;
			foreach (var value in enumerable)
			{
				if (predicate(value))
					return index;
				++index;
			}
			return -1;
		}

		static public void Insert<T>(IList<T> dest, int at, IEnumerable<T> enumerable)
		{
			var index = 0;
			foreach (var val in enumerable)
			{
				// Offsetting by the running index keeps source order: at 2 with [a, b] puts a at 2
				// and b at 3.
				dest.Insert(at + index, val);
				++index;
			}
		}

		static public IList<T> Assign<T>(IList<T> dst, IEnumerable<T> src)
		{
			dst.Clear();
			Algorithms.Insert(dst, 0, src);
			return dst;
		}

		static public void ForEach<T>(IEnumerable<T> enumerable, Action<T> action)
		{
			foreach (var value in enumerable)
				action(value);
		}

		static public void RemoveAll<T>(IList<T> lst, Predicate<T> pred)
		{
			// Walking from the end means a removal only shifts entries already checked.
			for (var i = lst.Count - 1; i >= 0; --i)
				if (pred(lst[i]))
					lst.RemoveAt(i);
		}

		static public bool IsSubset<T>(IEnumerable<T> col1, IEnumerable<T> col2)
		{
			// True when no item of col1 is missing from col2, so an empty col1 gives true.
			return Algorithms.FindIndex(col1, x => Algorithms.FindIndex(col2, x) < 0) < 0;
		}

		static public bool EqualSets<T>(ICollection<T> col1, ICollection<T> col2)
		{
			return Algorithms.IsSubset(col1, col2) && col1.Count == col2.Count;
		}
	}
}
