/*
 * Runs the menu, play and death cycle of the two-piece player and wires the surrounding UI, sound,
 * ads, analytics and Everyplay recording. Start hooks up every button and service once, then
 * subscribes to the reactive _dead and _score refs, and those subscriptions drive music volume,
 * the spawner, the mover, the panels and the share controls. A round starts in playClicked, which
 * sets dead to false and then either runs the tutorial or calls startPlaying. An Obstacle
 * collision calls die, which sets dead to true and starts watchDeath. That coroutine waits for the
 * spawner to slow down before it records the score, the highscore, recording metadata and an
 * interstitial.
 */
using System;
using System.Collections;
using System.IO;
using Code;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Binding;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Iter;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Tween;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using Utils;
using F = com.beltelor.LORVARELLib.Functional.F;
using LORVARELGame = com.beltelor.LORVARELGame;
using CollisionEnter2DForwarder = com.beltelor.LORVARELLib.Components.Forwarders.CollisionEnter2DForwarder;

[RequireComponent(typeof(MoveTowardsMagnet))]
public class PlayerState : MonoBehaviour {
    /// <summary>
    /// Duration shared by the panel and button show/hide tweens and the music volume fade.
    /// </summary>
    public const float tweenTime = 0.35f;

    /// <summary>
    /// PlayerPrefs key; hasFinishedTutorial treats only the value 1 as passed, and tutorialFinished
    /// writes 1.
    /// </summary>
    public const string PP_TUTORIAL_PASSED = "tutorial-passed";
    public readonly IRxRef<int> _score = RxRef.a(0);
    /// <summary>
    /// Starts true, so the object begins in the menu state until playClicked clears it.
    /// </summary>
    public readonly IRxRef<bool> _dead = RxRef.a(true);
    public ObstacleSpawner spawner;
    public dfSprite logo;
    public HUDFPS hudFPS;
    public dfLabel inGameScoreLabel;
    public dfLabel menuScoreLabel;
    public dfLabel highScoreLabel;
    public dfLabel highScoreTextLabel;
    public dfButton playAgainButton;
    public dfButton rateButton;
    public dfButton moreGamesButton;
    public dfButton tutorialButton;
    public dfButton highscoresButton;
    public dfButton achievementsButton;
    public dfButton shareButton;
    public dfButton watchReplaysButton;
    public dfButton facebookButton;
    public dfButton twitterButton;
    public dfButton googlePlusButton;
    public dfCheckbox pauseButton;
    public dfControl pausePanel;
    public dfPanel menuPanel;
    public dfPanel inGamePanel;
    public PopupPanel popupPanel;
    public AudioSource music;
    public AudioSource startSound;
    public AudioSource deathSound;
    public AudioSource levelMarkerPassedSound;
    public AudioSource grindSound;
    public FRange levelMarkerPassedPitch;
    /// <summary>
    /// watchDeath keeps waiting while spawner.currentSpeed is above this value.
    /// </summary>
    public float deathSpeedThreshold;
    /// <summary>
    /// Scales the vector from each rigidbody to the piece that hit an obstacle.
    /// </summary>
    public float deathSmashForce;
    public float menuMusicVolume;
    public float inGameMusicVolume;
    public PulseConfig pulseConfig;
    public Replay replay;
    private MoveTowardsMagnet mover;
    private GoTweenFlow highscorePulseFlow;
    /// <summary>
    /// Set from the Everyplay.ReadyForRecording callback.
    /// </summary>
    private bool everyplayIsReady;
    /// <summary>
    /// Stays false until the first two-second FPS sample has been averaged, so canRecord is false
    /// before then.
    /// </summary>
    private bool highFps;

    /// <summary>
    /// Writes are dropped while dead, which is why playClicked resets _score.value directly before
    /// it clears dead.
    /// </summary>
    public int score {
        get { return _score.value; }
        set {
            if (!dead) _score.value = value;
        }
    }

    public bool dead {
        get { return _dead.value; }
        set { _dead.value = value; }
    }
    
    /// <summary>
    /// All three checks must pass; otherwise controlSharing shows the screenshot share button
    /// instead of the replay control.
    /// </summary>
    public bool canRecord {
        get { return everyplayIsReady && highFps && Everyplay.IsRecordingSupported(); }
    }

    void Start() {
        var tg = LORVARELGame.LORVARELGame.instance;
        // Clicks on the logo, filtered through withinTimeframe(10, 10f), toggle the FPS HUD.
        DFBind.clicksObservable(logo).withinTimeframe(10, 10f)
               .subscribe(_ => hudFPS.enabled = !hudFPS.enabled);

        // Averages the first tuple field of the FPS samples buffered over 2 seconds, or 0 if there
        // are none, then unsubscribes so this happens once. For example, an average of 48 leaves
        // highFps false, so no trails are played and canRecord stays false.
        FPS.fps.timeBuffer(2f)
            .subscribe((fps, fpsSubscription) => {
                var avgFps = fps.iter().avg(_ => _._1).getOrElse(0f);
                highFps = avgFps >= 50f;
                tg.analytics.Event("performance", "fps-measure", value: (int) avgFps);
                tg.analytics.Event("performance", "high-fps", value: highFps ? 1 : 0);
                if (highFps) playTrailParticleSystems();
                fpsSubscription.unsubscribe();
            });

        Everyplay.SetTargetFPS(30);
        Everyplay.SetDisableSingleCoreDevices(true);
        // The lambda parameter is the event argument and hides the canRecord property inside the
        // lambda.
        Everyplay.ReadyForRecording += canRecord => everyplayIsReady = canRecord;

        Everyplay.UploadDidStart += id => tg.analytics.Event("sharing", "everyplay-upload-started");
        Everyplay.UploadDidComplete += id => tg.analytics.Event("sharing", "everyplay-upload-completed");

        replay.hideInstant();

        // An iteration count of -1 with PingPong loops the colour pulse back and forth without
        // end; controlSharing restarts it and playClicked pauses it.
        highscorePulseFlow = new GoTweenFlow(new GoTweenCollectionConfig().setIterations(-1, GoLoopType.PingPong));
        highscorePulseFlow.insert(pulseConfig.startDelay,
                                  Go.to(TF.a(() => (Color) shareButton.NormalBackgroundColor,
                                             _ => shareButton.NormalBackgroundColor = _),
                                        pulseConfig.duration,
                                        new GoTweenConfig()
                                            .colorProp("value", pulseConfig.shareColor)
                                            .setEaseType(pulseConfig.easeType)));

        registerMenuScreen();
        tg.ads.onSuccess(ads => {
            ads.showStartInterstitial();
            ads.showBanner();
        });

        var ds = DexLand.i;
        highscoresButton.IsVisible = achievementsButton.IsVisible = ds.highscoresSupported;
        if (ds.highscoresSupported) {
            highscoresButton.Click += (control, @event) => ds.showHighscores();
            achievementsButton.Click += (control, @event) => ds.showAchievements();
        }

        mover = GetComponent<MoveTowardsMagnet>();
        highScoreLabel.Text = ds.highscore.ToString();

        Action<dfButton, Action> netBtn = (btn, act) => {
            Code.DfUtil.tweenShow(btn, tweenTime);
            btn.Click += (control, @event) => act();
        };
        // remoteBtn returns an Action<string>, so each optional link that is present shows its
        // button and opens that URL on click with an analytics event.
        Func<dfButton, string, Action<string>> remoteBtn = (btn, evt) => url => netBtn(btn, () => {
            tg.analytics.Event("links", evt);
            Application.OpenURL(url);
        });

        // The link buttons stay disabled until configuration loads and each button's link is
        // found.
        rateButton.enabled = moreGamesButton.enabled = 
            facebookButton.enabled = twitterButton.enabled = googlePlusButton.enabled = watchReplaysButton.enabled = false;
        tg.configuration.onSuccess(c => {
            c.links.rate.each(remoteBtn(rateButton, "rate"));
            c.links.moreGames.each(remoteBtn(moreGamesButton, "more-games"));
            c.links.facebook.each(remoteBtn(facebookButton, "facebook"));
            c.links.twitter.each(remoteBtn(twitterButton, "twitter"));
            c.links.googlePlus.each(remoteBtn(googlePlusButton, "google-plus"));
        });
        tg.configuration.onSuccess(_ => {
            // The replay feed button is added only if Everyplay reports support.
            if (Everyplay.IsSupported()) netBtn(watchReplaysButton, () => Everyplay.ShowWithPath("/feed/game"));
        });

        playAgainButton.Click += (control, @event) => playClicked();

        // pause gameplay
        pauseButton.CheckChanged += (control, paused) => {
            // A timeScale of 0 freezes physics and scaled time while the pause box is checked.
            Time.timeScale = paused ? 0 : 1;
            pausePanel.enabled = paused;
        };

        // Runs on every value of _dead: it fades the music, turns the spawner and mover on or off,
        // and updates the sharing controls. F.opt skips the separator when no
        // PositionPlayerSeparator child exists.
        _dead.subscribe(v => {
            var vol = v ? menuMusicVolume : inGameMusicVolume;
            Go.to(TF.a<float>(() => music.volume, _ => music.volume = _),
                  tweenTime,
                  new GoTweenConfig().setEaseType(GoEaseType.Linear)
                                     .floatProp("value", vol));
            spawner.playing = !v;
            mover.enabled = !v;
            controlSharing();
            // Toggle player seps here.
            F.opt(GetComponentInChildren<PositionPlayerSeparator>()).each(
                _ => _.GetComponent<SpriteRenderer>().enabled = !v
            );
        });

        // Panel fades and the menu app view follow changes of _dead.
        _dead.changedValues().subscribe(v => {
            tweenPanelVisibility(menuPanel, v);
            tweenPanelVisibility(inGamePanel, !v);
            if (v) registerMenuScreen();
        });

        _score.subscribe(v => {
            // A zero score hides the share button.
            shareButton.IsVisible = v > 0; // We need to update shareButton visibility on score change.
            inGameScoreLabel.Text = v.ToString();
            menuScoreLabel.Text = v.ToString();
        });

        tutorialButton.IsVisible = hasFinishedTutorial;
        tutorialButton.Click += (control, @event) => showTutorial();
        Action shareClicked = () => LORVARELGame.LORVARELGame.instance.analytics.Event("sharing", "share-clicked");
        replay.onClick += () => {
            shareClicked();
            shareVideoClicked();
        };
        shareButton.Click += (control, @event) => {
            shareClicked();
            shareButtonClicked();
        };

        // Each forwarder's own GameObject is captured, so the handlers know which player piece was
        // touched.
        foreach (var forwarder in GetComponentsInChildren<CollisionEnter2DForwarder>()) {
            var go = forwarder.gameObject;
            forwarder.enter += c => onCollision(go, c);
        }
        foreach (var forwarder in GetComponentsInChildren<com.beltelor.LORVARELLib.Components.Forwarders.TriggerEnter2DForwarder>()) {
            var go = forwarder.gameObject;
            forwarder.enter += c => onTrigger(go, c);
        }
    }

    void Update() {
		// ESC is handled only while the spawner is stopped. An open popup closes only once its
		// fade-in has reached full opacity; otherwise ESC asks to quit.
		if (LORVARELGame.LORVARELGame.ESCPressed && !spawner.playing) {
			if (popupPanel.panel.enabled) {
                if (popupPanel.panel.Opacity == 1) hidePopup();
            } else {
                showQuit();
            }
		}
	}

    void OnGUI() {
        LORVARELGame.LORVARELGame.OnGUI();
    }

    private void showQuit() {
        showPopup("Quit?", "Yes", "No", () => Application.Quit(), hidePopup);
    }

    private void showTutorial() {
        showPopup("Tutorial?", "Yes", "No", () => { hidePopup(); playClicked(true); }, hidePopup);
    }

    /// <summary>
    /// Hides the replay control and requests the quit interstitial on every popup, the tutorial
    /// prompt included.
    /// </summary>
    private void showPopup(string title, string left, string right, Act onLeft, Act onRight) {
        replay.hide();
        popupPanel.setup(title, left, right, onLeft, onRight);
        Code.DfUtil.tweenShow(popupPanel.panel, tweenTime);
        LORVARELGame.LORVARELGame.instance.ads.onSuccess(_ => _.showQuitInterstitial());
    }

    private void hidePopup() {
        // Restores the share or replay control that showPopup hid.
        controlSharing();
        Code.DfUtil.tweenHide(popupPanel.panel, tweenTime);
    }

    private void shareVideoClicked() {
        LORVARELGame.LORVARELGame.instance.analytics.Event("sharing", "share-video-clicked");
        Everyplay.ShowSharingModal();
    }

    void shareButtonClicked() {
        LORVARELGame.LORVARELGame.instance.analytics.Event("sharing", "share-button-clicked");
        // Built to match where CaptureScreenshot puts a relative file name on mobile; the
        // directory is created first so that path exists.
        var fn = Application.persistentDataPath + "/screenshot.png";
        Directory.CreateDirectory(Application.persistentDataPath);
        Application.CaptureScreenshot("screenshot.png");
        AndroidActivity.sharePNG(fn, "Share via", 
                                 "Check out my #DexLand highscore - " + DexLand.i.highscore + ". Can you best me?");
    }

    /// <summary>
    /// The share button and replay control show only when dead with a positive score, and never
    /// both at once. For example, dead with score 12 and canRecord false shows the share button and
    /// hides replay.
    /// </summary>
    void controlSharing() {
        if (canRecord) replay.pulse = true;
        else highscorePulseFlow.restart(true);
        var v = dead && score > 0;
        shareButton.IsVisible = !canRecord && v; // We need to update shareButton visibility on dead change.
        replay.visible = canRecord && v;
    }

    void playClicked(bool forceTutorial = false) {
        // Clicks during a round do nothing.
        if (!dead) return; // dead = false will trigger the highscorePulseFlow.restart();
        LORVARELGame.LORVARELGame.instance.analytics.Event("plays", "play");
        _score.value = 0;
        highscorePulseFlow.pause();
        // Clearing dead fires the _dead subscriptions, which start the spawner; the tutorial
        // branch below then stops it again.
        dead = false;

        if (!hasFinishedTutorial || forceTutorial) {
            inGamePanel.IsVisible = false;
            spawner.playing = false;
            // The Tutorial component is expected on this GameObject; tutorialFinished resumes
            // normal play.
            var t = gameObject.GetComponent<Tutorial>();
            t.enabled = true;
            t.startTutorial();
            LORVARELGame.LORVARELGame.instance.analytics.AppView("tutorial");
        } else {
            inGamePanel.IsVisible = true;
            startPlaying();
            LORVARELGame.LORVARELGame.instance.analytics.AppView("play");
        }
    }

    public void tutorialFinished() {
        // Marks the tutorial as passed and unhides the tutorial button, so later rounds skip it
        // unless the button is used.
        PlayerPrefsExts.SetIntAndSave(PP_TUTORIAL_PASSED, 1);
        inGamePanel.IsVisible = true;
        tutorialButton.IsVisible = true;
        tweenPanelVisibility(inGamePanel, true);
        spawner.playing = true;
        startPlaying();
    }

    private void startPlaying() {
        // Recording starts only if canRecord is true at round start.
        if (canRecord) Everyplay.StartRecording();
        fireLevelMarkerParticles();
        startSound.Play();
    }

    private void tweenPanelVisibility(dfControl control, bool show) {
        // Fades opacity from 0 to 1 when showing, or from 1 to 0 when hiding.
        Code.DfUtil.tweenOpacity(control, tweenTime, 
                                 show ? 0 : 1, show ? 1 : 0, GoEaseType.ExpoIn);
    }

    void onCollision(GameObject go, Collision2D collision) {
        // The lambda turns off each sprite it visits and reports whether that sprite was still
        // enabled. The death effects run only when forall succeeds, so a piece whose sprites were
        // already turned off does not replay them.
        if (collision.gameObject.CompareTag("Obstacle")) {
            if (go.GetComponentsInChildren<SpriteRenderer>().iter()
                  .forall(_ => {
                      var prev = _.enabled;
                      _.enabled = false;
                      return prev;
                  })) {
                // Death was not duplicated.
                go.GetComponent<ParticleSystem>().Play();
                var parent = go.transform.parent;
                for (var i = parent.GetComponentsInChildren<Rigidbody2D>().iter(); i; i++) {
                    var r = ~i;
                    // Each rigidbody is pushed toward the hit piece in proportion to its distance;
                    // for example, one 2 units left of it with force 10 gets (20, 0). The piece
                    // itself gets zero.
                    r.AddForce((go.transform.position - r.transform.position) * deathSmashForce);
                }
                parent.GetComponentsInChildren<ParticleSystem>().iter()
                      .filter(_ => _.CompareTag("Trail"))
                      .each(_ => _.Stop());
            }
            // Runs on every obstacle hit; die ignores calls once dead is set.
            die();
        }
    }

    void onTrigger(GameObject go, Collider2D other) {
        if (other.CompareTag("LevelMarker")) {
            fireLevelMarkerParticles(go);
            // Each marker pass plays the sound at a random pitch from levelMarkerPassedPitch.
            levelMarkerPassedSound.pitch = levelMarkerPassedPitch.random;
            levelMarkerPassedSound.Play();
        }
    }

    /// <summary>
    /// Plays the first child particle system tagged LevelMarker under the given object, if there is
    /// one.
    /// </summary>
    static void fireLevelMarkerParticles(GameObject go) {
        go.GetComponentsInChildren<ParticleSystem>().iter()
          .find(ps => ps.gameObject.CompareTag("LevelMarker"))
          .each(_ => _.Play());
    }

    private void fireLevelMarkerParticles() {
        fireLevelMarkerParticles(mover.leftPlayer.gameObject);
        fireLevelMarkerParticles(mover.rightPlayer.gameObject);
    }

    void die() {
        // Guards against several collisions in the same death.
        if (dead) return;
        deathSound.Play();
        dead = true;
        StartCoroutine(watchDeath());
    }

    IEnumerator watchDeath() {
        while (moving) yield return null;
        LORVARELGame.LORVARELGame.instance.analytics.Event("scores", "score", value: score);
        ASync.WithDelay(0.5f, () => {
            // canRecord is read again when the half-second delay ends.
            if (!canRecord) return;
            Everyplay.StopRecording();
            Everyplay.SetMetadata("score", score);
        });
        // Checked before registerHighScore, because newHighScore compares against
        // DexLand.i.highscore. The comparison is strict: a score of 20 against a highscore of 20
        // shows the non-highscore label.
        if (newHighScore) {
            highScoreLabel.Text = score.ToString();
            DexLand.i.registerHighScore(score);
            highScoreTextLabel.Text = pulseConfig.highscoreBestLabel;
            LORVARELGame.LORVARELGame.instance.analytics.Event("scores", "highscore", value: score);
        } else highScoreTextLabel.Text = pulseConfig.nonHighscoreBestLabel;
        LORVARELGame.LORVARELGame.instance.ads.onSuccess(_ => _.showInterstitial());
    }

    private void registerMenuScreen() {
        LORVARELGame.LORVARELGame.instance.analytics.AppView("menu");
    }

    bool newHighScore {
        get { return score > DexLand.i.highscore; }
    }

    bool moving {
        get { return spawner.currentSpeed > deathSpeedThreshold; }
    }

    bool hasFinishedTutorial {
        get {
            return PlayerPrefs.GetInt(PP_TUTORIAL_PASSED, 0) == 1;
        }
    }

    public void reset() {
        // This has no effect while dead because of the score setter.
        score = 0;
        // Turns back on the sprites that onCollision turned off.
        GetComponentsInChildren<SpriteRenderer>().iter().each(_ => _.enabled = true);
        if (highFps) playTrailParticleSystems();
    }

    void playTrailParticleSystems() {
        // Only Trail-tagged systems are played; they start only when the FPS check passed.
        GetComponentsInChildren<ParticleSystem>().iter()
            .each(ps => { if (ps.CompareTag("Trail")) ps.Play(); });
    }
}
