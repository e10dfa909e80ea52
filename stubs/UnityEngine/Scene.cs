// Stand-in for the Unity engine (not the engine): scene objects, components and the behaviour lifecycle
// that the game's scripts use. Host.cs plays the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public class Object {
    static int lastId;
    internal readonly int id = ++lastId;
    public virtual string name { get; set; }

    /// <summary>Clones a GameObject (or a component's object) with its components and children.</summary>
    public static Object Instantiate(Object original) {
      var go = original as GameObject ?? ((Component) original).gameObject;
      var clone = go.clone(null);
      clone.transform.localPosition = go.transform.position;
      return original is Component c ? clone.components[go.components.IndexOf(c)] : clone;
    }

    /// <summary>Keeps the object when the host begins a new scene.</summary>
    public static void DontDestroyOnLoad(Object o) =>
      (o as GameObject ?? ((Component) o).gameObject).persistent = true;

    internal Object copy() => (Object) MemberwiseClone();

    public override string ToString() => $"{name} ({GetType().FullName})";
  }

  public sealed class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    internal bool persistent;
    bool active = true;
    public string tag = "Untagged";
    public readonly Transform transform;

    public GameObject(string name = "GameObject") {
      this.name = name;
      transform = add(new Transform());
      Host.objects.Add(this);
    }

    public T AddComponent<T>() where T : Component, new() => add(new T());

    T add<T>(T c) where T : Component {
      c.gameObject = this;
      components.Add(c);
      return c;
    }

    internal GameObject clone(Transform parent) {
      var c = new GameObject(name) { tag = tag, active = active };
      c.transform.rotation = transform.rotation;
      c.transform.localScale = transform.localScale;
      c.transform.localPosition = transform.localPosition;
      c.transform.setParent(parent);
      foreach (var k in components.Skip(1)) {
        var copy = (Component) k.copy();
        copy.cloned();
        c.add(copy);
      }
      foreach (var child in transform.children.ToList()) child.gameObject.clone(c.transform);
      return c;
    }

    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value) => active = value;
    public bool CompareTag(string t) => tag == t;

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>() {
      var found = new List<T>();
      collect(found);
      return found.ToArray();
    }

    void collect<T>(List<T> found) {
      if (!activeInHierarchy) return;
      found.AddRange(components.OfType<T>());
      foreach (var child in transform.children) child.gameObject.collect(found);
    }

    /// <summary>Calls the named method on every behaviour of the object, as the engine does.</summary>
    public void SendMessage(string methodName) {
      foreach (var b in components.OfType<MonoBehaviour>().ToList()) Host.call(b, methodName);
    }
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public bool CompareTag(string t) => gameObject.CompareTag(t);
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    internal virtual void cloned() { }
  }

  public class Behaviour : Component {
    public bool enabled { get; set; } = true;
  }

  public class MonoBehaviour : Behaviour {
    internal bool started;

    /// <summary>Runs the routine to its first yield now; the host resumes it each frame.</summary>
    public Coroutine StartCoroutine(IEnumerator routine) {
      var c = new Coroutine(this, routine);
      c.step();
      if (!c.done) Host.coroutines.Add(c);
      return c;
    }

    internal override void cloned() => started = false;
  }

  public sealed class Coroutine {
    internal readonly MonoBehaviour owner;
    readonly IEnumerator routine;
    object wait;
    float until;
    int frame;
    internal bool done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

    internal bool ready =>
      frame < Time.frameCount && (wait is Coroutine c ? c.done : Time.time >= until);

    internal void step() {
      frame = Time.frameCount;
      if (!routine.MoveNext()) { done = true; return; }
      wait = routine.Current;
      until = wait is WaitForSeconds w ? Time.time + w.seconds : 0;
    }
  }

  public sealed class WaitForSeconds {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public class Transform : Component {
    Transform _parent;
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 localPosition;
    public Vector3 localScale = Vector3.one;
    public Quaternion rotation = Quaternion.identity;

    /// <summary>Setting the parent keeps the world position, as the engine does.</summary>
    public Transform parent {
      get => _parent;
      set { var p = position; setParent(value); position = p; }
    }

    internal void setParent(Transform value) {
      _parent?.children.Remove(this);
      _parent = value;
      value?.children.Add(this);
    }

    public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

    public Vector3 position {
      get => _parent == null ? localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, localPosition);
      set {
        if (_parent == null) { localPosition = value; return; }
        Vector3 s = _parent.lossyScale, d = value - _parent.position;
        localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
      }
    }

    public void Translate(float x, float y, float z) => position += new Vector3(x, y, z);
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class RequireComponent : Attribute {
    public RequireComponent(Type type) { }
  }

  public class AddComponentMenu : Attribute {
    public AddComponentMenu(string menuName) { }
  }
}
