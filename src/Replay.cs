/*
 * A clickable replay control that grows into view, can pulse while shown, and shrinks away on
 * hide. Every tween drives localScale through one facade. drop starts from targetScale times
 * startScaleMultiplier and tweens up to targetScale, then restarts a ping-pong pulse loop if pulse
 * is set. hide pauses the pulse, shrinks back to the start scale and then disables the renderers.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Iter;
using com.beltelor.LORVARELLib.Tween;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class Replay : MonoBehaviour {

  public float startScaleMultiplier;
  public float duration, pulseDelay, pulseDuration, pulseRelativeScale;
  public GoEaseType ease;
  Vector3 targetScale;

  TweenCfg<Vector3> tweenCfg;
  GoTweenConfig hideConfig;
  Renderer[] renderers;
  GoTweenFlow pulseFlow;

  public event Act onClick;
  public bool pulse { get; set; }

  void Start() {
    targetScale = transform.localScale;
    renderers = GetComponentsInChildren<Renderer>();
    tweenCfg = TweenCfg.a(
      TF.a(() => transform.localScale, a => transform.localScale = a),
      new GoTweenConfig()
        .setEaseType(ease)
        .vector3Prop("value", targetScale)
        .onComplete(_ => { if (pulse) pulseFlow.restart(true); })
    );
    hideConfig = new GoTweenConfig()
      .setEaseType(ease)
      .vector3Prop("value", targetScale*startScaleMultiplier)
      .onComplete(_ => {
        pulseFlow.pause();
        setRenderers(false);
      });

    pulseFlow =
      new GoTweenFlow(new GoTweenCollectionConfig().setIterations(-1, GoLoopType.PingPong));
    pulseFlow.insert(pulseDelay, new GoTween(
      tweenCfg.facade,
      pulseDuration,
      new GoTweenConfig()
        .setEaseType(GoEaseType.CubicInOut)
        .vector3Prop("value", targetScale * pulseRelativeScale)
    ));
  }

  /// <summary>
  /// Relies on the required Collider2D to receive mouse clicks; with no subscribers nothing is
  /// called.
  /// </summary>
  void OnMouseDown() { F.opt(onClick).each(a => a()); }

  public void hide() {
    pulseFlow.pause();
    Go.to(tweenCfg.facade, duration, hideConfig);
  }
  public void hideInstant() {
    setRenderers(false);
  }
  public void drop() {
    setRenderers(true);
    transform.localScale = targetScale*startScaleMultiplier;
    Go.to(tweenCfg.facade, duration, tweenCfg.config);
  }

  public bool visible {
    // Reads the first renderer's enabled flag, or false when there are no renderers.
    get { return renderers.iter().current.map(a => a.enabled).getOrElse(false); }
    set {
      if (value) drop();
      else hide();
    }
  }

  void setRenderers(bool enabled) {
    renderers.iter().each(a => a.enabled = enabled);
  }
}
