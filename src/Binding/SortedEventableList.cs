/*
 * Keeps an observable collection sorted: inserts ignore the caller's index and go where PlaceOf
 * puts them, and an item that raises PropertyChanged is moved back into place. The builder
 * supplies a comparison that orders by a key, largest first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Zalsatec.Binding.Collections
{
	/// <summary>
	/// Keeps its items in order, each before its equals, and moves an item whose PropertyChanged fires.
	/// </summary>
	public sealed class SortedEventableList<T> : ObservableCollection<T>
	{
		private readonly Comparison<T> comparison;

		public SortedEventableList(Comparison<T> comparison)
		{
			this.comparison = comparison;
		}

		private int PlaceOf(T item)
		{
			// Counts the items that sort strictly before item, in a linear scan; equals aren't
			// counted, so item lands ahead of them. Under descending keys, items 3 and 1 with a
			// new 1 give place 1.
			return this.Items.Count(x => this.comparison(x, item) < 0);
		}

		protected override void InsertItem(int index, T item)
		{
			// The requested index is discarded.
			base.InsertItem(this.PlaceOf(item), item);
			if(item is INotifyPropertyChanged notify)
			{
				notify.PropertyChanged += this.ItemChanged;
			}
		}

		protected override void RemoveItem(int index)
		{
			this.Unlisten(this[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach(T item in this.Items)
			{
				this.Unlisten(item);
			}
			base.ClearItems();
		}

		private void Unlisten(T item)
		{
			if(item is INotifyPropertyChanged notify)
			{
				notify.PropertyChanged -= this.ItemChanged;
			}
		}

		private void ItemChanged(object sender, PropertyChangedEventArgs e)
		{
			T item = (T)sender;
			// Any property change triggers this, whichever property it names.
			this.MoveItem(this.IndexOf(item), this.PlaceOf(item));
		}
	}

	public static class SortedEventableListBuilder
	{
		public static SortedEventableListBuilder<T> Create<T>()
		{
			return new SortedEventableListBuilder<T>();
		}
	}

	public sealed class SortedEventableListBuilder<T>
	{
		private Comparison<T> comparison;

		public SortedEventableListBuilder<T> OrderByDescending<TKey>(Func<T, TKey> key)
		{
			// The arguments are swapped, so larger keys sort first; a later call replaces the
			// earlier comparison.
			this.comparison = (a, b) => Comparer<TKey>.Default.Compare(key(b), key(a));
			return this;
		}

		public SortedEventableList<T> Build()
		{
			return new SortedEventableList<T>(this.comparison);
		}
	}
}
