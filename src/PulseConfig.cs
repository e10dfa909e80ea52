/*
 * Serializable settings: share colour, easing, delay, duration and two best-score label strings.
 */
using System;
using UnityEngine;
[Serializable]
public class PulseConfig {
  public Color32 shareColor;
  public GoEaseType easeType;
  public float startDelay;
  public float duration;

  public string nonHighscoreBestLabel;
  public string highscoreBestLabel;
}
