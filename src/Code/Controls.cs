/*
 * Turns touches and arrow or A/D keys into left and right input flags, and adds extension methods
 * that fade a dfControl's opacity with a tween, enabling it while it is visible.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Iter;
using com.beltelor.LORVARELLib.Tween;
using UnityEngine;
namespace Code {
  public static class Controls {
    /// <summary>
    /// Screen.height is an int, so the math truncates: on a 1000-pixel screen only touches with y
    /// below 750 count.
    /// </summary>
    static bool inLowerPart(float y) => y < Screen.height * 3 / 4;

    /// <summary>
    /// Rebuilt on every read, so each query sees the current touches.
    /// </summary>
    static Iter<Touch, Tpl<Iter<int, Tpl<int, int, int>>, Fn<int, Touch>>> touches =>
      RangeExts.until(0, Input.touchCount).iter().map(i => Input.GetTouch(i));

    /// <summary>
    /// Screen.width / 2 is integer division, and a touch exactly on the midpoint counts as neither
    /// left nor right.
    /// </summary>
    public static bool left =>
      touches.exists(t => t.position.x < Screen.width / 2 && inLowerPart(t.position.y)) ||
      Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A);

    public static bool right =>
      touches.exists(t => t.position.x > Screen.width / 2 && inLowerPart(t.position.y)) ||
      Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D);
  }

  public static class DfUtil {
    /// <summary>
    /// Fades from the current opacity unless a start is given.
    /// </summary>
    public static GoTween tweenHide(
      this dfControl control, float tweenTime, float? startOpacity = null, GoEaseType ease = GoEaseType.Linear
    ) => control.tweenOpacity(tweenTime, startOpacity ?? control.Opacity, 0, ease);

    public static GoTween tweenShow(
      this dfControl control, float tweenTime, float? startOpacity = null, GoEaseType ease = GoEaseType.Linear
    ) => control.tweenOpacity(tweenTime, startOpacity ?? 0, 1, ease);

    public static GoTween tweenOpacity(
      this dfControl control, float tweenTime, float startOpacity, float targetOpacity,
      GoEaseType ease = GoEaseType.Linear
    ) {
      control.enabled = true;
      control.Opacity = startOpacity;
      return Go.to(
        TF.a<float>(() => control.Opacity, a => control.Opacity = a), tweenTime,
        new GoTweenConfig().setEaseType(ease).floatProp("value", targetOpacity).onComplete(_ => {
          // Disables the control once it has faded to zero, so hidden controls stay off. Any
          // positive target leaves it enabled.
          control.enabled = targetOpacity > 0;
        })
      );
    }
  }
}
