/*
 * Stretches the y scale by screen ratio over target ratio: a 16:9 target on a 4:3 screen gives
 * 0.75, shrinking y by a quarter while x stays unchanged.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

public class ScaleToAspectRatio : MonoBehaviour {
  public float targetRatioWidth, targetRatioHeight;

  void Start() {
    var targetRatio = targetRatioWidth/targetRatioHeight;
    var screenRatio = ((float) Screen.width)/Screen.height;
    var ratio = screenRatio/targetRatio;
    transform.setScale(default(Option<float>), F.some(transform.localScale.y*ratio));
  }
}
