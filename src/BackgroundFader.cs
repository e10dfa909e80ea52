/*
 * Fades a sprite in as obstacles spawn: its alpha is obstaclesSpawned divided by fullSwitchOn. The
 * division is done in float, so 3 of 6 gives 0.5 rather than integer 0.
 */
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

class BackgroundFader : MonoBehaviour {
  public SpriteRenderer fadedIn;
  public ObstacleSpawner spawner;
  public int fullSwitchOn;

  void Update() {
    fadedIn.color = fadedIn.color.withAlpha((float) spawner.obstaclesSpawned / fullSwitchOn);
  }
}
