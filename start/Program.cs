// The game's start. Unity, the host, can't run here: this program plays its part. It serves the switches
// and collects analytics on loopback, builds the scene, steps frames and gives the input a player would,
// printing what happens.
using System;
using System.Linq;
using System.Threading;
using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELGame;
using UnityEngine;

static class Program {
  /// <summary>
  /// One simulated frame; run and until add it per step, so times count frames, not wall time:
  /// run(2.5f) steps about 150 frames.
  /// </summary>
  const float frame = 1 / 60f;
  static Scene scene;
  static string seen = "";

  static PlayerState player => scene.player;
  static ObstacleSpawner spawner => player.spawner;

  static void Main() {
    var server = new LoopbackServer(AppContext.BaseDirectory);
    ClientImpl.collectUrl = server.url + "collect";
    // A fixed seed makes the spawned obstacles repeat from run to run.
    UnityEngine.Random.InitState(1);
    LORVARELGame.setup(LORVARELSettings.portrait, LORVARELSettings.screenTimeout, server.url + "switches.json",
                       LORVARELSettings.analytics);
    scene = Scene.build();
    // Frames pass instantly, so each waits 5 ms of real time, letting the loopback server answer,
    // until the configuration holds a value or 600 simulated seconds pass.
    until(() => LORVARELGame.instance.configuration.value.isSome, 600, () => Thread.Sleep(5));
    run(2.5f);
    say("menu buttons: " + string.Join(", ", player.menuPanel.GetComponentsInChildren<dfButton>()
      .Where(b => b.enabled && b.IsVisible).Select(b => b.name)));
    player.rateButton.DoClick();

    say("click Play (first play: the tutorial)");
    player.playAgainButton.DoClick();
    var tutorial = player.GetComponent<Tutorial>();
    // Holds the arrow keys whose side the narrator's text names, re-read every frame until the
    // tutorial disables itself.
    until(() => !tutorial.enabled, 60, () => {
      var text = tutorial.narrator.Text;
      Scene.keys(text.Contains("left"), text.Contains("right"));
    });
    // With the scene's five obstacles a level this plays to a score of 7, then crashes.
    playUntil(spawner.obstaclesInLevel + 2);
    run(3);

    say("click Play (second play)");
    player.playAgainButton.DoClick();
    until(() => player.score >= 2, 60, () => scene.dodge(false));
    say("check Pause");
    player.pauseButton.IsChecked = true;
    run(1, () => scene.dodge(false));
    say("uncheck Pause");
    player.pauseButton.IsChecked = false;
    // A target of 0 is met at once, so the player steers straight into the next obstacle.
    playUntil(0);
    run(3);

    say("click Share");
    player.shareButton.DoClick();
    say("click the logo ten times");
    for (var i = 0; i < 10; i++) {
      player.logo.DoClick();
      run(0.2f);
    }
    // Each answer comes after Escape, once the popup has reached full opacity: right the first
    // time, left the second.
    foreach (var answer in new[] { player.popupPanel.right, player.popupPanel.left }) {
      say("press Escape");
      tap(KeyCode.Escape);
      until(() => player.popupPanel.panel.Opacity == 1, 60);
      say("click " + answer.Text);
      answer.DoClick();
      run(1);
    }
    Thread.Sleep(500);
  }

  /// <summary>Dodges obstacles until the score is reached, then runs into the next one.</summary>
  static void playUntil(int score) {
    until(() => player.score >= score, 120, () => scene.dodge(false));
    say("stop dodging");
    // dodge(true) holds the keys that hit the next obstacle; both are released afterwards so none
    // stays held on the menu.
    until(() => player.dead, 60, () => scene.dodge(true));
    Scene.keys(false, false);
  }

  /// <summary>
  /// The key is held for exactly one frame and is released from the next step on.
  /// </summary>
  static void tap(KeyCode key) {
    Host.SetKey(key, true);
    step();
    Host.SetKey(key, false);
  }

  static void run(float seconds, Action input = null) {
    for (var t = 0f; t < seconds && !Host.quitting; t += frame) {
      input?.Invoke();
      step();
    }
  }

  /// <summary>
  /// Checks done before every frame; if it still fails at the limit it only prints, and the script
  /// goes on.
  /// </summary>
  static void until(Func<bool> done, float seconds, Action input = null) {
    for (var t = 0f; !done() && t < seconds && !Host.quitting; t += frame) {
      input?.Invoke();
      step();
    }
    if (!done()) say("gave up waiting");
  }

  static void step() {
    Host.Step(frame);
    var m = player.GetComponent<MoveTowardsMagnet>();
    // Level is integer division: 7 spawned with 5 a level prints 1.
    var now = string.Join("\n", new[] {
      "narrator: " + player.GetComponent<Tutorial>().narrator.Text.Replace("\n", " "),
      "score: " + player.score, "level: " + spawner.obstaclesSpawned / spawner.obstaclesInLevel,
      player.dead ? "dead, on the menu" : "playing", "highscore label: " + player.highScoreLabel.Text + " " + player.highScoreTextLabel.Text,
      "level marker sound pitch: " + player.levelMarkerPassedSound.pitch.ToString("F2"),
      "time scale: " + Time.timeScale + ", pause panel " + (player.pausePanel.enabled ? "shown" : "hidden"),
      "fps overlay " + (player.hudFPS.enabled ? "on" : "off"), "share button " + (player.shareButton.IsVisible ? "shown" : "hidden"),
      "popup: " + (player.popupPanel.panel.enabled ? player.popupPanel.title.Text : "hidden"),
    });
    // Except drops lines already in the last block, so an unchanged status is not printed again.
    foreach (var line in now.Split('\n').Except(seen.Split('\n'))) say(line);
    seen = now;
  }

  /// <summary>
  /// Prefixes the simulated time, right-aligned in 7 characters with two decimals.
  /// </summary>
  static void say(string line) => Console.WriteLine($"{Time.time,7:F2}s  {line}");
}
