/*
 * A small push-based reactive library. Each operator builds a new Observable that subscribes to
 * its source and forwards transformed values. Subject keeps a list of observers that push calls.
 * RxRef adds a current value, which it sends on set and on subscribe.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Reactive {
  public interface ISubscription {
    void unsubscribe();
  }

  public interface IObservable<A> {
    ISubscription subscribe(Act<A> onEvent);
    /// <summary>The action also gets its own subscription, to end it from inside.</summary>
    ISubscription subscribe(Act<A, ISubscription> onEvent);
    IObservable<B> map<B>(Fn<A, B> f);
    /// <summary>The latest values of both, once both have one.</summary>
    IObservable<Tpl<A, B>> zip<B>(IObservable<B> other);
    /// <summary>Only values that differ from the last one; a value sent while subscribing is not passed on.</summary>
    IObservable<A> changedValues();
    /// <summary>The (value, time) pairs of each window of the given seconds.</summary>
    IObservable<List<Tpl<A, float>>> timeBuffer(float seconds);
    /// <summary>Fires with the (value, time) pairs when count events fall inside the window.</summary>
    IObservable<List<Tpl<A, float>>> withinTimeframe(int count, float seconds);
  }

  public interface IRxVal<A> : IObservable<A> {
    /// <summary>Subscribing sends the current value at once.</summary>
    A value { get; }
  }

  public interface IRxRef<A> : IRxVal<A> {
    /// <summary>Every set sends.</summary>
    new A value { get; set; }
  }

  public class Subscription : ISubscription {
    readonly Act onUnsubscribe;
    public bool active { get; private set; } = true;

    public Subscription(Act onUnsubscribe) { this.onUnsubscribe = onUnsubscribe; }

    /// <summary>
    /// Calls after the first do nothing, so the cleanup runs at most once.
    /// </summary>
    public void unsubscribe() {
      if (!active) return;
      active = false;
      onUnsubscribe();
    }
  }

  public class Observable<A> : IObservable<A> {
    readonly Fn<Act<A>, ISubscription> subscribeFn;

    public Observable(Fn<Act<A>, ISubscription> subscribeFn) { this.subscribeFn = subscribeFn; }

    public virtual ISubscription subscribe(Act<A> onEvent) => subscribeFn(onEvent);

    public ISubscription subscribe(Act<A, ISubscription> onEvent) {
      ISubscription inner = null;
      Subscription outer = null;
      // Created before inner, so the callback can hand it to onEvent even while subscribe is still
      // running.
      outer = new Subscription(() => inner?.unsubscribe());
      inner = subscribe(a => { if (outer.active) onEvent(a, outer); });
      // Covers an unsubscribe made on a value sent during subscribe, as RxRef does. At that point
      // inner was still null when outer ended.
      if (!outer.active) inner.unsubscribe();
      return outer;
    }

    public IObservable<B> map<B>(Fn<A, B> f) => new Observable<B>(obs => subscribe(a => obs(f(a))));

    /// <summary>
    /// Example: a sends 1 and nothing goes out; b sends x and (1, x) goes out; a sends 2 and (2, x)
    /// goes out.
    /// </summary>
    public IObservable<Tpl<A, B>> zip<B>(IObservable<B> other) => new Observable<Tpl<A, B>>(obs => {
      Option<A> a = new Option<A>();
      Option<B> b = new Option<B>();
      var s1 = subscribe(v => { a = F.some(v); b.each(bv => obs(new Tpl<A, B>(v, bv))); });
      var s2 = other.subscribe(v => { b = F.some(v); a.each(av => obs(new Tpl<A, B>(av, v))); });
      return new Subscription(() => { s1.unsubscribe(); s2.unsubscribe(); });
    });

    public IObservable<A> changedValues() => new Observable<A>(obs => {
      var last = new Option<A>();
      var subscribing = true;
      var s = subscribe(v => {
        // Option equality compares the held values, so the first value always counts as changed.
        var changed = !last.Equals(F.some(v));
        last = F.some(v);
        if (changed && !subscribing) obs(v);
      });
      // Values sent during subscribe only set last, so a later value equal to it is dropped.
      subscribing = false;
      return s;
    });

    public IObservable<List<Tpl<A, float>>> timeBuffer(float seconds) =>
      buffered((buffer, now) => now - buffer[0]._2 >= seconds);

    public IObservable<List<Tpl<A, float>>> withinTimeframe(int count, float seconds) =>
      buffered((buffer, now) => {
        // Example: with count 3 and seconds 1, events at 0, 0.5 and 1.2 keep only 0.5 and 1.2, so
        // nothing fires until a third event arrives by 1.5.
        buffer.RemoveAll(t => t._2 < now - seconds);
        return buffer.Count >= count;
      });

    /// <summary>Keeps (value, time) pairs and sends them, starting anew, once full says so.</summary>
    IObservable<List<Tpl<A, float>>> buffered(Fn<List<Tpl<A, float>>, float, bool> full) =>
      new Observable<List<Tpl<A, float>>>(obs => {
        var buffer = new List<Tpl<A, float>>();
        return subscribe(v => {
          var now = Time.realtimeSinceStartup;
          buffer.Add(new Tpl<A, float>(v, now));
          if (!full(buffer, now)) return;
          // A new list replaces the one sent, so the observer can keep what it received.
          var sent = buffer;
          buffer = new List<Tpl<A, float>>();
          obs(sent);
        });
      });
  }

  public class Subject<A> : Observable<A> {
    readonly List<Act<A>> observers = new List<Act<A>>();

    public Subject() : base(null) { }

    public override ISubscription subscribe(Act<A> onEvent) {
      observers.Add(onEvent);
      return new Subscription(() => observers.Remove(onEvent));
    }

    public void push(A a) {
      // Observers are copied first, so they can subscribe or unsubscribe during push; the copy
      // decides who gets this value.
      foreach (var observer in observers.ToArray()) observer(a);
    }
  }

  public class RxRef<A> : Subject<A>, IRxRef<A> {
    A _value;

    public RxRef(A value) { _value = value; }

    public A value {
      get { return _value; }
      // Sends on every set, even when the value is unchanged; changedValues drops repeats.
      set { _value = value; push(value); }
    }

    public override ISubscription subscribe(Act<A> onEvent) {
      var s = base.subscribe(onEvent);
      // Sends the current value right after adding the observer, so it arrives before any later
      // set.
      onEvent(_value);
      return s;
    }
  }

  public static class RxRef {
    public static IRxRef<A> a<A>(A value) => new RxRef<A>(value);
  }
}
