/*
 * Holds the core functional types: Option for a present or absent value, Try for a value or an
 * exception, Unit for no value, plus the helpers in F and TplExts. Both are structs, so a default
 * Option is None and a default Try is a success holding default(A).
 */
using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  /// <summary>A value or none; default(Option) is none.</summary>
  public struct Option<A> {
    public readonly bool isSome;
    readonly A value;

    public Option(A value) { isSome = true; this.value = value; }

    /// <summary>
    /// Throws on None, so check isSome first or use getOrElse.
    /// </summary>
    public A get => isSome ? value : throw new InvalidOperationException("None.get");

    public Option<B> map<B>(Fn<A, B> f) => isSome ? new Option<B>(f(value)) : new Option<B>();
    public Option<B> flatMap<B>(Fn<A, Option<B>> f) => isSome ? f(value) : new Option<B>();
    public void each(Action<A> f) { if (isSome) f(value); }
    public A getOrElse(A orElse) => isSome ? value : orElse;
    /// <summary>
    /// orElse runs only on None, so a throwing fallback, as Config uses, fires only when the value
    /// is absent.
    /// </summary>
    public A getOrElse(Fn<A> orElse) => isSome ? value : orElse();

    public override bool Equals(object o) =>
      o is Option<A> b && isSome == b.isSome && EqualityComparer<A>.Default.Equals(value, b.value);
    public override int GetHashCode() => isSome ? EqualityComparer<A>.Default.GetHashCode(value) : 0;
    public override string ToString() => isSome ? $"Some({value})" : "None";
  }

  public static class F {
    public static Option<A> some<A>(A a) => new Option<A>(a);
    /// <summary>
    /// Turns a null reference into None, whereas F.some(null) gives Some(null).
    /// </summary>
    public static Option<A> opt<A>(A a) where A : class => a == null ? new Option<A>() : new Option<A>(a);
    public static Lazy<A> lazy<A>(Fn<A> f) => new Lazy<A>(() => f());
    /// <summary>
    /// Declared as returning A, so a throw can stand where an expression of that type is needed.
    /// </summary>
    public static A throws<A>(Exception e) => throw e;

    public static List<A> listFill<A>(int count, Fn<int, A> f) {
      var list = new List<A>(count);
      for (var i = 0; i < count; i++) list.Add(f(i));
      return list;
    }
  }

  /// <summary>A value or the exception that stood in its way.</summary>
  public struct Try<A> {
    readonly A _value;
    public readonly Exception exception;

    public Try(A value) { _value = value; exception = null; }
    public Try(Exception exception) { _value = default(A); this.exception = exception; }

    /// <summary>
    /// Success depends only on exception being null.
    /// </summary>
    public Option<A> value => exception == null ? F.some(_value) : new Option<A>();

    public void voidFold(Act<A> onValue, Act<Exception> onError) {
      if (exception == null) onValue(_value);
      else onError(exception);
    }

  }

  public struct Unit { }

  public static class TplExts {
    /// <summary>Unpacks the tuple into the action's parameters.</summary>
    public static void ua<A, B>(this Tpl<A, B> t, Act<A, B> f) => f(t._1, t._2);
  }
}
