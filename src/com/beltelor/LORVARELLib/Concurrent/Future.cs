using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// <summary>
  /// A value that arrives later, or the exception that stopped it. Callbacks on a finished future run at
  /// once; a throw inside map or flatMap fails the new future.
  /// </summary>
  public class Future<A> {
    readonly List<Act<Try<A>>> listeners = new List<Act<Try<A>>>();
    public Option<Try<A>> value { get; private set; }

    internal Future() { }

    internal void complete(Try<A> result) {
      if (value.isSome) return;
      value = F.some(result);
      foreach (var listener in listeners) listener(result);
      listeners.Clear();
    }

    public void onComplete(Act<Try<A>> f) {
      if (value.isSome) f(value.get);
      else listeners.Add(f);
    }

    public void onSuccess(Act<A> f) => onComplete(t => t.value.each(a => f(a)));

    public Future<B> map<B>(Fn<A, B> f) => flatMap(a => Future.successful(f(a)));

    public Future<B> flatMap<B>(Fn<A, Future<B>> f) {
      var result = new Future<B>();
      onComplete(t => t.voidFold(a => {
        Future<B> next;
        try { next = f(a); }
        catch (Exception e) { result.complete(new Try<B>(e)); return; }
        next.onComplete(result.complete);
      }, e => result.complete(new Try<B>(e))));
      return result;
    }

    /// <summary>A failure that f turns into Some becomes a success; None keeps the failure.</summary>
    public Future<A> recover(Fn<Exception, Option<A>> f) {
      var result = new Future<A>();
      onComplete(t => t.voidFold(
        a => result.complete(t),
        e => result.complete(f(e).map(a => new Try<A>(a)).getOrElse(t))));
      return result;
    }
  }

  public static class Future {
    public static Future<A> successful<A>(A a) {
      var f = new Future<A>();
      f.complete(new Try<A>(a));
      return f;
    }
  }
}
