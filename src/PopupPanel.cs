/*
 * A two-button popup: setup sets the title and button labels and stores the callbacks, and the
 * click handlers wired in Start call whichever callbacks are stored when a click arrives.
 */
using com.beltelor.LORVARELLib.Tween;
using UnityEngine;

[RequireComponent(typeof(dfPanel))]
public class PopupPanel : MonoBehaviour {
  public dfPanel panel { get; private set; }
  public dfLabel title;
  public dfButton left, right;
  Act onLeft, onRight;

  void Start() {
    panel = GetComponent<dfPanel>();
    left.Click += (control, @event) => onLeft();
    right.Click += (control, @event) => onRight();
  }

  public void setup(string title, string leftText, string rightText, Act onLeft, Act onRight) {
    this.title.Text = title;
    left.Text = leftText;
    right.Text = rightText;
    this.onLeft = onLeft;
    this.onRight = onRight;
  }
}
