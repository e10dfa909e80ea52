/*
 * Scrolls pooled obstacles down the screen and counts the ones the player gets past. Each frame
 * Update moves every live object down by speed times frame time, and once the distance moved
 * exceeds the current gap, doSpawn borrows an object from the current Markov state's pool and
 * picks the next state. After every obstaclesInLevel obstacles, a level separator is queued, the
 * gap shrinks and the speed grows, each within a limit. Objects leave from the oldest end of a
 * linked list when their top edge drops below the screen bottom, and go back to the pool that made
 * them. initChain must run before playing is first set, because reset reads levelSeparatorState.
 */
using System;
using System.Collections.Generic;
using Code.Data;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Iter;
using Smooth.Pools;
using UnityEngine;

public class ObstacleSpawner : MonoBehaviour {
  public Transform startPoint;
  public PlayerState player;

  public GameObject leftObstaclePrefab;
  public GameObject rightObstaclePrefab;
  public GameObject centerObstaclePrefab;
  public GameObject edgesObstaclePrefab;

  public GameObject levelSeparatorPrefab;
  public float spawnEvery;
  public float speed;
  public float minSpawnEvery, maxSpeed, levelSpeedRatio, levelSpawnEveryRatio, deathSlowdownRatio;
  public float levelSeparatorSpawnEveryMultiplier;
  public FRange scale;
  public int obstaclesInLevel;

  bool _playing;
  public bool playing {
    get { return _playing; }
    set {
      // Resets only on a false-to-true change, so setting true while already playing keeps the run
      // going.
      if (!_playing && value) reset();
      _playing = value;
    }
  }

  public float currentSpeed { get; private set; }
  public int obstaclesSpawned { get; private set; }
  /// <summary>
  /// The newest objects go to the front and the oldest sit at Last, which is where Update looks for
  /// passed and off-screen objects.
  /// </summary>
  readonly LinkedList<PooledData> obstacles = new LinkedList<PooledData>();
  float cameraMinY, currentSpawnEvery, moved;

  MarkovState<GameData> state, levelSeparatorState;

  void reset() {
    player.reset();
    currentSpeed = speed;
    currentSpawnEvery = spawnEvery;
    obstaclesSpawned = 0;
    moved = 0;
    // Each object goes back to the pool stored on it, since objects come from five different
    // pools.
    obstacles.iter().each(obstacle => { obstacle.pool.Release(obstacle); });
    obstacles.Clear();
    lastPassedEntity = null;
    // Starting from the separator's successor makes the first spawn of a run an obstacle rather
    // than a separator.
    state = levelSeparatorState.next;
  }

  void Start() {
    initChain();
    playing = true;
    // World y of the screen's bottom-left corner, the line below which objects count as off
    // screen.
    cameraMinY = Camera.main.ScreenToWorldPoint(Vector3.zero).y;
  }

  void initChain() {
    // Declared up front so each lazy transition list can refer to states assigned after it; the
    // lambdas read these variables when evaluated, not when written.
    MarkovState<GameData> 
      leftState = null, centerState = null, rightState = null, edgesState = null;

    // Builds a pool for one prefab, prewarms it with the given number of instances parented under
    // this spawner, and wraps it in GameData with the gap multiplier and flags.
    Fn<GameObject, bool, float, int, bool, GameData> createState = (prefab, isObstacle, spawnEveryMultiplier, instances, enableScaling) => {
      // needs to be initialized before so that anon call below can access it
      Pool<PooledData> pool = null;
      pool = new Pool<PooledData>(
        createFn: () => {
          var go = (GameObject) Instantiate(prefab);
          var pooledData = go.AddComponent<PooledData>();
          pooledData.prefab = prefab;
          pooledData.pool = pool;
          pooledData.rendererBounds =
            go.GetComponentInChildren<SpriteRenderer>().bounds;
          return pooledData;
        },
        reuse: pd => { pd.gameObject.SetActive(false); }
        );
      // prewarm pool
      F
        .listFill(instances, _ => {
          // Borrowing every instance before releasing any forces the pool to create that many
          // objects.
          var el = pool.Borrow();
          el.transform.parent = transform;
          return el;
        })
        .iter()
        .each(pool.Release);
      return new GameData(pool, spawnEveryMultiplier, isObstacle, enableScaling);
    };

    // Each obstacle state passes 15 for the other three obstacle states and 1 for itself, so
    // repeating the same obstacle gets the smallest number.
    leftState = MarkovState.a(createState(leftObstaclePrefab, true, 1, 4, true),
      F.lazy(() => new [] {
        MarkovTransition.a(leftState, 1),
        MarkovTransition.a(centerState, 15),
        MarkovTransition.a(rightState, 15),
        MarkovTransition.a(edgesState, 15),
      })
    );
    rightState = MarkovState.a(createState(rightObstaclePrefab, true, 1, 4, true),
      F.lazy(() => new [] {
        MarkovTransition.a(leftState, 15),
        MarkovTransition.a(centerState, 15),
        MarkovTransition.a(rightState, 1),
        MarkovTransition.a(edgesState, 15),
      })
    );
    centerState = MarkovState.a(createState(centerObstaclePrefab, true, 1, 4, true),
      F.lazy(() => new [] {
        MarkovTransition.a(leftState, 15),
        MarkovTransition.a(centerState, 1),
        MarkovTransition.a(rightState, 15),
        MarkovTransition.a(edgesState, 15),
      })
    );
    edgesState = MarkovState.a(createState(edgesObstaclePrefab, true, 1, 4, true),
      F.lazy(() => new [] {
        MarkovTransition.a(leftState, 15),
        MarkovTransition.a(centerState, 15),
        MarkovTransition.a(rightState, 15),
        MarkovTransition.a(edgesState, 1),
      })
    );
    // The separator is not an obstacle, so it never counts toward levels, uses its own gap
    // multiplier and is never rescaled; it passes the same number to all four obstacle states.
    levelSeparatorState = MarkovState.a(
      createState(levelSeparatorPrefab, false, levelSeparatorSpawnEveryMultiplier, 1, false),
      F.lazy(() => new [] {
        MarkovTransition.a(leftState, 1),
        MarkovTransition.a(centerState, 1),
        MarkovTransition.a(rightState, 1),
        MarkovTransition.a(edgesState, 1),
      }));

    state = levelSeparatorState.next;
  }

  void doSpawn() {
    // Data is read before state changes, so this call spawns the current state's object and only
    // the next call spawns the state chosen here.
    var data = state.data; var pool = data.pool;
    if (data.isObstacle) {
      var oldLevel = level;
      obstaclesSpawned++;

      // With obstaclesInLevel 10, going from 9 to 10 spawned obstacles raises level from 0 to 1,
      // so the separator is queued next and gap and speed are rescaled.
      var newLevel = level;
      if (newLevel > oldLevel) {
        state = levelSeparatorState;
        // The gap is multiplied by levelSpawnEveryRatio but kept at or above minSpawnEvery; the
        // speed is multiplied by levelSpeedRatio but kept at or below maxSpeed.
        currentSpawnEvery = Math.Max(currentSpawnEvery * levelSpawnEveryRatio, minSpawnEvery);
        currentSpeed = Math.Min(currentSpeed * levelSpeedRatio, maxSpeed);
      }
      else {
        state = state.next;
      }
    }
    else {
      state = state.next;
    }

    var pd = pool.Borrow();
    pd.gameObject.SetActive(true);
    pd.transform.position = startPoint.position;
    // Only an x value is passed, so the lane position comes from the prefab while the rest comes
    // from startPoint.
    pd.transform.setPosition(F.some(pd.prefab.transform.position.x));
    if (data.enableScaling) {
      // Scale is computed from the prefab, not from the pooled object's current scale, so reused
      // objects do not stack earlier random factors.
      pd.transform.localScale = pd.prefab.transform.localScale*scale.random;
    }
    obstacles.AddFirst(pd);
  }

  void Update() {
    // After death the speed decays by a constant factor each frame while objects keep moving; once
    // it is about zero, Update stops entirely.
    if (!playing) {
      // slowdown when player died!
      if (currentSpeed > 0.000001f) currentSpeed *= deathSlowdownRatio;
      else return;
    }

    var diff = currentSpeed*Time.deltaTime;

    obstacles
      .iter()
      .ctx(diff)
      .each(a => a.ua(
        (pd, mn) => pd.transform.Translate(0, -mn, 0)
      ));
    moved += diff;
    // The gap is scaled by the multiplier of the state that spawns next, and moved goes back to
    // zero, so any overshoot is dropped.
    if (moved > currentSpawnEvery*state.data.spawnEveryMultiplier) {
      doSpawn();
      moved = 0;
    }
    
    // Walks from the oldest object and moves past it only when it has left the screen, so newer
    // objects are checked only after the older ones are gone.
    var node = obstacles.Last;
    while (node != null) {
      var endPos = node.Value.transform.position.y +
                   node.Value.rendererBounds.extents.y;
      // lastPassedEntity keeps the same object from scoring again on later frames while it is
      // still on screen.
      if (endPos < player.transform.position.y && node.Value != lastPassedEntity) {
        entityPassed(node.Value);
        lastPassedEntity = node.Value;
      }
      if (endPos < cameraMinY) {
        entityOffScreen(node.Value);
        obstacles.RemoveLast();
        node = obstacles.Last;
      }
      else node = null;
    }
  }

  /// <summary>
  /// Integer division: with obstaclesInLevel 10, spawned counts 0 to 9 are level 0 and 10 to 19 are
  /// level 1.
  /// </summary>
  int level { get { return obstaclesSpawned/obstaclesInLevel; } }

  PooledData lastPassedEntity;

  void entityPassed(PooledData pd) {
    // Objects tagged LevelMarker are passed without adding to the score.
    if (!pd.CompareTag("LevelMarker")) player.score++;
  }

  void entityOffScreen(PooledData pd) { pd.pool.Release(pd); }
}
