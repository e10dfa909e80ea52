/*
 * Creates one hidden behaviour on first use that survives scene loads. It runs coroutines for
 * static callers and sends application pause and quit as observables.
 */
using System.Collections;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// <summary>
  /// A hidden behaviour, kept across scenes, that runs coroutines and hears the engine's
  /// OnApplicationPause and OnApplicationQuit.
  /// </summary>
  public class ASync : MonoBehaviour {
    static ASync instance;
    readonly Subject<bool> pauses = new Subject<bool>();
    readonly Subject<Unit> quits = new Subject<Unit>();

    /// <summary>
    /// Unity's null check is true for a destroyed object, so after destruction the next access
    /// builds a new one.
    /// </summary>
    static ASync behaviour {
      get {
        if (instance == null) {
          var go = new GameObject("ASync");
          DontDestroyOnLoad(go);
          instance = go.AddComponent<ASync>();
        }
        return instance;
      }
    }

    public static Reactive.IObservable<bool> onAppPause => behaviour.pauses;
    public static Reactive.IObservable<Unit> onAppQuit => behaviour.quits;

    /// <summary>
    /// WaitForSeconds uses scaled time, so a time scale of zero holds the action back.
    /// </summary>
    public static Coroutine WithDelay(float seconds, Act action) => behaviour.StartCoroutine(delay(seconds, action));

    internal static Coroutine run(IEnumerator routine) => behaviour.StartCoroutine(routine);

    static IEnumerator delay(float seconds, Act action) {
      yield return new WaitForSeconds(seconds);
      action();
    }

    /// <summary>
    /// paused is true when the app goes to the background and false when it returns.
    /// </summary>
    void OnApplicationPause(bool paused) => pauses.push(paused);
    void OnApplicationQuit() => quits.push(new Unit());
  }
}
