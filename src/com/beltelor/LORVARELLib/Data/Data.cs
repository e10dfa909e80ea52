/*
 * Holds integer ranges, a float range with a random pick, and a Markov chain whose states choose
 * the next state by weight. Transitions are Lazy, so states can refer to each other, even in
 * cycles, before all of them exist.
 */
using System;
using com.beltelor.LORVARELLib.Iter;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  public static class RangeExts {
    /// <summary>from, from + 1, … up to but not including to.</summary>
    public static IntRange until(this int from, int to) => new IntRange(from, to);
  }

  /// <summary>
  /// Example: 2.until(5) iterates 2, 3 and 4; if from is at or above to, there are no elements.
  /// </summary>
  public struct IntRange {
    public readonly int from, to;

    public IntRange(int from, int to) { this.from = from; this.to = to; }

    /// <summary>The context is (current, end, step).</summary>
    public Iter<int, Tpl<int, int, int>> iter() => new Iter<int, Tpl<int, int, int>>(
      new Tpl<int, int, int>(from, to, 1),
      c => c._1 < c._2, c => c._1, c => new Tpl<int, int, int>(c._1 + c._3, c._2, c._3));
  }

  [Serializable]
  public struct FRange {
    public float from, to;

    public FRange(float from, float to) { this.from = from; this.to = to; }

    /// <summary>
    /// Unity's float Random.Range can return either end.
    /// </summary>
    public float random => UnityEngine.Random.Range(from, to);
  }

  /// <summary>A state of a Markov chain: its data and weighted transitions to the next states.</summary>
  public class MarkovState<A> {
    public readonly A data;
    readonly Lazy<MarkovTransition<A>[]> transitions;

    public MarkovState(A data, Lazy<MarkovTransition<A>[]> transitions) {
      this.data = data;
      this.transitions = transitions;
    }

    /// <summary>A transition picked at random with probability proportional to its weight.</summary>
    public MarkovState<A> next {
      get {
        var all = transitions.Value;
        var total = 0f;
        foreach (var t in all) total += t.weight;
        // Example: weights 1 and 3 give a total of 4. A pick of 0.5 returns the first state; a
        // pick of 2 leaves 1 after subtracting 1 and returns the second.
        var pick = UnityEngine.Random.value * total;
        foreach (var t in all) {
          if (pick < t.weight) return t.state;
          pick -= t.weight;
        }
        // Reached when pick is not below any remaining weight, for example when Random.value is 1
        // or the total is 0.
        return all[all.Length - 1].state;
      }
    }
  }

  public static class MarkovState {
    /// <summary>
    /// A shorthand that lets the compiler infer A.
    /// </summary>
    public static MarkovState<A> a<A>(A data, Lazy<MarkovTransition<A>[]> transitions) =>
      new MarkovState<A>(data, transitions);
  }

  public struct MarkovTransition<A> {
    public readonly MarkovState<A> state;
    public readonly float weight;

    public MarkovTransition(MarkovState<A> state, float weight) { this.state = state; this.weight = weight; }
  }

  public static class MarkovTransition {
    public static MarkovTransition<A> a<A>(MarkovState<A> state, float weight) => new MarkovTransition<A>(state, weight);
  }
}
