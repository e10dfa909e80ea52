using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Utils {
  /// <summary>While enabled, measures the frame rate over each interval and draws it.</summary>
  public class HUDFPS : MonoBehaviour {
    public float updateInterval = 0.5f;
    public string text { get; private set; } = "";
    float accumulated, timeLeft;
    int frames;

    void Update() {
      timeLeft -= Time.unscaledDeltaTime;
      accumulated += 1 / Time.unscaledDeltaTime;
      frames++;
      if (timeLeft > 0) return;
      text = (accumulated / frames).ToString("F1") + " FPS";
      timeLeft = updateInterval;
      accumulated = frames = 0;
    }

    void OnGUI() => GUI.Label(new Rect(5, 5, 120, 25), text);
  }

  /// <summary>A hidden behaviour, kept across scenes, that sends the frames per second of each frame.</summary>
  public class FPS : MonoBehaviour {
    static FPS instance;
    readonly Subject<float> frames = new Subject<float>();

    public static IObservable<float> fps {
      get {
        if (instance == null) {
          var go = new GameObject("FPS");
          DontDestroyOnLoad(go);
          instance = go.AddComponent<FPS>();
        }
        return instance.frames;
      }
    }

    void Update() => frames.push(1 / Time.unscaledDeltaTime);
  }
}
