/*
 * Holds a pooled object's pool, its prefab and its renderer bounds.
 */
using Smooth.Pools;
using UnityEngine;

namespace Code.Data {
    public class PooledData : MonoBehaviour {
        public Pool<PooledData> pool;
        public GameObject prefab;
        public Bounds rendererBounds;
    }
}
