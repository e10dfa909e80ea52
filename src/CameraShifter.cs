/*
 * Slides this object along x toward -offset while only left is held, toward +offset while only
 * right is held, and back to 0 otherwise or once the player is dead.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

class CameraShifter : MonoBehaviour {
  public float offset, speed;
  public PlayerState player;

  void Update() {
    if (player.dead) {
      moveTowards(0);
      return;
    }

    var left = Code.Controls.left;
    var right = Code.Controls.right;
    if (left && !right) moveTowards(-offset);
    else if (!left && right) moveTowards(offset);
    else moveTowards(0);
  }

  void moveTowards(float x) {
    // Only the x value is supplied, and each frame moves it by at most speed times deltaTime
    // toward the target.
    transform.setPosition(
      F.some(
        Mathf.MoveTowards(transform.position.x, x, speed * Time.deltaTime)
      )
    );
  }
}
