// One test for each job of the game, played from its scene through frames and input.
using System;
using System.IO;
using System.Linq;
using Code;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using Xunit;
using static Harness;

public class JobTests {
  [Fact]
  public void Boot_sets_the_screen_fetches_the_switches_and_starts_a_session() {
    Assert.True(Screen.autorotateToPortrait && Screen.autorotateToPortraitUpsideDown);
    Assert.False(Screen.autorotateToLandscapeLeft || Screen.autorotateToLandscapeRight);
    Assert.Equal(-1, Screen.sleepTimeout);
    Assert.True(LORVARELGame.instance.configuration.value.get.value.isSome);
    Assert.Contains("[device] navigation bar hidden", printed);
    Assert.Matches(@"GET /switches\.json\?t=\d+", printed);
    collected("&ec=session&ea=start&sc=start", 0);
    Assert.ThrowsAny<Exception>(() => LORVARELGame.setup(true, -1, "", new Option<LORVARELGame.AnalyticsData>()));
  }

  [Fact]
  public void Switches_give_every_section() {
    var c = LORVARELGame.instance.configuration.value.get.value.get;
    Assert.Equal("interstitial-0000", c.admob.interstitialId);
    Assert.True(c.vungle.displayCloseButton);
    Assert.Equal(LORVARELConfig.Banner.Type.Bottom, c.banner.get.type);
    Assert.Equal(F.some(1f), c.interstitials.get.startDelay);
    Assert.Equal(5f, Assert.IsType<LORVARELConfig.AdsEnabledWhen.Unlicensed>(c.adsEnabledWhen).timeoutS);
    Assert.Equal(F.some("https://example.com/google-plus"), c.links.googlePlus);
    Assert.Equal(new Rect(0, 1770, 1080, 150), c.revmob.bottomBannerRect);
    Assert.True(c.adNetIncentivizedEnabled(e => e.contains(AdNetwork.Vungle)));
    Assert.False(c.adNetBannersEnabled(e => e.contains(AdNetwork.Chartboost)));
    Assert.Contains("adsEnabledWhen: Unlicensed[androidPublicKey: public-key, timeoutS: 5]", c.ToString());
  }

  [Fact]
  public void Ads_show_on_the_menu_with_the_quit_popup_and_after_a_death() {
    Assert.IsType<LorvarelAdsImpl>(await(LORVARELGame.instance.ads).value.get);
    var from = printed.Length;
    var s = scene();
    run(1.1f);
    Assert.Contains("AdMob banner at Bottom", printed.Substring(from));
    Assert.Contains("interstitial (start)", printed.Substring(from));
    tap(KeyCode.Escape);
    run(0.6f);
    Assert.Contains("interstitial (quit)", printed.Substring(from));
    s.player.popupPanel.right.DoClick();
    run(10);
    s.player.playAgainButton.DoClick();
    die(s);
    until(() => printed.IndexOf("interstitial (after death)", from) >= 0, 10);
  }

  [Fact]
  public void Analytics_sessions_and_app_views_reach_the_collector_with_one_client_id() {
    var from = printed.Length;
    scene();
    Host.Pause(true);
    Host.Pause(false);
    Application.Quit();
    collected("t=appview&cd=menu", from);
    await(() => printed.Substring(from).Split("sc=end").Length >= 3 && printed.IndexOf("sc=start", from) >= 0);
    var cid = "&cid=" + PlayerPrefs.GetString("google-analytics-client-id") + "&";
    Assert.All(printed.Substring(from).Split('\n').Where(l => l.StartsWith("[collector]")), l => Assert.Contains(cid, l));
  }

  [Fact]
  public void Menu_opens_dead_with_the_highscore_and_the_configured_buttons() {
    DexLand.i.registerHighScore(12);
    var p = scene(tutorialPassed: false).player;
    DexLand.i.registerHighScore(0);
    Assert.True(p.dead);
    Assert.Equal("12", p.highScoreLabel.Text);
    Assert.All(new[] { p.rateButton, p.moreGamesButton, p.facebookButton, p.twitterButton, p.googlePlusButton }, b => Assert.True(b.enabled));
    Assert.False(p.watchReplaysButton.enabled);
    Assert.True(p.highscoresButton.IsVisible && p.achievementsButton.IsVisible);
    Assert.False(p.tutorialButton.IsVisible);
    Assert.Contains("open URL https://example.com/twitter", prints(p.twitterButton.DoClick));
  }

  [Fact]
  public void Play_resets_the_score_starts_the_run_and_ignores_a_second_start() {
    var p = scene().player;
    p.playAgainButton.DoClick();
    Assert.False(p.dead);
    Assert.True(p.spawner.playing && p.GetComponent<MoveTowardsMagnet>().enabled);
    p.score = 3;
    p.playAgainButton.DoClick();
    Assert.Equal(3, p.score);
    run(0.4f);
    Assert.Equal(1, p.inGamePanel.Opacity);
    Assert.Equal(0, p.menuPanel.Opacity);
    Assert.Equal(p.inGameMusicVolume, p.music.volume, 3);
  }

  [Fact]
  public void Tutorial_narrates_four_held_steps_then_starts_play() {
    var from = printed.Length;
    var p = scene(tutorialPassed: false).player;
    var tutorial = p.GetComponent<Tutorial>();
    p.playAgainButton.DoClick();
    Assert.False(p.spawner.playing);
    var lines = new System.Collections.Generic.List<string> { "" };
    var frames = 0;
    until(() => !tutorial.enabled, 90, () => {
      var text = tutorial.narrator.Text;
      if (lines.Last() != text) {
        Assert.True(frames > 120 || !lines.Last().StartsWith("Hold") && !lines.Last().StartsWith("Release"));
        lines.Add(text);
        frames = 0;
      }
      var asked = ++frames > 120;
      Scene.keys(asked == text.Contains("left"), asked == text.Contains("right"));
    });
    Assert.Equal(new[] {
      "", "Welcome", "Hold left\nto move left", "Excellent!", "Hold right\nto move right", "Fantastic!",
      "Hold\nleft & right\nto split", "Nice one!", "Release\nto re-center", "Great!", "Avoid\nsharp objects!", "Enjoy!", ""
    }, lines);
    Assert.Equal(1, PlayerPrefs.GetInt(PlayerState.PP_TUTORIAL_PASSED));
    Assert.True(p.tutorialButton.IsVisible && p.spawner.playing);
    collected("ec=tutorial&ea=finished", from);
  }

  [Fact]
  public void Controls_read_arrows_letters_and_touches_by_half() {
    scene();
    Scene.keys(true, false);
    Assert.True(Controls.left && !Controls.right);
    Host.SetKey(KeyCode.D, true);
    Assert.True(Controls.left && Controls.right);
    Scene.keys(false, false);
    Host.SetKey(KeyCode.D, false);
    Host.touches.Add(new Touch { position = new Vector2(900, 300) });
    Assert.True(Controls.right && !Controls.left);
  }

  [Fact]
  public void Movement_pulls_the_pieces_to_the_magnets_that_the_input_picks() {
    var p = playing().player;
    var m = p.GetComponent<MoveTowardsMagnet>();
    Transform left = m.leftPlayer.transform, right = m.rightPlayer.transform;
    run(1, () => Scene.keys(true, true));
    Assert.Equal(-1.5f, left.position.x, 1);
    Assert.Equal(1.5f, right.position.x, 1);
    Assert.False(m.leftPlayer.GetComponent<Animator>().GetBool("Close"));
    run(1, () => Scene.keys(true, false));
    Assert.Equal(-1.5f, right.position.x, 1);
    Assert.True(left.position.x <= right.position.x);
    left.localPosition = new Vector3(left.localPosition.x, 1);
    left.rotation = Quaternion.Euler(0, 0, 45);
    Host.Step(frame);
    Assert.Equal(0, left.localPosition.y, 1);
    Assert.Equal(Quaternion.identity, left.rotation);
    var animator = m.leftPlayer.GetComponent<Animator>();
    Assert.True(animator.GetBool("Close") && !animator.GetBool("Dead"));
    Assert.Equal(-1, animator.GetInteger("Screen Part"));
    Assert.True(left.GetComponentsInChildren<ParticleSystem>().Single(ps => ps.CompareTag("Grind")).isPlaying);
    Assert.True(p.grindSound.isPlaying);
  }

  [Fact]
  public void Camera_shifts_toward_the_pressed_side_and_recentres() {
    var s = playing();
    var camera = s.camera.transform;
    run(0.5f, () => Scene.keys(true, false));
    Assert.Equal(-0.5f, camera.position.x, 3);
    run(0.5f, () => Scene.keys(true, true));
    Assert.Equal(0, camera.position.x, 3);
    die(s);
    run(0.5f, () => Scene.keys(false, true));
    Assert.Equal(0, camera.position.x, 3);
  }

  [Fact]
  public void Obstacles_spawn_pooled_score_level_up_and_reset_on_the_next_play() {
    var s = playing();
    var p = s.player;
    var spawner = p.spawner;
    until(() => p.score > spawner.obstaclesInLevel, 60, () => s.dodge(false));
    Assert.True(spawner.currentSpeed > spawner.speed);
    Assert.Equal(4 * 4 + 1, spawner.transform.children.Count);
    die(s);
    var speed = spawner.currentSpeed;
    run(0.2f);
    Assert.True(spawner.currentSpeed < speed);
    p.playAgainButton.DoClick();
    Assert.Equal(0, spawner.obstaclesSpawned);
    Assert.Equal(spawner.speed, spawner.currentSpeed);
    Assert.Empty(spawner.GetComponentsInChildren<Code.Data.PooledData>());
  }

  [Fact]
  public void Death_smashes_the_pieces_and_records_a_new_best_when_the_world_stops() {
    DexLand.i.registerHighScore(0);
    var from = printed.Length;
    var s = playing();
    var p = s.player;
    until(() => p.score >= 2, 30, () => s.dodge(false));
    die(s);
    var smashed = p.GetComponentsInChildren<Rigidbody2D>().Where(b => !b.GetComponent<SpriteRenderer>().enabled).ToList();
    Assert.NotEmpty(smashed);
    Assert.All(smashed, b => Assert.True(b.GetComponent<ParticleSystem>().isPlaying));
    Assert.All(p.GetComponentsInChildren<ParticleSystem>().Where(ps => ps.CompareTag("Trail")), ps => Assert.False(ps.isPlaying));
    Assert.True(p.deathSound.isPlaying && p.menuPanel.enabled);
    until(() => p.highScoreTextLabel.Text == p.pulseConfig.highscoreBestLabel, 10);
    Assert.Equal(p.score.ToString(), p.highScoreLabel.Text);
    Assert.Equal(p.score, DexLand.i.highscore);
    Assert.Contains($"score {p.score} reported to highscores", printed.Substring(from));
    collected("ec=scores&ea=highscore", from);
  }

  [Fact]
  public void Passing_a_level_marker_plays_its_particles_and_a_pitched_sound() {
    var s = playing();
    var p = s.player;
    var markers = p.GetComponentsInChildren<ParticleSystem>().Where(ps => ps.CompareTag("LevelMarker")).ToList();
    markers.ForEach(m => m.Stop());
    until(() => p.levelMarkerPassedSound.isPlaying, 30, () => s.dodge(false));
    Assert.InRange(p.levelMarkerPassedSound.pitch, p.levelMarkerPassedPitch.from, p.levelMarkerPassedPitch.to);
    Assert.Contains(markers, m => m.isPlaying);
  }

  [Fact]
  public void Pause_checkbox_stops_time_and_shows_the_pause_panel() {
    var s = playing();
    var spawner = s.player.spawner;
    until(() => spawner.obstaclesSpawned > 0, 5);
    var obstacle = spawner.GetComponentsInChildren<Code.Data.PooledData>().First().transform;
    s.player.pauseButton.IsChecked = true;
    var y = obstacle.position.y;
    run(1);
    Assert.Equal(0, Time.timeScale);
    Assert.True(s.player.pausePanel.enabled);
    Assert.Equal(y, obstacle.position.y);
    s.player.pauseButton.IsChecked = false;
    run(0.1f);
    Assert.False(s.player.pausePanel.enabled);
    Assert.True(obstacle.position.y < y);
  }

  [Fact]
  public void Escape_on_the_menu_asks_to_quit() {
    var popup = scene().player.popupPanel;
    tap(KeyCode.Escape);
    Assert.Equal("Quit?", popup.title.Text);
    run(0.5f);
    popup.right.DoClick();
    run(0.5f);
    Assert.False(popup.panel.enabled);
    tap(KeyCode.Escape);
    run(0.5f);
    popup.left.DoClick();
    Assert.True(Host.quitting);
  }

  [Fact]
  public void Share_button_after_a_scored_death_shares_a_screenshot() {
    var from = printed.Length;
    var s = playing();
    var p = s.player;
    until(() => p.score > 0, 30, () => s.dodge(false));
    die(s);
    Assert.True(p.shareButton.IsVisible);
    var color = p.shareButton.NormalBackgroundColor;
    run(1);
    Assert.NotEqual(color, p.shareButton.NormalBackgroundColor);
    File.Delete(Path.Combine(Application.persistentDataPath, "screenshot.png"));
    Assert.Contains("[device] share intent", prints(p.shareButton.DoClick));
    Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "screenshot.png")));
    collected("ea=share-button-clicked", from);
  }

  [Fact]
  public void Recording_devices_record_each_play_and_share_through_the_replay_widget() {
    var from = printed.Length;
    Everyplay.Supported = true;
    try {
      var s = scene();
      var p = s.player;
      Assert.True(p.watchReplaysButton.enabled);
      Everyplay.Supported = true;
      run(2.2f);
      Assert.Contains("recording started", prints(p.playAgainButton.DoClick));
      until(() => p.score > 0, 30, () => s.dodge(false));
      die(s);
      Assert.True(p.replay.visible);
      Assert.False(p.shareButton.IsVisible);
      until(() => printed.Contains("[Everyplay] recording stopped"), 10);
      Assert.Contains("sharing modal", prints(() => p.replay.gameObject.SendMessage("OnMouseDown")));
      collected("ea=everyplay-upload-started", from);
      collected("ea=everyplay-upload-completed", from);
    } finally {
      Everyplay.Supported = false;
    }
  }

  [Fact]
  public void Frame_rate_is_measured_for_two_seconds_and_logo_clicks_toggle_the_overlay() {
    var from = printed.Length;
    var p = scene().player;
    run(2.2f);
    collected("ea=high-fps&ev=1", from);
    Assert.Contains("ea=fps-measure&ev=", printed.Substring(from));
    Assert.All(p.GetComponentsInChildren<ParticleSystem>().Where(ps => ps.CompareTag("Trail")), ps => Assert.True(ps.isPlaying));
    for (var i = 0; i < 10; i++) p.logo.DoClick();
    Assert.True(p.hudFPS.enabled);
  }

  [Fact]
  public void Background_fades_in_with_the_obstacles_spawned() {
    var s = playing();
    until(() => s.player.spawner.obstaclesSpawned == 3, 10);
    Host.Step(frame);
    Assert.Equal(3 / 20f, s.background.GetComponent<BackgroundFader>().fadedIn.color.a, 3);
  }

  [Fact]
  public void Separator_between_the_players_follows_and_scales_with_their_gap() {
    var p = playing().player;
    var m = p.GetComponent<MoveTowardsMagnet>();
    run(1, () => Scene.keys(true, true));
    float left = m.leftPlayer.transform.position.x, right = m.rightPlayer.transform.position.x;
    var separator = p.GetComponentInChildren<PositionPlayerSeparator>().transform;
    Assert.Equal((left + right) / 2, separator.position.x, 3);
    Assert.Equal((right - left) / 0.6f, separator.localScale.x, 3);
  }

  [Fact]
  public void Background_stretches_y_by_screen_ratio_over_target_ratio() {
    Screen.width = 1440;
    try {
      var background = scene().background.transform;
      Assert.Equal(1440f / 1920 / (9f / 16), background.localScale.y, 3);
      Assert.Equal(1, background.localScale.x);
    } finally {
      Screen.width = 1080;
    }
  }

  [Fact]
  public void Replay_widget_drops_pulses_hides_and_takes_clicks() {
    var replay = scene().player.replay;
    run(0.5f);
    Assert.False(replay.visible);
    replay.pulse = true;
    replay.visible = true;
    Assert.True(replay.visible);
    Assert.Equal(0.2f, replay.transform.localScale.x, 3);
    run(0.35f);
    Assert.Equal(1, replay.transform.localScale.x, 3);
    run(0.7f);
    Assert.True(replay.transform.localScale.x > 1);
    replay.visible = false;
    run(0.35f);
    Assert.False(replay.visible);
    var clicked = false;
    replay.onClick += () => clicked = true;
    replay.gameObject.SendMessage("OnMouseDown");
    Assert.True(clicked);
  }

  [Fact]
  public void DfUtil_tweens_opacity_and_keeps_the_control_enabled_only_above_zero() {
    scene();
    var control = new GameObject().AddComponent<dfLabel>();
    control.enabled = false;
    control.tweenShow(0.3f);
    Assert.True(control.enabled);
    run(0.35f);
    Assert.Equal(1, control.Opacity);
    control.tweenHide(0.3f);
    run(0.35f);
    Assert.Equal(0, control.Opacity);
    Assert.False(control.enabled);
    control.tweenOpacity(0.3f, 0, 0.5f);
    run(0.35f);
    Assert.Equal(0.5f, control.Opacity, 3);
    Assert.True(control.enabled);
  }

  [Fact]
  public void Tween_components_evaluate_offset_and_turn_the_short_way() {
    var go = new GameObject();
    var v2 = go.AddComponent<dfTweenVector2>();
    Assert.Equal(new Vector2(1, 2), v2.evaluate(Vector2.zero, new Vector2(2, 4), 0.5f));
    Assert.Equal(new Vector2(3, 5), v2.offset(new Vector2(1, 2), new Vector2(2, 3)));
    Assert.Equal(new Vector3(1, 2, 3), go.AddComponent<dfTweenVector3>().evaluate(Vector3.zero, new Vector3(2, 4, 6), 0.5f));
    var v4 = go.AddComponent<dfTweenVector4>();
    Assert.Equal(new Vector4(1, 2, 3, 4), v4.evaluate(new Vector4(0, 0, 0, 0), new Vector4(2, 4, 6, 8), 0.5f));
    Assert.Equal(new Vector4(2, 2, 2, 2), v4.offset(new Vector4(1, 1, 1, 1), new Vector4(1, 1, 1, 1)));
    var rotation = go.AddComponent<dfTweenRotation>();
    var z = rotation.evaluate(Quaternion.Euler(0, 0, 10), Quaternion.Euler(0, 0, 350), 0.5f).eulerAngles.z;
    Assert.True(z < 0.01f || z > 359.99f, z.ToString());
    Assert.Equal(90, rotation.offset(Quaternion.Euler(0, 0, 30), Quaternion.Euler(0, 0, 60)).eulerAngles.z, 3);
    v2.Disable();
    Assert.False(v2.enabled);
    v2.Enable();
    Assert.True(v2.enabled);
    v2.TweenName = "slide";
    Assert.StartsWith("slide - ", v2.ToString());
  }

  [Fact]
  public void Highscores_and_achievements_show_through_the_leaderboard_service() {
    var p = scene().player;
    Assert.Contains("[Social] leaderboard shown", prints(p.highscoresButton.DoClick));
    Assert.Contains("[Social] achievements shown", prints(p.achievementsButton.DoClick));
  }
}
