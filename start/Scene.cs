// Builds in code the objects that the game's scene holds, with plain inspector values (no scene files and
// no art: sizes stand for the sprites). The start and the tests use it.
using System.Linq;
using Code.Data;
using com.beltelor.LORVARELLib.Components.Forwarders;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;
using Utils;

/// <summary>
/// Holds what build made for callers to drive; the spawner, UI controls and tutorial are all
/// reached through player.
/// </summary>
public class Scene {
  public PlayerState player;
  public GameObject camera, background;

  /// <summary>
  /// Parents first, then sets the world position, so a child lands at the given x and y whatever
  /// its parent's place; z stays 0.
  /// </summary>
  static GameObject make(string name, float x = 0, float y = 0, Transform parent = null, string tag = "Untagged") {
    var go = new GameObject(name) { tag = tag };
    go.transform.parent = parent;
    go.transform.position = new Vector3(x, y);
    return go;
  }

  static SpriteRenderer sprite(GameObject go, float width, float height) {
    var s = go.AddComponent<SpriteRenderer>();
    s.size = new Vector2(width, height);
    return s;
  }

  /// <summary>
  /// The collider has the sprite's size, so what is hit matches what is drawn.
  /// </summary>
  static GameObject box(string name, float x, float y, float width, float height, string tag, Transform parent = null) {
    var go = make(name, x, y, parent, tag);
    sprite(go, width, height);
    go.AddComponent<Collider2D>().size = new Vector2(width, height);
    return go;
  }

  /// <summary>
  /// Hands go to Host.Prefab and returns it, so an object can be marked and assigned in one
  /// expression.
  /// </summary>
  static GameObject prefab(GameObject go) {
    Host.Prefab(go);
    return go;
  }

  /// <summary>
  /// Each control gets its own object at the world origin; enabled false gives a panel that starts
  /// hidden.
  /// </summary>
  static T ui<T>(string name, Transform parent, bool enabled = true) where T : dfControl, new() {
    var c = make(name, 0, 0, parent).AddComponent<T>();
    c.enabled = enabled;
    return c;
  }

  /// <summary>
  /// One half of the player: a 0.5 square at y -3 tagged Player, with Trail, Grind and LevelMarker
  /// children, each tagged with its own name and carrying a particle system; drag 20 slows the body
  /// quickly once no force pushes it.
  /// </summary>
  static Rigidbody2D piece(string name, float x, Transform parent) {
    var go = box(name, x, -3, 0.5f, 0.5f, "Player", parent);
    go.AddComponent<Animator>();
    go.AddComponent<ParticleSystem>();
    go.AddComponent<CollisionEnter2DForwarder>();
    go.AddComponent<TriggerEnter2DForwarder>();
    foreach (var tag in new[] { "Trail", "Grind", "LevelMarker" }) make(tag, x, -3, go.transform, tag).AddComponent<ParticleSystem>();
    var body = go.AddComponent<Rigidbody2D>();
    body.drag = 20;
    return body;
  }

  /// <summary>A fresh scene; the spawner and Replay are made first, so that they start first.</summary>
  public static Scene build() {
    Host.NewScene();
    var scene = new Scene();
    var spawner = make("Spawner").AddComponent<ObstacleSpawner>();
    var replay = box("Replay", 0, 3, 1, 1, "Untagged").AddComponent<Replay>();
    replay.startScaleMultiplier = 0.2f;
    replay.duration = 0.3f;
    replay.pulseDelay = 0.5f;
    replay.pulseDuration = 0.4f;
    replay.pulseRelativeScale = 1.2f;
    replay.ease = GoEaseType.CubicInOut;

    scene.camera = make("Main Camera", tag: "MainCamera");
    // At z -10 the camera sits in front of all objects, which are built at z 0.
    scene.camera.transform.position = new Vector3(0, 0, -10);
    scene.camera.AddComponent<Camera>();
    var shifter = scene.camera.AddComponent<CameraShifter>();
    shifter.offset = 0.5f;
    shifter.speed = 2;

    scene.background = make("Background");
    sprite(scene.background, 9, 16);
    // The 9:16 target matches the 9 by 16 background sprite.
    scene.background.AddComponent<ScaleToAspectRatio>().targetRatioWidth = 9;
    scene.background.GetComponent<ScaleToAspectRatio>().targetRatioHeight = 16;
    var fader = scene.background.AddComponent<BackgroundFader>();
    fader.fadedIn = sprite(make("Faded In", 0, 0, scene.background.transform), 9, 16);
    // The faded-in layer starts with alpha 0, so only the base background shows.
    fader.fadedIn.color = new Color(1, 1, 1, 0);
    fader.spawner = spawner;
    fader.fullSwitchOn = 20;

    // Lanes: the magnets stand at -1.5, 0 and 1.5; each obstacle is dodged by one tutorial move.
    spawner.startPoint = make("Start Point", 0, 6).transform;
    // Widths set which lanes stay open for pieces at the magnets' x: the left obstacle spans -2.9
    // to 0.6, covering -1.5 and 0 and leaving 1.5; the right one mirrors it; the center one spans
    // -0.8 to 0.8, blocking only 0.
    spawner.leftObstaclePrefab = prefab(box("Left Obstacle", -1.15f, 0, 3.5f, 0.5f, "Obstacle"));
    spawner.rightObstaclePrefab = prefab(box("Right Obstacle", 1.15f, 0, 3.5f, 0.5f, "Obstacle"));
    spawner.centerObstaclePrefab = prefab(box("Center Obstacle", 0, 0, 1.6f, 0.5f, "Obstacle"));
    // Edges is an empty parent tagged Obstacle; its two children span -2.7 to -1.1 and 1.1 to 2.7,
    // so only the center lane stays open.
    var edges = make("Edges Obstacle", tag: "Obstacle");
    box("Left Edge", -1.9f, 0, 1.6f, 0.5f, "Obstacle", edges.transform);
    box("Right Edge", 1.9f, 0, 1.6f, 0.5f, "Obstacle", edges.transform);
    spawner.edgesObstaclePrefab = prefab(edges);
    var separator = box("Level Separator", 0, 0, 6, 0.2f, "LevelMarker");
    // As a trigger the separator lets the pieces pass through instead of stopping them.
    separator.GetComponent<Collider2D>().isTrigger = true;
    spawner.levelSeparatorPrefab = prefab(separator);
    spawner.spawnEvery = 4;
    spawner.speed = 4;
    spawner.minSpawnEvery = 2.5f;
    spawner.maxSpeed = 8;
    spawner.levelSpeedRatio = 1.1f;
    spawner.levelSpawnEveryRatio = 0.9f;
    spawner.deathSlowdownRatio = 0.95f;
    spawner.levelSeparatorSpawnEveryMultiplier = 1.5f;
    spawner.scale = new FRange(0.9f, 1.1f);
    // Program reads this to print the level and plays its first game to this plus 2.
    spawner.obstaclesInLevel = 5;

    var playerGo = make("Player", 0, -3);
    // The same PlayerState goes to the scene and the spawner; player.spawner is set back at the
    // end of build.
    var player = scene.player = spawner.player = playerGo.AddComponent<PlayerState>();
    shifter.player = player;
    var mover = playerGo.AddComponent<MoveTowardsMagnet>();
    // The magnets stand on the player's row, y -3, at the three lane positions.
    mover.leftMagnet = make("Left Magnet", -1.5f, -3).transform;
    mover.centerMagnet = make("Center Magnet", 0, -3).transform;
    mover.rightMagnet = make("Right Magnet", 1.5f, -3).transform;
    mover.power = 150;
    // The pieces start at -0.3 and 0.3, 0.5 wide, so together they span -0.55 to 0.55 and both lie
    // inside the center obstacle's span.
    mover.leftPlayer = piece("Left Piece", -0.3f, playerGo.transform);
    mover.rightPlayer = piece("Right Piece", 0.3f, playerGo.transform);
    var between = make("Player Separator", 0, -3, playerGo.transform);
    sprite(between, 0.1f, 0.1f);
    var position = between.AddComponent<PositionPlayerSeparator>();
    position.left = mover.leftPlayer.GetComponent<SpriteRenderer>();
    position.right = mover.rightPlayer.GetComponent<SpriteRenderer>();

    var ui = make("UI Root").transform;
    var menu = player.menuPanel = ui<dfPanel>("Menu", ui);
    player.logo = ui<dfSprite>("Logo", menu.transform);
    player.menuScoreLabel = ui<dfLabel>("Score", menu.transform);
    player.highScoreLabel = ui<dfLabel>("Highscore", menu.transform);
    player.highScoreTextLabel = ui<dfLabel>("Highscore Text", menu.transform);
    player.playAgainButton = ui<dfButton>("Play", menu.transform);
    player.rateButton = ui<dfButton>("Rate", menu.transform);
    player.moreGamesButton = ui<dfButton>("More Games", menu.transform);
    player.tutorialButton = ui<dfButton>("Tutorial", menu.transform);
    player.highscoresButton = ui<dfButton>("Highscores", menu.transform);
    player.achievementsButton = ui<dfButton>("Achievements", menu.transform);
    player.shareButton = ui<dfButton>("Share", menu.transform);
    player.watchReplaysButton = ui<dfButton>("Watch Replays", menu.transform);
    player.facebookButton = ui<dfButton>("Facebook", menu.transform);
    player.twitterButton = ui<dfButton>("Twitter", menu.transform);
    player.googlePlusButton = ui<dfButton>("Google Plus", menu.transform);
    player.inGamePanel = ui<dfPanel>("In Game", ui);
    // The in-game panel starts fully transparent while the menu shows.
    player.inGamePanel.Opacity = 0;
    player.inGameScoreLabel = ui<dfLabel>("In Game Score", player.inGamePanel.transform);
    player.pauseButton = ui<dfCheckbox>("Pause", player.inGamePanel.transform);
    player.pausePanel = ui<dfPanel>("Paused", ui, false);

    // The popup starts disabled and transparent; Program waits for its opacity to reach 1 before
    // answering it.
    var popup = ui<dfPanel>("Popup", ui, false);
    popup.Opacity = 0;
    player.popupPanel = popup.gameObject.AddComponent<PopupPanel>();
    player.popupPanel.title = ui<dfLabel>("Title", popup.transform);
    player.popupPanel.left = ui<dfButton>("Left", popup.transform);
    player.popupPanel.right = ui<dfButton>("Right", popup.transform);

    var tutorial = playerGo.AddComponent<Tutorial>();
    // Starts disabled; Program waits during the first play for it to be disabled again.
    tutorial.enabled = false;
    tutorial.tutorialPanel = ui<dfPanel>("Tutorial", ui, false);
    tutorial.narrator = ui<dfLabel>("Narrator", tutorial.tutorialPanel.transform);
    tutorial.leftShow = ui<dfSprite>("Left Hint", tutorial.tutorialPanel.transform);
    tutorial.rightShow = ui<dfSprite>("Right Hint", tutorial.tutorialPanel.transform);
    tutorial.bothShow = ui<dfSprite>("Both Hint", tutorial.tutorialPanel.transform);
    tutorial.centerShow = ui<dfSprite>("Center Hint", tutorial.tutorialPanel.transform);
    tutorial.textXFDuration = 0.4f;
    tutorial.textXFPause = 0.3f;
    tutorial.hintDimToOpacity = 0.4f;
    tutorial.hintXFDuration = 0.3f;
    tutorial.secondsUntilStayConfirmed = 0.5f;
    tutorial.partOneShowSeconds = 1;
    tutorial.textXFEase = GoEaseType.CubicInOut;
    tutorial.hintXFEase = GoEaseType.Linear;

    player.hudFPS = make("HUD").AddComponent<HUDFPS>();
    player.hudFPS.enabled = false;
    var audio = make("Audio");
    // Five AudioSources share one object; each field gets its own component.
    player.music = audio.AddComponent<AudioSource>();
    player.startSound = audio.AddComponent<AudioSource>();
    player.deathSound = audio.AddComponent<AudioSource>();
    player.levelMarkerPassedSound = audio.AddComponent<AudioSource>();
    player.grindSound = audio.AddComponent<AudioSource>();
    player.levelMarkerPassedPitch = new FRange(0.9f, 1.2f);
    player.deathSpeedThreshold = 0.5f;
    player.deathSmashForce = 5;
    player.menuMusicVolume = 0.3f;
    player.inGameMusicVolume = 0.8f;
    player.pulseConfig = new PulseConfig {
      shareColor = new Color32(255, 200, 0, 255), easeType = GoEaseType.CubicInOut, startDelay = 0.5f, duration = 0.6f,
      nonHighscoreBestLabel = "BEST", highscoreBestLabel = "NEW BEST!"
    };
    player.spawner = spawner;
    player.replay = replay;
    return scene;
  }

  /// <summary>The player's input: holds the side that dodges the nearest obstacle still ahead, or the one that hits it.</summary>
  public void dodge(bool crash) {
    var spawner = player.spawner;
    // Candidates are pooled objects under the spawner tagged Obstacle whose y is above -3.6, 0.6
    // below the pieces' row, so one still passing counts: at -3.4 it is chosen, at -3.7 it is not;
    // the lowest is the nearest.
    var next = spawner.GetComponentsInChildren<PooledData>().Where(o => o.CompareTag("Obstacle") && o.transform.position.y > -3.6f)
      .OrderBy(o => o.transform.position.y).FirstOrDefault();
    // With nothing ahead both keys are released; the center obstacle is dodged with both keys, and
    // any other prefab, the edges, with neither, its crash case holding both.
    if (next == null) keys(false, false);
    else if (next.prefab == spawner.leftObstaclePrefab) keys(false, !crash);
    else if (next.prefab == spawner.rightObstaclePrefab) keys(!crash, false);
    else if (next.prefab == spawner.centerObstaclePrefab) keys(!crash, !crash);
    else keys(crash, crash);
  }

  /// <summary>
  /// Keys stay as set until the next call, so callers release them explicitly.
  /// </summary>
  public static void keys(bool left, bool right) {
    Host.SetKey(KeyCode.LeftArrow, left);
    Host.SetKey(KeyCode.RightArrow, right);
  }
}
