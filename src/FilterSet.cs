/*
 * Keeps items in a SortedSet, so they stay ordered by the default comparer for T and duplicates
 * are dropped on Add. The emptiness flag is fixed at construction and does not follow the item
 * count, since Add never changes it. ContainsItemWith scans every item with the given comparer
 * instead of the set's ordered lookup.
 */
using System.Collections.Generic;
using System.Linq;
internal sealed class FilterSet<T> : IMembershipSet<T>
{
   private bool isEmpty;
   private SortedSet<T> items;

   public FilterSet(bool isEmpty)
   {
      this.isEmpty = isEmpty;
      this.items = new SortedSet<T>();
   }

   public bool IsEmpty() => this.isEmpty;

   public SortedSet<T> GetItems() => this.items;

   public void Add(T item) => this.items.Add(item);

   internal void AddRange(ICollection<T> collection)
   {
      foreach (T item in collection)
         this.Add(item);
   }

   public bool ContainsItem(T item) => this.items.Contains(item);

   public bool ContainsItemWith(T item, IEqualityComparer<T> comparer) => this.items.Contains<T>(item, comparer);
}
