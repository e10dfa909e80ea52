/*
 * Immutable bundle pairing a PooledData pool with a spawnEveryMultiplier value and obstacle and
 * scaling flags, all readonly and set only by the constructor.
 */
using Smooth.Pools;
namespace Code.Data {
  public struct GameData {
    public readonly Pool<PooledData> pool;
    public readonly float spawnEveryMultiplier;
    public readonly bool isObstacle;
    public readonly bool enableScaling;

    public GameData(Pool<PooledData> pool, float spawnEveryMultiplier, bool isObstacle, bool enableScaling) {
      this.pool = pool;
      this.spawnEveryMultiplier = spawnEveryMultiplier;
      this.isObstacle = isObstacle;
      this.enableScaling = enableScaling;
    }
  }
}
