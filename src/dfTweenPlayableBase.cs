using UnityEngine;

/// <summary>
/// Simple base class for playable tween components
/// </summary>
public abstract class dfTweenPlayableBase : MonoBehaviour {

	/// <summary>
	/// Gets or sets the name of the tween
	/// </summary>
	public abstract string TweenName { get; set; }

	/// <summary>
	/// Gets a value indicating whether this instance is playing
	/// </summary>
	public abstract bool IsPlaying { get; }

	/// <summary>
	/// Plays the animation; how it plays depends on the derived implementation
	/// </summary>
	public abstract void Play();

	/// <summary>
	/// Stop the animation; what this means depends on the derived implementation
	/// </summary>
	public abstract void Stop();

	/// <summary>
	/// Resets the animation to it's initial state; what this means depends on the derived implementation
	/// </summary>
	public abstract void Reset();

	/// <summary>
	/// Allows this component to be enabled. This is 
	/// needed for use on the Unity Events tab because Unity doesn't 
	/// display the boolean box for subclasses.
	/// </summary>
	public void Enable()
	{
		// Setting enabled makes Unity call OnEnable or OnDisable on this component when the state
		// actually changes.
		enabled = true;
	}

	/// <summary>
	/// Allows this component to be disabled
	/// </summary>
	public void Disable()
	{
		enabled = false;
	}

	/// <summary>
	/// Overridden to display a more helpful description of the component
	/// </summary>
	public override string ToString()
	{
		// A null TweenName concatenates as empty, so the result then begins with " - ".
		return TweenName + " - " + base.ToString();
	}

}
