/*
 * Matching by type: match(x).returning<R>() starts a matcher, each when<B> case is tried in order,
 * and getOrElse gives the result or the fallback.
 */
namespace com.beltelor.LORVARELLib.Functional.Matching {
  public static class Match {
    public static Matcher<A> match<A>(A value) => new Matcher<A>(value);
  }

  public struct Matcher<A> {
    readonly A value;
    public Matcher(A value) { this.value = value; }
    public Matcher<A, R> returning<R>() => new Matcher<A, R>(value);
  }

  /// <summary>Cases by type; the first case whose type fits wins.</summary>
  public class Matcher<A, R> {
    readonly A value;
    Option<R> result;

    public Matcher(A value) { this.value = value; }

    public Matcher<A, R> when<B>(Fn<B, R> f) where B : A {
      // Once a case has matched, later cases are skipped even if their type also fits.
      if (!result.isSome && value is B b) result = F.some(f(b));
      return this;
    }

    public R getOrElse(Fn<R> orElse) => result.getOrElse(orElse);
  }
}
