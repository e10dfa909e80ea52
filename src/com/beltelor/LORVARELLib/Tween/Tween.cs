/*
 * Lets a value reached only through functions be tweened by property name: TweenFacade sends each
 * read and write of value to the getter and setter, TweenCfg pairs a facade with the GoTweenConfig
 * meant for it, and TF.a and TweenCfg.a build them with the type argument inferred.
 */
namespace com.beltelor.LORVARELLib.Tween {
  /// <summary>A property named "value" that GoKit can tween, read and written through the given functions.</summary>
  public class TweenFacade<A> {
    readonly Fn<A> getter;
    readonly Act<A> setter;

    public TweenFacade(Fn<A> getter, Act<A> setter) {
      this.getter = getter;
      this.setter = setter;
    }

    public A value {
      get { return getter(); }
      set { setter(value); }
    }
  }

  public static class TF {
    public static TweenFacade<A> a<A>(Fn<A> getter, Act<A> setter) => new TweenFacade<A>(getter, setter);
  }

  public class TweenCfg<A> {
    public readonly TweenFacade<A> facade;
    public readonly GoTweenConfig config;

    public TweenCfg(TweenFacade<A> facade, GoTweenConfig config) {
      this.facade = facade;
      this.config = config;
    }
  }

  public static class TweenCfg {
    public static TweenCfg<A> a<A>(TweenFacade<A> facade, GoTweenConfig config) => new TweenCfg<A>(facade, config);
  }
}
