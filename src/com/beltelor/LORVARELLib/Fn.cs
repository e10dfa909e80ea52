// Functions, actions and tuples of the library, in the global namespace so that every file reaches them.
using System.Collections.Generic;

/// <summary>
/// The library's own delegates, used in place of Func; Fn takes zero to five arguments.
/// </summary>
public delegate R Fn<out R>();
public delegate R Fn<in A, out R>(A a);
public delegate R Fn<in A, in B, out R>(A a, B b);
public delegate R Fn<in A, in B, in C, out R>(A a, B b, C c);
public delegate R Fn<in A, in B, in C, in D, out R>(A a, B b, C c, D d);
public delegate R Fn<in A, in B, in C, in D, in E, out R>(A a, B b, C c, D d, E e);

/// <summary>
/// The library's own delegates, used in place of Action; Act takes zero to two arguments.
/// </summary>
public delegate void Act();
public delegate void Act<in A>(A a);
public delegate void Act<in A, in B>(A a, B b);

/// <summary>
/// An immutable pair and a value type, so a copy shares no changes.
/// </summary>
public struct Tpl<A, B> {
  public readonly A _1;
  public readonly B _2;

  public Tpl(A _1, B _2) { this._1 = _1; this._2 = _2; }

  /// <summary>
  /// Two pairs are equal when both fields are equal under their default comparers. The hash
  /// combines both fields, so equal pairs hash alike and work as dictionary keys.
  /// </summary>
  public override bool Equals(object o) =>
    o is Tpl<A, B> t && EqualityComparer<A>.Default.Equals(_1, t._1) && EqualityComparer<B>.Default.Equals(_2, t._2);
  public override int GetHashCode() => (_1, _2).GetHashCode();
}

public struct Tpl<A, B, C> {
  public readonly A _1;
  public readonly B _2;
  public readonly C _3;

  public Tpl(A _1, B _2, C _3) { this._1 = _1; this._2 = _2; this._3 = _3; }

  /// <summary>
  /// Uses the same rule as the pair, over three fields.
  /// </summary>
  public override bool Equals(object o) =>
    o is Tpl<A, B, C> t && EqualityComparer<A>.Default.Equals(_1, t._1) &&
    EqualityComparer<B>.Default.Equals(_2, t._2) && EqualityComparer<C>.Default.Equals(_3, t._3);
  public override int GetHashCode() => (_1, _2, _3).GetHashCode();
}
