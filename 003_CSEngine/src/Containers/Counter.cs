using System.Collections.Generic;

namespace CS.Engine.Containers
{
	/// <summary>
	/// Counts items, merging those that are Equal into the first one added; Items keep the order
	/// in which each distinct item was first seen.
	/// </summary>
	public class Counter<T>
	{
		public class Entry
		{
			internal Entry(T item)
			{
				Object = item;
			}

			public T Object { get; }

			public int Count { get; internal set; }
		}

		private readonly List<Entry> _items = new List<Entry>();
		private readonly Dictionary<T, Entry> _index = new Dictionary<T, Entry>();

		public IReadOnlyList<Entry> Items => _items;

		public void Add(T item)
		{
			Add(item, 1);
		}

		public void Add(T item, int count)
		{
			if (!_index.TryGetValue(item, out var entry))
			{
				entry = new Entry(item);
				_items.Add(entry);
				_index.Add(item, entry);
			}
			entry.Count += count;
		}

		public void Add(Counter<T> other)
		{
			foreach (var entry in other.Items)
				Add(entry.Object, entry.Count);
		}
	}
}
