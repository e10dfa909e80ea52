// The rules, branches and error paths that the jobs rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using Code;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>
/// Each fact drives the game, its configuration or the library types through the shared Harness
/// helpers and checks one rule, branch or error path; several facts share static state such as
/// Application.platform and Host.touches.
/// </summary>
public class RuleTests {
  [Fact]
  public void Switches_fail_on_a_missing_section_or_an_unknown_value_and_take_optional_ones() {
    // Each malformed configuration is expected to come back as a failed result whose message names
    // the bad key or value, instead of throwing.
    Assert.Contains("'ads.vungle' is missing", config(j => j["ads"].AsObject().Remove("vungle")).exception.Message);
    Assert.Contains("Unknown banner type: 'left'", config(j => j["ads"]["banner"]["type"] = "left").exception.Message);
    Assert.Contains("Unknown 'ads enabled when'", config(j => j["ads"]["enabled-when"]["value"] = "sometimes").exception.Message);
    Assert.Contains("'ads.interstitials.global-delay' is not an int", config(j => j["ads"]["interstitials"]["global-delay"] = "x").exception.Message);
    // Missing twitter and banner sections are optional, so this configuration must still parse
    // into a value.
    var c = config(j => {
      j["links"].AsObject().Remove("twitter");
      j["ads"].AsObject().Remove("banner");
      j["ads"]["revmob"]["banner-rects"]["top"]["left"] = 10;
      j["ads"]["revmob"]["banner-rects"]["top"]["left-a"] = 500;
    }).value.get;
    Assert.Equal(new Option<string>(), c.links.twitter);
    // The top banner x is derived from both 'left' and 'left-a'; with 10 and 500 it comes out at
    // 108.
    Assert.Equal(108, c.revmob.topBannerRect.x);
    // With the banner section removed, banners stay off even when the predicate accepts every
    // network.
    Assert.False(c.adNetBannersEnabled(e => true));
  }

  [Fact]
  public void Enabled_when_picks_the_ads_and_the_licence_check_fails_off_Android() {
    withGame(switches(j => j["ads"]["enabled-when"]["value"] = "never"), g => Assert.IsType<LorvarelAdsNoOpImpl>(await(g.ads).value.get));
    withGame(switches(j => j["ads"]["enabled-when"]["value"] = "always"), g => Assert.IsType<LorvarelAdsImpl>(await(g.ads).value.get));
    // Leaving Android makes the licence check fail, so the ads future carries an
    // IllegalStateException instead of an implementation.
    Application.platform = RuntimePlatform.LinuxPlayer;
    try {
      withGame(switches(j => { }), g => Assert.IsType<IllegalStateException>(await(g.ads).exception));
    } finally {
      Application.platform = RuntimePlatform.Android;
    }
  }

  [Fact]
  public void Interstitials_after_death_wait_for_their_delay_and_cooldown() {
    // Global delay and cooldown are zeroed so only the manual delay of 2 and cooldown of 3 decide
    // when an interstitial shows.
    var ads = new LorvarelAdsImpl(config(j => {
      var i = j["ads"]["interstitials"];
      i["global-delay"] = 0;
      i["global-cooldown"] = 0;
      i["manual"]["delay"] = 2;
      i["manual"]["cooldown"] = 3;
    }).value.get);
    Assert.DoesNotContain("after death", prints(ads.showInterstitial));
    // Before 2 seconds nothing shows; after them one shows, and an immediate second call falls
    // inside the 3 second cooldown.
    run(2);
    Assert.Contains("after death", prints(ads.showInterstitial));
    Assert.DoesNotContain("after death", prints(ads.showInterstitial));
    run(3);
    Assert.Contains("after death", prints(ads.showInterstitial));
    // The no-op implementation must print nothing at all.
    Assert.Empty(prints(new LorvarelAdsNoOpImpl().showInterstitial));
  }

  [Fact]
  public void Menu_shows_only_configured_links() {
    withGame(switches(j => j["links"].AsObject().Remove("twitter")), g => {
      await(g.configuration);
      var p = scene().player;
      Assert.False(p.twitterButton.enabled);
      Assert.True(p.facebookButton.enabled && p.tutorialButton.IsVisible);
    });
  }

  [Fact]
  public void Tutorial_steps_need_an_unbroken_hold_and_its_button_asks_first() {
    var p = scene().player;
    var tutorial = p.GetComponent<Tutorial>();
    // The button only asks first; the tutorial stays disabled until the popup's left button is
    // clicked.
    p.tutorialButton.DoClick();
    Assert.Equal("Tutorial?", p.popupPanel.title.Text);
    Assert.False(tutorial.enabled);
    p.popupPanel.left.DoClick();
    Assert.True(tutorial.enabled);
    until(() => tutorial.narrator.Text.StartsWith("Hold left"), 10);
    // Left is held for 15 of every 20 frames, so the hold keeps breaking and the step must not
    // advance.
    run(4, () => Scene.keys(Time.frameCount % 20 < 15, false));
    Assert.StartsWith("Hold left", tutorial.narrator.Text);
    // Holding both keys together does not count as holding left either.
    run(4, () => Scene.keys(true, true));
    Assert.StartsWith("Hold left", tutorial.narrator.Text);
  }

  [Fact]
  public void Controls_take_neither_the_midpoint_nor_the_upper_quarter_and_two_touches_give_both() {
    scene();
    // Replaces the simulated touches and reads both control flags, so each call sees only the
    // positions it is given.
    Func<Vector2[], (bool, bool)> touch = positions => {
      Host.touches.Clear();
      Host.touches.AddRange(positions.Select(p => new Touch { position = p }));
      return (Controls.left, Controls.right);
    };
    // x 539 sits just left of the midpoint at 540, and y 1439 is just below the upper quarter, so
    // only left is pressed.
    Assert.Equal((true, false), touch(new[] { new Vector2(539, 1439) }));
    Assert.Equal((false, false), touch(new[] { new Vector2(540, 100) }));
    // Both touches fall in the upper quarter (y 1440 and 1500), so neither side counts.
    Assert.Equal((false, false), touch(new[] { new Vector2(100, 1440), new Vector2(1000, 1500) }));
    Assert.Equal((true, true), touch(new[] { new Vector2(100, 100), new Vector2(1000, 100) }));
  }

  [Fact]
  public void Level_ups_clamp_the_speed_and_separators_score_nothing() {
    var s = scene();
    var spawner = s.player.spawner;
    // One obstacle per level brings the level marker quickly, and the maximum speed of 4.2 must
    // clamp the speed after the level up.
    spawner.obstaclesInLevel = 1;
    spawner.maxSpeed = 4.2f;
    s.player.playAgainButton.DoClick();
    Func<Transform> separator = () => spawner.GetComponentsInChildren<Code.Data.PooledData>()
      .FirstOrDefault(o => o.CompareTag("LevelMarker"))?.transform;
    until(() => separator()?.position.y < -1.5f, 30, () => s.dodge(false));
    Assert.Equal(4.2f, spawner.currentSpeed);
    var score = s.player.score;
    var marker = separator();
    // The score is read once the marker has passed y -1.5, then the marker is followed further
    // down to prove that passing it adds nothing.
    until(() => marker.position.y < -3.3f, 5, () => s.dodge(false));
    run(0.1f, () => s.dodge(false));
    Assert.Equal(score, s.player.score);
  }

  [Fact]
  public void Escape_closes_only_a_fully_shown_popup_and_is_ignored_while_playing() {
    var p = scene().player;
    var popup = p.popupPanel.panel;
    tap(KeyCode.Escape);
    // The second tap arrives while the popup is still fading in, so it must be ignored and the
    // popup ends fully shown at opacity 1.
    tap(KeyCode.Escape);
    run(0.5f);
    Assert.True(popup.enabled && popup.Opacity == 1);
    tap(KeyCode.Escape);
    run(0.5f);
    Assert.False(popup.enabled);
    p.playAgainButton.DoClick();
    tap(KeyCode.Escape);
    Assert.False(popup.enabled);
  }

  [Fact]
  public void Score_stays_frozen_while_dead() {
    var s = playing();
    until(() => s.player.score > 0, 30, () => s.dodge(false));
    die(s);
    var score = s.player.score;
    // Even a direct write to the score while dead is undone within 3 seconds.
    s.player.score = score + 5;
    run(3);
    Assert.Equal(score, s.player.score);
  }

  [Fact]
  public void Logo_clicks_spread_over_more_than_ten_seconds_toggle_nothing() {
    var p = scene().player;
    // Ten clicks 1.2 seconds apart span more than ten seconds, so the FPS display must stay off.
    for (var i = 0; i < 10; i++) {
      p.logo.DoClick();
      run(1.2f);
    }
    Assert.False(p.hudFPS.enabled);
  }

  [Fact]
  public void Futures_fail_through_map_and_flatMap_and_recover() {
    var failed = Future.successful(1).map<int>(_ => throw new Exception("boom"));
    Assert.Equal("boom", failed.value.get.exception.Message);
    Assert.Equal("boom", failed.flatMap(Future.successful).map(a => a + 1).value.get.exception.Message);
    Assert.Equal("bang", Future.successful(1).flatMap<int>(_ => throw new Exception("bang")).value.get.exception.Message);
    Assert.Equal(F.some(2), failed.recover(e => F.some(2)).value.get.value);
    // A recover that returns an empty Option keeps the original failure.
    Assert.Equal("boom", failed.recover(e => new Option<int>()).value.get.exception.Message);
  }

  [Fact]
  public void Changed_values_pass_only_changes_and_zip_waits_for_both() {
    var number = RxRef.a(1);
    var changes = new List<int>();
    number.changedValues().subscribe(changes.Add);
    // Writing 1 over 1 emits nothing, and the initial value is never emitted, so only 2 and 3
    // arrive.
    number.value = 1;
    number.value = 2;
    number.value = 2;
    number.value = 3;
    Assert.Equal(new[] { 2, 3 }, changes);
    var text = new Subject<string>();
    var pairs = new List<Tpl<int, string>>();
    number.zip(text).subscribe(pairs.Add);
    // zip emits nothing until both sides have a value; the push of "x" pairs it with the current
    // 3, then 4 pairs with "x".
    Assert.Empty(pairs);
    text.push("x");
    number.value = 4;
    Assert.Equal(new[] { new Tpl<int, string>(3, "x"), new Tpl<int, string>(4, "x") }, pairs);
  }

  [Fact]
  public void Markov_transitions_follow_their_weights() {
    // A fixed seed keeps the sampled counts repeatable.
    UnityEngine.Random.InitState(3);
    MarkovState<string> a = null, b = null;
    a = MarkovState.a("a", F.lazy(() => new[] { MarkovTransition.a(a, 3), MarkovTransition.a(b, 1) }));
    b = MarkovState.a("b", F.lazy(() => new[] { MarkovTransition.a(a, 1) }));
    // Weights 3 and 1 give b a chance of one in four, about 1000 of 4000 draws; the range allows
    // 150 either way.
    Assert.InRange(Enumerable.Range(0, 4000).Count(_ => a.next == b), 850, 1150);
    // b has a single transition, so its next state is always a.
    Assert.Same(a, b.next);
  }
}
