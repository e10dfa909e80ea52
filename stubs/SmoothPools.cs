// Stand-in for Smooth.Pools (not its code): a pool that creates items on demand and keeps released ones.
using System;
using System.Collections.Generic;

namespace Smooth.Pools {
  public class Pool<T> {
    readonly Stack<T> items = new Stack<T>();
    readonly Func<T> createFn;
    readonly Action<T> reuse;

    public Pool(Func<T> createFn, Action<T> reuse) {
      this.createFn = createFn;
      this.reuse = reuse;
    }

    public T Borrow() => items.Count > 0 ? items.Pop() : createFn();

    /// <summary>Runs reuse on the item and keeps it for the next Borrow.</summary>
    public void Release(T item) {
      reuse(item);
      items.Push(item);
    }
  }
}
