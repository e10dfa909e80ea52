/*
 * Keeps this object centered between two sprites and stretches its x scale as their distance
 * changes.
 */
using System;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

public class PositionPlayerSeparator : MonoBehaviour {
  public SpriteRenderer left, right;

  Func<float, float> calcScale; 

  void Start() {
    float
      leftX = left.transform.position.x,
      rightX = right.transform.position.x,
      width = rightX - leftX,
      scale = transform.localScale.x;

    // Scale stays proportional to the start-time ratio: with a starting width of 2 at scale 1, a
    // width of 4 gives scale 2.
    calcScale = wantedWidth => wantedWidth*scale / width;
  }

  void Update() {
    float
      leftX = left.transform.position.x,
      rightX = right.transform.position.x,
      width = rightX - leftX;

    // position middle
    transform.setPosition(F.some(leftX + width/2));

    transform.setScale(F.some(calcScale(width)));
  }
}
