// Stand-in for GoKit, the tween library (not GoKit's code): tweens of a target's named property over
// scaled time, ticked each frame by a hidden behaviour; chains, flows and ping-pong loops.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This stub has only three ease types; GoKit's GoEaseType has many more, such as the sine, quad,
/// elastic and bounce families.
/// </summary>
public enum GoEaseType { Linear, CubicInOut, ExpoIn }

public enum GoLoopType { RestartFromBeginning, PingPong }

public class GoTweenConfig {
  internal readonly List<(string name, object end)> properties = new List<(string, object)>();
  internal GoEaseType ease;
  internal Action<AbstractGoTween> completed;

  public GoTweenConfig floatProp(string name, float end) => property(name, end);
  public GoTweenConfig vector3Prop(string name, Vector3 end) => property(name, end);
  public GoTweenConfig colorProp(string name, Color end) => property(name, end);
  public GoTweenConfig setEaseType(GoEaseType ease) { this.ease = ease; return this; }
  public GoTweenConfig onComplete(Action<AbstractGoTween> action) { completed += action; return this; }

  GoTweenConfig property(string name, object end) { properties.Add((name, end)); return this; }
}

public class GoTweenCollectionConfig {
  internal int iterations = 1;
  internal GoLoopType loopType;

  /// <summary>-1 loops forever.</summary>
  public GoTweenCollectionConfig setIterations(int iterations, GoLoopType loopType) {
    this.iterations = iterations;
    this.loopType = loopType;
    return this;
  }
}

public abstract class AbstractGoTween {
  public float duration { get; protected set; }
  public void play() => Go.add(this);
  public void pause() => Go.remove(this);
  public void destroy() => Go.remove(this);
  /// <summary>Advances by dt; false once finished.</summary>
  internal abstract bool tick(float dt);
}

public class GoTween : AbstractGoTween {
  readonly object target;
  readonly GoTweenConfig config;
  object[] starts;
  float elapsed;
  bool completed;

  /// <summary>Does not start until it is played, alone or in a chain or flow.</summary>
  public GoTween(object target, float duration, GoTweenConfig config) {
    this.target = target;
    this.duration = duration;
    this.config = config;
  }

  internal override bool tick(float dt) {
    elapsed += dt;
    goTo(elapsed);
    return elapsed < duration;
  }

  /// <summary>Sets the properties at a time; their start values are read the first time.</summary>
  internal void goTo(float time) {
    var props = config.properties;
    if (starts == null) starts = props.Select(p => target.GetType().GetProperty(p.name).GetValue(target)).ToArray();
    var t = ease(duration <= 0 ? 1 : Math.Max(0, Math.Min(1, time / duration)));
    for (var i = 0; i < props.Count; i++)
      target.GetType().GetProperty(props[i].name).SetValue(target, lerp(starts[i], props[i].end, t));
    if (time < duration) completed = false;
    else if (!completed) {
      completed = true;
      config.completed?.Invoke(this);
    }
  }

  internal void rewind() { if (starts != null) goTo(0); }

  float ease(float t) {
    switch (config.ease) {
      case GoEaseType.CubicInOut: return t < 0.5f ? 4 * t * t * t : 1 - (float) Math.Pow(2 - 2 * t, 3) / 2;
      case GoEaseType.ExpoIn: return t == 0 ? 0 : (float) Math.Pow(2, 10 * t - 10);
      default: return t;
    }
  }

  static object lerp(object from, object to, float t) {
    switch (from) {
      case float f: return f + ((float) to - f) * t;
      case Vector3 v: return v + ((Vector3) to - v) * t;
      case Color c: return c + ((Color) to - c) * t;
      // Only float, Vector3 and Color values tween here and any other type throws, while GoKit's
      // config also offers properties such as int and Vector2.
      default: throw new NotSupportedException("Can't tween " + from.GetType());
    }
  }
}

/// <summary>Tweens placed at start times, played as one, forward or back by the loop type.</summary>
public abstract class AbstractGoTweenCollection : AbstractGoTween {
  readonly GoTweenCollectionConfig config;
  readonly List<(float start, AbstractGoTween tween)> members = new List<(float, AbstractGoTween)>();
  float inIteration;
  int iteration;

  protected AbstractGoTweenCollection(GoTweenCollectionConfig config) { this.config = config ?? new GoTweenCollectionConfig(); }

  protected void add(float start, AbstractGoTween tween) {
    Go.remove(tween);
    members.Add((start, tween));
    duration = Math.Max(duration, start + tween.duration);
  }

  bool forward => config.loopType != GoLoopType.PingPong || iteration % 2 == 0;
  float position => forward ? inIteration : duration - inIteration;

  /// <summary>
  /// skipDelay is ignored, as this stub has no delays, while GoKit's tweens can have one that
  /// restart skips when it is true.
  /// </summary>
  public void restart(bool skipDelay = true) {
    inIteration = 0;
    iteration = 0;
    foreach (var m in members.OrderByDescending(m => m.start)) (m.tween as GoTween)?.rewind();
    play();
  }

  internal override bool tick(float dt) {
    do {
      var from = position;
      var step = Math.Min(dt, duration - inIteration);
      inIteration += step;
      dt -= step;
      sweep(from, position);
      if (inIteration < duration) return true;
      inIteration = 0;
      iteration++;
    } while (dt > 0 && duration > 0 && (config.iterations < 0 || iteration < config.iterations));
    return config.iterations < 0 || iteration < config.iterations;
  }

  /// <summary>Moves the members whose time span meets the swept part, in the order they are met.</summary>
  void sweep(float from, float to) {
    var met = members.Where(m => m.start <= Math.Max(from, to) && m.start + m.tween.duration >= Math.Min(from, to));
    foreach (var m in to >= from ? met.OrderBy(m => m.start) : met.OrderByDescending(m => m.start))
      (m.tween as GoTween)?.goTo(to >= m.start + m.tween.duration ? m.tween.duration : to - m.start);
  }
}

public class GoTweenChain : AbstractGoTweenCollection {
  public GoTweenChain(GoTweenCollectionConfig config = null) : base(config) { }
  public GoTweenChain append(AbstractGoTween tween) { add(duration, tween); return this; }
  public GoTweenChain appendDelay(float delay) { duration += delay; return this; }
}

public class GoTweenFlow : AbstractGoTweenCollection {
  public GoTweenFlow(GoTweenCollectionConfig config = null) : base(config) { }
  public GoTweenFlow insert(float startTime, AbstractGoTween tween) { add(startTime, tween); return this; }
}

public class Go : MonoBehaviour {
  static Go instance;
  readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();

  /// <summary>Starts a tween at once.</summary>
  public static GoTween to(object target, float duration, GoTweenConfig config) {
    var tween = new GoTween(target, duration, config);
    tween.play();
    return tween;
  }

  internal static void add(AbstractGoTween tween) {
    if (instance == null) {
      var go = new GameObject("GoKit");
      DontDestroyOnLoad(go);
      instance = go.AddComponent<Go>();
    }
    if (!instance.tweens.Contains(tween)) instance.tweens.Add(tween);
  }

  internal static void remove(AbstractGoTween tween) => instance?.tweens.Remove(tween);

  void Update() {
    foreach (var tween in tweens.ToList())
      if (tweens.Contains(tween) && !tween.tick(Time.deltaTime)) tweens.Remove(tween);
  }
}
