// Stand-in for the Unity engine (not the engine): the built-in components, keeping the state that the
// game sets. There is no renderer, audio or animation engine; sizes come from the scene, as art would.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public class Renderer : Component {
    public bool enabled = true;
    /// <summary>The art's size in world units, given by the scene.</summary>
    public Vector2 size = Vector2.one;
    public Bounds bounds => new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale));
  }

  public class SpriteRenderer : Renderer {
    public Color color = Color.white;
  }

  public class Rigidbody2D : Component {
    public float mass = 1, drag;
    public Vector2 velocity;
    Vector2 force;

    public void AddForce(Vector2 f) => force += f;

    internal void simulate(float dt) {
      velocity = (velocity + force / mass * dt) / (1 + drag * dt);
      force = Vector2.zero;
      transform.position += (Vector3) (velocity * dt);
    }
  }

  /// <summary>A box collider.</summary>
  public class Collider2D : Component {
    public Vector2 size = Vector2.one;
    public bool isTrigger;
    public Bounds bounds => new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale));

    internal bool overlaps(Collider2D other) {
      Bounds a = bounds, b = other.bounds;
      return a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y;
    }
  }

  public class Collision2D {
    public readonly Collider2D collider;
    public GameObject gameObject => collider.gameObject;
    internal Collision2D(Collider2D collider) { this.collider = collider; }
  }

  public class Animator : Component {
    readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
    public void SetBool(string name, bool value) => parameters[name] = value;
    public void SetInteger(string name, int value) => parameters[name] = value;
    public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool) v;
    public int GetInteger(string name) => parameters.TryGetValue(name, out var v) ? (int) v : 0;
  }

  public class ParticleSystem : Component {
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
  }

  public class AudioSource : Component {
    public float volume = 1, pitch = 1;
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Pause() => isPlaying = false;
  }

  public class Camera : Behaviour {
    public float orthographicSize = 5;

    /// <summary>The active camera tagged MainCamera.</summary>
    public static Camera main => Host.objects.Where(o => o.activeInHierarchy && o.CompareTag("MainCamera"))
      .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

    /// <summary>An orthographic camera's screen point in the world.</summary>
    public Vector3 ScreenToWorldPoint(Vector3 p) {
      var c = transform.position;
      var aspect = (float) Screen.width / Screen.height;
      return new Vector3(
        c.x + (p.x / Screen.width * 2 - 1) * orthographicSize * aspect,
        c.y + (p.y / Screen.height * 2 - 1) * orthographicSize,
        c.z + p.z);
    }
  }
}
