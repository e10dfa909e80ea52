// Stand-in for Daikon Forge GUI (not its code): controls keep the state the game sets; the host clicks
// them with DoClick. dfTweenComponent<T> plays the tween files of src/ over scaled time.
using System.Collections;
using UnityEngine;

public class dfMouseEventArgs {
  public readonly dfControl Source;
  public dfMouseEventArgs(dfControl source) { Source = source; }
}

public delegate void MouseEventHandler(dfControl control, dfMouseEventArgs mouseEvent);

public delegate void PropertyChangedEventHandler<T>(dfControl control, T value);

public class dfControl : MonoBehaviour {
  public float Opacity = 1;
  public bool IsVisible = true;
  public event MouseEventHandler Click;

  /// <summary>The host's click: only an enabled, visible control takes it.</summary>
  public void DoClick() {
    if (enabled && IsVisible) Click?.Invoke(this, new dfMouseEventArgs(this));
  }
}

public class dfLabel : dfControl {
  public string Text = "";
}

public class dfButton : dfControl {
  public string Text = "";
  public Color32 NormalBackgroundColor = new Color32(255, 255, 255, 255);
}

public class dfSprite : dfControl { }

public class dfPanel : dfControl { }

public class dfCheckbox : dfControl {
  bool isChecked;
  public event PropertyChangedEventHandler<bool> CheckChanged;

  public bool IsChecked {
    get => isChecked;
    set {
      if (isChecked == value) return;
      isChecked = value;
      CheckChanged?.Invoke(this, value);
    }
  }
}

/// <summary>Evaluates from StartValue to EndValue over Length seconds into CurrentValue.</summary>
public abstract class dfTweenComponent<T> : dfTweenPlayableBase {
  public T StartValue, EndValue, CurrentValue;
  public float Length = 1;
  string tweenName;
  int run;
  bool playing;

  public override string TweenName { get => tweenName; set => tweenName = value; }
  public override bool IsPlaying => playing;

  public abstract T offset(T lhs, T rhs);
  public abstract T evaluate(T startValue, T endValue, float time);

  protected static float Lerp(float startValue, float endValue, float time) => startValue + (endValue - startValue) * time;

  public override void Play() {
    playing = true;
    StartCoroutine(play(++run));
  }

  IEnumerator play(int id) {
    for (var t = 0f; t < Length; t += Time.deltaTime) {
      if (id != run) yield break;
      CurrentValue = evaluate(StartValue, EndValue, t / Length);
      yield return null;
    }
    if (id != run) yield break;
    CurrentValue = evaluate(StartValue, EndValue, 1);
    playing = false;
  }

  public override void Stop() {
    run++;
    playing = false;
  }

  public override void Reset() {
    Stop();
    CurrentValue = evaluate(StartValue, EndValue, 0);
  }
}
