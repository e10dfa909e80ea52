/*
 * Pulls two physics bodies toward magnet points picked from the left and right controls, and turns
 * their motion into Animator parameters and grinding effects. Each FixedUpdate applies the forces
 * and keeps the left body at or left of the right one. It then pins each body's local y and
 * rotation and writes closeness, move direction and screen part into reactive refs. Start
 * subscribes those refs and the player's dead flag to both Animators. It also derives per-side
 * grinding streams that play or stop the "Grind"-tagged particle systems and play or pause the
 * grind sound.
 */
using System;
using System.Collections.Generic;
using Code;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Iter;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

[RequireComponent(typeof(PlayerState))]
public class MoveTowardsMagnet : MonoBehaviour {
  public Rigidbody2D leftPlayer;
  public Rigidbody2D rightPlayer;
  public Transform centerMagnet;
  public Transform leftMagnet;
  public Transform rightMagnet;
  public float power;

  /// <summary>
  /// Animator parameter names set on both players' Animators.
  /// </summary>
  const string AP_CLOSE = "Close";
  const string AP_MOVE_DIRECTION = "Move Direction";
  const string AP_SCREEN_PART = "Screen Part";
  const string AP_DEAD = "Dead";

  /// <summary>
  /// Refs start as close = true and every integer at 0; setAnimations overwrites them each physics
  /// step.
  /// </summary>
  readonly IRxRef<bool> _close = RxRef.a(true);
  readonly IRxRef<int> _leftMoveDirection = RxRef.a(0),
                       _rightMoveDirection = RxRef.a(0),
                       _leftScreenPart = RxRef.a(0), _rightScreenPart = RxRef.a(0);

  Animator leftA, rightA;
  float closenessThreshold;
  PlayerState player;

  public IRxVal<bool> close { get { return _close; } }
  public IRxVal<int> leftMoveDirection { get { return _leftMoveDirection; } }
  public IRxVal<int> rightMoveDirection { get { return _rightMoveDirection; } }
  public IRxVal<int> leftScreenPart { get { return _leftScreenPart; } }
  public IRxVal<int> rightScreenPart { get { return _rightScreenPart; } }

  void Start() {
    leftA = leftPlayer.GetComponentInChildren<Animator>();
    rightA = rightPlayer.GetComponentInChildren<Animator>();
    // Sum of both sprites' world-space right edges, read once at Start, so it depends on where the
    // sprites are then; setAnimations compares the horizontal gap against it.
    closenessThreshold =
        leftPlayer.GetComponentInChildren<SpriteRenderer>().bounds.max.x +
        rightPlayer.GetComponentInChildren<SpriteRenderer>().bounds.max.x;

    player = GetComponent<PlayerState>();

    close.subscribe(v => {
      leftA.SetBool(AP_CLOSE, v);
      rightA.SetBool(AP_CLOSE, v);
    });
    leftMoveDirection.subscribe(v => leftA.SetInteger(AP_MOVE_DIRECTION, v));
    rightMoveDirection.subscribe(v => rightA.SetInteger(AP_MOVE_DIRECTION, v));
    leftScreenPart.subscribe(v => leftA.SetInteger(AP_SCREEN_PART, v));
    rightScreenPart.subscribe(v => rightA.SetInteger(AP_SCREEN_PART, v));
    player._dead.subscribe(v => {
      leftA.SetBool(AP_DEAD, v);
      rightA.SetBool(AP_DEAD, v);
    });

    // Only particle systems in each player's children whose GameObject is tagged "Grind" are
    // switched by grinding.
    var leftGrindSystems = leftPlayer.GetComponentsInChildren<ParticleSystem>().iter()
      .filter(a => a.gameObject.CompareTag("Grind")).toList();
    var rightGrindSystems = rightPlayer.GetComponentsInChildren<ParticleSystem>().iter()
      .filter(a => a.gameObject.CompareTag("Grind")).toList();

    // Tuple shape is ((moveDirection, screenPart), dead). It is true only when alive, not moving
    // (direction 0) and on the expected screen part. For example, alive with direction 0 and part
    // -1 counts as grinding for the left side.
    Fn<int, Fn<Tpl<Tpl<int, int>, bool>, bool>> filterWithExpectedPart =
      expectedPart => t => !t._2 && t._1._1 == 0 && t._1._2 == expectedPart;
    // Curried: given a list of systems, returns an action that plays all of them on true and stops
    // all of them on false.
    Fn<List<ParticleSystem>, Act<bool>> switchPSystems = systems => isGrinding => {
      if (isGrinding) systems.iter().each(a => a.Play());
      else systems.iter().each(a => a.Stop());
    };

    // The left player grinds when resting in the left part (-1), the right player when resting in
    // the right part (1).
    var isLeftGrinding =
      _leftMoveDirection.zip(_leftScreenPart).zip(player._dead).changedValues()
      .map(filterWithExpectedPart(-1));
    var isRightGrinding =
      _rightMoveDirection.zip(_rightScreenPart).zip(player._dead).changedValues()
      .map(filterWithExpectedPart(1));

    isLeftGrinding.subscribe(switchPSystems(leftGrindSystems));
    isRightGrinding.subscribe(switchPSystems(rightGrindSystems));
    // Grind sound plays while either side grinds and pauses when neither does.
    isLeftGrinding.zip(isRightGrinding).map(t => t._1 || t._2).changedValues().subscribe(grinding => {
      if (grinding) player.grindSound.Play();
      else player.grindSound.Pause();
    });
  }

  /// <summary>
  /// Runs in FixedUpdate because it applies rigidbody forces.
  /// </summary>
  void FixedUpdate() {
    var isLeft = Controls.left;
    var isRight = Controls.right;
    // Neither held pulls both to the center. Both held spreads each to its own magnet. A single
    // key pulls both to that side's magnet.
    if (!isLeft && !isRight) {
      moveTowards(leftPlayer, centerMagnet.position);
      moveTowards(rightPlayer, centerMagnet.position);
    }
    else if (isLeft && isRight) {
      moveTowards(leftPlayer, leftMagnet.position);
      moveTowards(rightPlayer, rightMagnet.position);
    }
    else if (isLeft) {
      moveTowards(leftPlayer, leftMagnet.position);
      moveTowards(rightPlayer, leftMagnet.position);
    }
    else if (isRight) {
      moveTowards(leftPlayer, rightMagnet.position);
      moveTowards(rightPlayer, rightMagnet.position);
    }

    // If the bodies crossed, their x values are exchanged so the left one stays left.
    if (leftPlayer.transform.position.x > rightPlayer.transform.position.x) {
      var oldX = leftPlayer.transform.position.x;
      leftPlayer.transform.position = leftPlayer.transform.position.with3(F.some(rightPlayer.transform.position.x));
      rightPlayer.transform.position = rightPlayer.transform.position.with3(F.some(oldX));
    }
    // After the forces act, local y is forced back to 0 and rotation cleared, so positions change
    // only along x.
    resetY(leftPlayer.transform);
    resetY(rightPlayer.transform);
    leftPlayer.transform.rotation = Quaternion.identity;
    rightPlayer.transform.rotation = Quaternion.identity;
    setAnimations();
  }

  static void resetY(Transform t) {
    t.localPosition = t.localPosition.with3(new Option<float>(), F.some(0f));
  }

  /// <summary>
  /// The force grows with distance, like a spring: 2 units away with power 5 gives a force of 10
  /// toward the magnet. The Vector2 conversion drops z.
  /// </summary>
  void moveTowards(Rigidbody2D player, Vector3 magnet) {
    var direction = magnet - player.transform.position;
    player.AddForce(direction * power);
  }

  void setAnimations() {
    // Close when the gap between the right and left x is at most closenessThreshold.
    _close.value = rightPlayer.transform.position.x - leftPlayer.transform.position.x <= closenessThreshold;
    // A dead zone of ±0.2 applies: velocity 0.5 gives 1, 0.1 gives 0 and -0.3 gives -1.
    Fn<float, int> getMoveDirection = v => v > 0.2f ? 1 : v < -0.2f ? -1 : 0;
    _leftMoveDirection.value = getMoveDirection(leftPlayer.velocity.x);
    _rightMoveDirection.value = getMoveDirection(rightPlayer.velocity.x);
    // Uses world x: |x| < 0.5 gives 0, x = -2 gives -1 and x = 0.7 gives 1.
    Fn<float, int> getScreenPart = x =>
      Math.Abs(x) < 0.5f ? 0 :
      x < 0 ? -1 : 1;
    _leftScreenPart.value = getScreenPart(leftPlayer.transform.position.x);
    _rightScreenPart.value = getScreenPart(rightPlayer.transform.position.x);
  }
}
