// Sets the game up once, as the start does (the engine's state is global, so tests run one at a time),
// and gives the tests the host's part: scenes, frames, input and what was printed.
using System;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Harness {
  public const float frame = 1 / 60f;
  static readonly StringWriter output = new StringWriter();
  static readonly TextWriter console = TextWriter.Synchronized(output);
  static readonly LoopbackServer server;
  static int switchesMade;

  static Harness() {
    Console.SetOut(console);
    server = new LoopbackServer(AppContext.BaseDirectory);
    ClientImpl.collectUrl = server.url + "collect";
    LORVARELGame.setup(true, -1, server.url + "switches.json", LORVARELSettings.analytics);
    await(LORVARELGame.instance.ads);
  }

  public static string printed { get { lock (console) return output.ToString(); } }

  public static string prints(Action action) {
    var from = printed.Length;
    action();
    return printed.Substring(from);
  }

  public static Scene scene(bool tutorialPassed = true) {
    PlayerPrefs.SetInt(PlayerState.PP_TUTORIAL_PASSED, tutorialPassed ? 1 : 0);
    var scene = Scene.build();
    Host.Step(frame);
    return scene;
  }

  public static Scene playing() {
    var scene = Harness.scene();
    scene.player.playAgainButton.DoClick();
    return scene;
  }

  public static void die(Scene scene) => until(() => scene.player.dead, 30, () => scene.dodge(true));

  public static void run(float seconds, Action input = null) {
    for (var t = 0f; t < seconds; t += frame) {
      input?.Invoke();
      Host.Step(frame);
    }
  }

  public static void until(Func<bool> done, float seconds = 30, Action input = null) {
    for (var t = 0f; !done() && t < seconds; t += frame) {
      input?.Invoke();
      Host.Step(frame);
    }
    Assert.True(done());
  }

  public static void tap(KeyCode key) {
    Host.SetKey(key, true);
    Host.Step(frame);
    Host.SetKey(key, false);
  }

  /// <summary>Waits in real time too, for what crosses the loopback.</summary>
  public static void await(Func<bool> done) {
    for (var i = 0; !done() && i < 1000; i++) {
      Host.Step(frame);
      Thread.Sleep(5);
    }
    Assert.True(done());
  }

  public static Try<A> await<A>(Future<A> future) {
    await(() => future.value.isSome);
    return future.value.get;
  }

  public static void collected(string hit, int from) => await(() => printed.IndexOf("[collector] ", from) >= 0 && printed.IndexOf(hit, from) >= 0);

  /// <summary>Serves the game's switches with a change; gives their address.</summary>
  public static string switches(Action<JsonNode> change) {
    var json = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "switches.json")));
    change(json);
    var name = $"switches-{++switchesMade}.json";
    File.WriteAllText(Path.Combine(AppContext.BaseDirectory, name), json.ToJsonString());
    return server.url + name;
  }

  public static Try<LORVARELConfig> config(Action<JsonNode> change) => await(LORVARELConfig.apply(switches(change)));

  /// <summary>Sets the game up anew from the address for the action, then puts the first one back.</summary>
  public static void withGame(string url, Action<LORVARELGame> action) {
    var instance = typeof(LORVARELGame).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
    var first = instance.GetValue(null);
    instance.SetValue(null, null);
    try { action(LORVARELGame.setup(true, -1, url, LORVARELSettings.analytics)); }
    finally { instance.SetValue(null, first); }
  }
}
