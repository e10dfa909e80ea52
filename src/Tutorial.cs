/*
 * Runs a scripted tutorial as chained coroutines: startTutorial shows the panel and starts part1,
 * which greets the player and hands over to part2. part2 alternates narrator text with hold steps
 * for left, right, both and neither control, and reports an analytics event after each step.
 * crossfadeNarrator fades the label out, swaps the text and fades it back in, while holdPart shows
 * a pulsing hint until the required input is held long enough. When the last text fades out, the
 * panel and this component are disabled and PlayerState is told the tutorial is done.
 */
using System;
using System.Collections;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Iter;
using com.beltelor.LORVARELLib.Tween;
using UnityEngine;

[RequireComponent(typeof(PlayerState))]
class Tutorial : MonoBehaviour {
  public dfControl tutorialPanel;
  public dfLabel narrator;
  public dfControl leftShow, rightShow, bothShow, centerShow;
  PlayerState player;

  public float textXFDuration, textXFPause;
  public float hintDimToOpacity, hintXFDuration;
  public float secondsUntilStayConfirmed, partOneShowSeconds;
  public GoEaseType textXFEase, hintXFEase;

  TweenFacade<float> opacityTF(dfControl control) {
    return TF.a(() => control.Opacity, a => control.Opacity = a);
  }

  void Start() {
    LORVARELGame.instance.analytics.Event("tutorial", "started");
    player = GetComponent<PlayerState>();
    // Opacity facade for the narrator label, shared by every crossfade.
    textTF = opacityTF(narrator);
  }

  public void startTutorial() {
    narrator.Text = string.Empty;
    tutorialPanel.enabled = true;
    // The both-sides hint starts fully shown while the others are hidden; holdPart later fades
    // each hint in from zero by itself.
    bothShow.IsVisible = true;
    bothShow.Opacity = 1;
    leftShow.IsVisible = rightShow.IsVisible = centerShow.IsVisible = false;
    StartCoroutine(part1());
  }

  TweenFacade<float> textTF;
  GoTweenConfig fadeIn;
  IEnumerator crossfadeNarrator(string text, bool beforePause=true, bool afterPause=true) {
    bool
      canGoOn = false;
    GoTweenChain chain = new GoTweenChain();
    // A blank label skips the fade-out: the text is set at once with opacity 0 so only the fade-in
    // plays; otherwise the text is swapped when the label reaches 0.
    if (narrator.Text.Trim() != string.Empty) {
      chain.append(new GoTween(
        textTF,
        textXFDuration/2,
        new GoTweenConfig()
          .setEaseType(textXFEase)
          .floatProp("value", 0)
          .onComplete(_ => {
            narrator.Text = text;
          })
      ));

      if (beforePause) chain.appendDelay(textXFPause);
    }
    else {
      narrator.Text = text;
      narrator.Opacity = 0;
    }

    // Each half takes textXFDuration/2, so a full crossfade lasts textXFDuration plus the optional
    // pauses.
    chain.append(new GoTween(
      textTF,
      textXFDuration/2,
      new GoTweenConfig()
        .setEaseType(textXFEase)
        .floatProp("value", 1)
        .onComplete(agt => canGoOn = true)
    ));
    // The coroutine then polls each frame until the fade-in's completion callback sets canGoOn.
    chain.play();
    while (!canGoOn) yield return null;
    if(afterPause) yield return new WaitForSeconds(textXFPause);
  }

  IEnumerator part1() {
    yield return new WaitForSeconds(partOneShowSeconds/2);
    yield return StartCoroutine(crossfadeNarrator("Welcome"));
    yield return new WaitForSeconds(partOneShowSeconds/2);
    LORVARELGame.instance.analytics.Event("tutorial", "part1");
    yield return StartCoroutine(part2());
  }

  IEnumerator holdPart(dfControl control, Func<bool> isHolding) {
    var ctf = opacityTF(control);
    var chain = new GoTweenChain(new GoTweenCollectionConfig().setIterations(-1, GoLoopType.PingPong));
    chain.append(new GoTween(
      ctf,
      hintXFDuration,
      new GoTweenConfig()
        .setEaseType(hintXFEase)
        .floatProp("value", hintDimToOpacity)
    ));
    chain.append(new GoTween(
      ctf,
      hintXFDuration,
      new GoTweenConfig()
        .setEaseType(hintXFEase)
        .floatProp("value", 1)
    ));
    bool canGoOn = false;
    control.IsVisible = true;
    control.Opacity = 0;
    // Fades the hint in from 0 and only then starts the dim-and-back loop, so the two tweens never
    // drive opacity at the same time.
    Go.to(ctf, hintXFDuration,
      new GoTweenConfig()
        .setEaseType(hintXFEase)
        .floatProp("value", 1)
        .onComplete(_ => { chain.play(); canGoOn = true; })
    );

    while (!canGoOn) yield return null;

    var heldFor = 0f;
    // Letting go resets the timer, so the input must be held without a break: with
    // secondsUntilStayConfirmed 2, holding for 1.5 seconds and then releasing starts over.
    while (heldFor < secondsUntilStayConfirmed) {
      if(isHolding()) heldFor += Time.deltaTime;
      else heldFor = 0;
      yield return null;
    }

    canGoOn = false;
    // The looping pulse must be destroyed first, or it would fight the fade-out on the same opacity.
    chain.destroy();
    Go.to(ctf, hintXFDuration,
      new GoTweenConfig()
        .setEaseType(hintXFEase)
        .floatProp("value", 0)
        .onComplete(_ => { control.IsVisible = false; canGoOn = true; })
    );

    while (!canGoOn) yield return null;
  }

  IEnumerator part2() {
    yield return StartCoroutine(crossfadeNarrator("Hold left\nto move left"));
    yield return StartCoroutine(holdPart(leftShow, () => Code.Controls.left && !Code.Controls.right));
    LORVARELGame.instance.analytics.Event("tutorial", "part2-left");
    yield return StartCoroutine(crossfadeNarrator("Excellent!"));
    yield return StartCoroutine(crossfadeNarrator("Hold right\nto move right"));
    yield return StartCoroutine(holdPart(rightShow, () => Code.Controls.right && !Code.Controls.left));
    LORVARELGame.instance.analytics.Event("tutorial", "part2-right");
    yield return StartCoroutine(crossfadeNarrator("Fantastic!"));
    yield return StartCoroutine(crossfadeNarrator("Hold\nleft & right\nto split"));
    // The left and right hints are shown at full opacity while the both-sides hint is active.
    leftShow.IsVisible = rightShow.IsVisible = true;
    leftShow.Opacity = rightShow.Opacity = 1;
    yield return StartCoroutine(holdPart(bothShow, () => Code.Controls.left && Code.Controls.right));
    LORVARELGame.instance.analytics.Event("tutorial", "part2-both");
    yield return StartCoroutine(crossfadeNarrator("Nice one!"));
    yield return StartCoroutine(crossfadeNarrator("Release\nto re-center"));
    yield return StartCoroutine(holdPart(centerShow, () => !Code.Controls.left && !Code.Controls.right));
    LORVARELGame.instance.analytics.Event("tutorial", "part2-none");
    yield return StartCoroutine(crossfadeNarrator("Great!"));
    yield return StartCoroutine(crossfadeNarrator("Avoid\nsharp objects!"));
    yield return StartCoroutine(crossfadeNarrator("Enjoy!"));
    // Empty text with no pauses fades the last message out before the panel closes.
    yield return StartCoroutine(crossfadeNarrator(string.Empty, false, false));
    LORVARELGame.instance.analytics.Event("tutorial", "finished");
    tutorialPanel.enabled = false;
    enabled = false;
    player.tutorialFinished();
  }
}
