/*
 * Wraps a HashSet so that adding, removing and clearing raise CollectionChanged, which lets bound
 * views follow the set's contents. Queries and set comparisons go straight to the inner set and
 * raise nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Lanmeno.IxnoTo.UI.Collections
{
  internal sealed class ObservableSet<T> : ISet<T>, IReadOnlyCollection<T>, INotifyCollectionChanged
  {
    private readonly HashSet<T> set = new HashSet<T>();

    public int Count => set.Count;

    public bool IsReadOnly => false;

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public bool Add(T item)
    {
      // HashSet.Add returns false for an item already present, so a duplicate add leaves the set
      // as it is and raises no event.
      var added = set.Add(item);
      if (added)
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));

      return added;
    }

    /// <summary>
    /// The explicit ICollection version discards the result but still goes through Add, so adds
    /// made through that interface also notify.
    /// </summary>
    void ICollection<T>.Add(T item) => Add(item);

    public bool Remove(T item)
    {
      // Removing an item that is absent returns false and raises no event.
      var removed = set.Remove(item);
      if (removed)
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));

      return removed;
    }

    public void Clear()
    {
      // The contents are copied before clearing so that one Remove notification can carry every
      // removed item. On an empty set the event still fires, with an empty list.
      var contents = set.ToArray();
      set.Clear();
      CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, contents));
    }

    public bool Contains(T item) => set.Contains(item);

    public void CopyTo(T[] array, int arrayIndex) => set.CopyTo(array, arrayIndex);

    public IEnumerator<T> GetEnumerator() => set.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => set.GetEnumerator();

    public bool IsProperSubsetOf(IEnumerable<T> other) => set.IsProperSubsetOf(other);

    public bool IsProperSupersetOf(IEnumerable<T> other) => set.IsProperSupersetOf(other);

    public bool IsSubsetOf(IEnumerable<T> other) => set.IsSubsetOf(other);

    public bool IsSupersetOf(IEnumerable<T> other) => set.IsSupersetOf(other);

    public bool Overlaps(IEnumerable<T> other) => set.Overlaps(other);

    public bool SetEquals(IEnumerable<T> other) => set.SetEquals(other);

    public void ExceptWith(IEnumerable<T> other) => throw new NotImplementedException();
    public void IntersectWith(IEnumerable<T> other) => throw new NotImplementedException();
    public void SymmetricExceptWith(IEnumerable<T> other) => throw new NotImplementedException();
    public void UnionWith(IEnumerable<T> other) => throw new NotImplementedException();
  }
}
