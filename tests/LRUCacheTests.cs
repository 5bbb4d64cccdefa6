/*
 * Tests a two-entry LRU cache whose factory records in made each key it builds, so a rebuild after
 * eviction shows up there. The last test checks that SortedEventableList puts an item ahead of its
 * equals.
 */
using System.Collections.Generic;
using Xunit;
using Zalsatec.Binding.Collections;
using Counted = System.Collections.ObjectModel.ObservableCollection<int>;

namespace Zalsatec.Caching.Tests
{
	public class LRUCacheTests
	{
		private readonly List<int> made = new List<int>();

		private LRUCache<int, string> Create()
		{
			return new LRUCache<int, string>(2, key =>
			{
				this.made.Add(key);
				return "v" + key;
			});
		}

		[Fact]
		public void GetKeepsTheReusedEntryAndEvictsTheOther()
		{
			LRUCache<int, string> cache = this.Create();
			cache.Get(1);
			cache.Get(2);
			Assert.Equal("v1", cache.Get(1));
			// Key 1 was used last, so 2 is expected to be evicted here, and the final Get(2)
			// rebuilds it.
			cache.Get(3);
			cache.Get(1);
			cache.Get(2);
			Assert.Equal(new[] { 1, 2, 3, 2 }, this.made);
		}

		[Fact]
		public void TryGetFindsWithoutTheFactoryAndMarksUsed()
		{
			LRUCache<int, string> cache = this.Create();
			cache.Get(1);
			cache.Get(2);
			string value;
			Assert.True(cache.TryGet(1, out value));
			Assert.Equal("v1", value);
			// TryGet(1) marked 1 as used, so 2 is the one evicted.
			cache.Get(3);
			Assert.True(cache.TryGet(1, out value));
			Assert.False(cache.TryGet(2, out value));
			// A miss leaves value at its default, which is null for string.
			Assert.Null(value);
			Assert.Equal(new[] { 1, 2, 3 }, this.made);
		}

		[Fact]
		public void DeleteRemovesTheEntry()
		{
			LRUCache<int, string> cache = this.Create();
			cache.Get(1);
			Assert.True(cache.Delete(1));
			Assert.False(cache.Delete(1));
		}

		[Fact]
		public void ClearEmptiesTheCache()
		{
			LRUCache<int, string> cache = this.Create();
			cache.Get(1);
			cache.Clear();
			string value;
			Assert.False(cache.TryGet(1, out value));
		}

		[Fact]
		public void ListPutsAnItemBeforeItsEquals()
		{
			SortedEventableList<Counted> list = SortedEventableListBuilder.Create<Counted>().OrderByDescending(x => x.Count).Build();
			Counted first = new Counted();
			Counted second = new Counted();
			list.Add(first);
			list.Add(second);
			// Both counts are 0, so the later add goes ahead of its equal.
			Assert.Same(second, list[0]);
			first.Add(0);
			// first now counts 1 against 0, so its change moves it to the front.
			Assert.Same(first, list[0]);
			second.Add(0);
			// Both counts are now 1, and second moves ahead of its equal.
			Assert.Same(second, list[0]);
		}
	}
}
