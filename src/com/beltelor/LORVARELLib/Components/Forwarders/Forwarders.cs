using UnityEngine;

namespace com.beltelor.LORVARELLib.Components.Forwarders {
  /// <summary>Forwards the engine's OnCollisionEnter2D as the enter event.</summary>
  public class CollisionEnter2DForwarder : MonoBehaviour {
    public event Act<Collision2D> enter;
    void OnCollisionEnter2D(Collision2D collision) { if (enter != null) enter(collision); }
  }

  /// <summary>Forwards the engine's OnTriggerEnter2D as the enter event.</summary>
  public class TriggerEnter2DForwarder : MonoBehaviour {
    public event Act<Collider2D> enter;
    void OnTriggerEnter2D(Collider2D other) { if (enter != null) enter(other); }
  }
}
