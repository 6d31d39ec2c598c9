// Stands in for Inv.DistinctList<T> of the Inv framework: an ordered list that holds each item at most once.
using System.Collections;

namespace Inv
{
    public sealed class DistinctList<T> : IList<T>, IReadOnlyList<T>
    {
        public DistinctList()
        {
            this.ItemList = new List<T>();
            this.ItemSet = new HashSet<T>();
        }
        public DistinctList(int capacity)
        {
            this.ItemList = new List<T>(capacity);
            this.ItemSet = new HashSet<T>(capacity);
        }
        public DistinctList(IEnumerable<T> Items)
            : this()
        {
            AddRange(Items);
        }

        public int Count => ItemList.Count;
        public T this[int Index]
        {
            get => ItemList[Index];
            set
            {
                var Old = ItemList[Index];
                if (ItemSet.Contains(value) && !EqualityComparer<T>.Default.Equals(Old, value))
                    throw new InvalidOperationException("DistinctList already holds " + value + ".");
                ItemSet.Remove(Old);
                ItemSet.Add(value);
                ItemList[Index] = value;
            }
        }

        // An item already in the list is not added a second time.
        public void Add(T Item)
        {
            if (ItemSet.Add(Item))
                ItemList.Add(Item);
        }
        public void AddRange(IEnumerable<T> Items)
        {
            foreach (var Item in Items)
                Add(Item);
        }
        public void AddArray(params T[] ItemArray) => AddRange(ItemArray);
        public void Insert(int Index, T Item)
        {
            if (ItemSet.Add(Item))
                ItemList.Insert(Index, Item);
        }
        public bool Contains(T Item) => ItemSet.Contains(Item);
        public int IndexOf(T Item) => ItemSet.Contains(Item) ? ItemList.IndexOf(Item) : -1;
        public bool Remove(T Item) => ItemSet.Remove(Item) && ItemList.Remove(Item);
        public void RemoveAt(int Index)
        {
            ItemSet.Remove(ItemList[Index]);
            ItemList.RemoveAt(Index);
        }
        public int RemoveAll(Predicate<T> Match)
        {
            ItemSet.RemoveWhere(Match);
            return ItemList.RemoveAll(Match);
        }
        public T RemoveFirst()
        {
            var Result = ItemList[0];
            RemoveAt(0);
            return Result;
        }
        public void Clear()
        {
            ItemList.Clear();
            ItemSet.Clear();
        }
        // Takes the item at FromIndex out and puts it back at ToIndex.
        public void Move(int FromIndex, int ToIndex)
        {
            var Item = ItemList[FromIndex];
            ItemList.RemoveAt(FromIndex);
            ItemList.Insert(ToIndex, Item);
        }
        // Puts NewItem in the place of OldItem.
        public void Replace(T OldItem, T NewItem) => this[ItemList.IndexOf(OldItem)] = NewItem;
        public void Sort(Comparison<T> Comparison) => ItemList.Sort(Comparison);
        public T Find(Predicate<T> Match) => ItemList.Find(Match);
        public bool Exists(Predicate<T> Match) => ItemList.Exists(Match);
        public void CopyTo(T[] Array, int Index) => ItemList.CopyTo(Array, Index);

        // Walks by index, so items added during the walk are visited too.
        public IEnumerator<T> GetEnumerator()
        {
            for (var Index = 0; Index < ItemList.Count; Index++)
                yield return ItemList[Index];
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        bool ICollection<T>.IsReadOnly => false;

        private readonly List<T> ItemList;
        private readonly HashSet<T> ItemSet;
    }
}
