/*
 * Caches one factory-made value per key and evicts the entry used longest ago once the count
 * reaches the limit. A dictionary finds entries by key, and a list ordered by last use picks which
 * entry to evict. Both collections change together under a lock on the list, and evicted or
 * cleared values that implement IDisposable are disposed.
 */
using Zalsatec.Binding.Collections;
using Zalsatec.Binding.Object;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsatec.Caching
{
	public sealed class LRUCache<K, V>
	{
		private readonly int maxCache;
		private readonly Func<K, V> factory;

		/// <summary>
		/// Entries are kept in descending LastUse order, so the last index holds the entry used
		/// longest ago.
		/// </summary>
		private SortedEventableList<CacheEntry> cache = 
		SortedEventableListBuilder.Create<CacheEntry>().OrderByDescending(x => x.LastUse).Build();
		private Dictionary<K, CacheEntry> dictionary = new Dictionary<K, CacheEntry>();

		public LRUCache(int maxCache,Func<K,V> factory)
		{
			this.factory = factory;
			this.maxCache = maxCache;
		}

		public bool Delete(K key)
		{
			lock(this.cache)
			{
				CacheEntry r;
				if(this.dictionary.TryGetValue(key,out r))
				{
					dictionary.Remove(key);
					cache.Remove(r);
					return true;
				}else
				{
					return false;
				}
			}
		}

		public V Get(K key)
		{
			lock(this.cache)
			{
				CacheEntry r;
				if(this.dictionary.TryGetValue(key,out r))
				{
					// Refreshes the timestamp that decides eviction order.
					r.LastUse = DateTime.Now;
					return r.Value;
				}else
				{
					// With maxCache 2 and entries A and B, Get(C) removes the older entry from
					// both collections before C is added.
					if(cache.Count == this.maxCache)
					{
						CacheEntry lastEntry = cache[cache.Count - 1];
						dictionary.Remove(lastEntry.Key);
						cache.RemoveAt(cache.Count - 1);
						(lastEntry.Value as IDisposable)?.Dispose();

					}
					r = new CacheEntry()
					{
						LastUse = DateTime.Now,
						Key = key,
						Value = factory(key)
					};
					cache.Add(r);
					dictionary[key] = r;
					return r.Value;
				}
			}
		}

		public bool TryGet(K key, out V result)
		{
			lock(this.cache)
			{
				CacheEntry r;
				if(this.dictionary.TryGetValue(key, out r))
				{
					r.LastUse = DateTime.Now;
					result = r.Value;
					return true;
				}else
				{
					result = default(V);
					return false;
				}
			}

		}

		public void Clear()
		{
			lock(this.cache)
			{
				if(cache.Count > 0)
				{
					// Only the first value is tested, and if it is disposable every entry is
					// disposed.
					if(cache[0].Value is IDisposable)
					{
						for(int i = 0;i < cache.Count;i++)
						{
							(cache[i].Value as IDisposable)?.Dispose();
						}
					}

				}
				cache.Clear();
				this.dictionary.Clear();
			}
		}

		/// <summary>
		/// Pairs a key with its value and a bindable last-use timestamp.
		/// </summary>
		private class CacheEntry : BindableObject
		{
			private BindableHolder<DateTime> lastUse;

			public DateTime LastUse
			{
				get
				{
					return lastUse.Value;
				}
				set
				{
					lastUse.Value = value;
				}
			}

			public V Value { get; set; }

			public K Key { get; set; }
		}

	}
}
