/*
 * A value-type iterator built from a context and three functions: hasCurrent, getCurrent and step.
 * Stepping returns a new iterator and leaves the old one as it was, so a saved iterator can be
 * walked again. map, filter and ctx wrap the source iterator in their own context. each, find,
 * toList and avg consume it by looping with the bool, ~ and ++ operators. IterExts walks lists by
 * index and linked lists by node.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Iter {
  /// <summary>
  /// An iterator that is a value: its context says where it stands. It is true while it has a current
  /// element, ++ steps and ~ gives the current element.
  /// </summary>
  public struct Iter<A, Ctx> {
    readonly Ctx context;
    readonly Fn<Ctx, bool> hasCurrent;
    readonly Fn<Ctx, A> getCurrent;
    readonly Fn<Ctx, Ctx> step;

    public Iter(Ctx ctx, Fn<Ctx, bool> hasCurrent, Fn<Ctx, A> getCurrent, Fn<Ctx, Ctx> step) {
      context = ctx;
      this.hasCurrent = hasCurrent;
      this.getCurrent = getCurrent;
      this.step = step;
    }

    public static implicit operator bool(Iter<A, Ctx> i) => i.hasCurrent(i.context);
    public static A operator ~(Iter<A, Ctx> i) => i.getCurrent(i.context);
    /// <summary>
    /// i++ only rebinds the variable to the stepped copy, as the loop in each relies on.
    /// </summary>
    public static Iter<A, Ctx> operator ++(Iter<A, Ctx> i) => i.next;

    Iter<A, Ctx> next => new Iter<A, Ctx>(step(context), hasCurrent, getCurrent, step);

    public Option<A> current => this ? F.some(~this) : new Option<A>();

    public Iter<B, Tpl<Iter<A, Ctx>, Fn<A, B>>> map<B>(Fn<A, B> f) => new Iter<B, Tpl<Iter<A, Ctx>, Fn<A, B>>>(
      new Tpl<Iter<A, Ctx>, Fn<A, B>>(this, f),
      c => c._1, c => c._2(~c._1), c => new Tpl<Iter<A, Ctx>, Fn<A, B>>(c._1.next, c._2));

    public Iter<A, Tpl<Iter<A, Ctx>, Fn<A, bool>>> filter(Fn<A, bool> predicate) {
      // Skips elements that fail the predicate. It runs at creation and after each step, so the
      // current element always passes.
      Fn<Iter<A, Ctx>, Iter<A, Ctx>> skip = i => {
        while (i && !predicate(~i)) i = i.next;
        return i;
      };
      return new Iter<A, Tpl<Iter<A, Ctx>, Fn<A, bool>>>(
        new Tpl<Iter<A, Ctx>, Fn<A, bool>>(skip(this), predicate),
        c => c._1, c => ~c._1, c => new Tpl<Iter<A, Ctx>, Fn<A, bool>>(skip(c._1.next), c._2));
    }

    /// <summary>Pairs each element with x.</summary>
    public Iter<Tpl<A, X>, Tpl<Iter<A, Ctx>, X>> ctx<X>(X x) => new Iter<Tpl<A, X>, Tpl<Iter<A, Ctx>, X>>(
      new Tpl<Iter<A, Ctx>, X>(this, x),
      c => c._1, c => new Tpl<A, X>(~c._1, c._2), c => new Tpl<Iter<A, Ctx>, X>(c._1.next, c._2));

    public void each(Act<A> f) {
      // Example: over the list [4, 5], the context goes (list, 0), (list, 1), (list, 2), and f
      // sees 4 and then 5.
      for (var i = this; i; i++) f(~i);
    }

    public Option<A> find(Fn<A, bool> predicate) {
      for (var i = this; i; i++) if (predicate(~i)) return F.some(~i);
      return new Option<A>();
    }

    public bool exists(Fn<A, bool> predicate) => find(predicate).isSome;
    /// <summary>
    /// True for an empty iterator, because no element fails.
    /// </summary>
    public bool forall(Fn<A, bool> predicate) => !exists(a => !predicate(a));

    public List<A> toList() {
      var list = new List<A>();
      each(list.Add);
      return list;
    }

    /// <summary>None when there are no elements.</summary>
    public Option<float> avg(Fn<A, float> f) {
      float sum = 0;
      var count = 0;
      each(a => { sum += f(a); count++; });
      // Example: the values 1, 2 and 6 give Some(3).
      return count == 0 ? new Option<float>() : F.some(sum / count);
    }
  }

  public static class IterExts {
    public static Iter<A, Tpl<IList<A>, int>> iter<A>(this IList<A> list) => new Iter<A, Tpl<IList<A>, int>>(
      new Tpl<IList<A>, int>(list, 0),
      c => c._2 < c._1.Count, c => c._1[c._2], c => new Tpl<IList<A>, int>(c._1, c._2 + 1));

    public static Iter<A, LinkedListNode<A>> iter<A>(this LinkedList<A> list) =>
      new Iter<A, LinkedListNode<A>>(list.First, n => n != null, n => n.Value, n => n.Next);
  }
}
