/*
 * Tweens a rotation by interpolating each Euler angle the short way round, and combines offsets by
 * quaternion multiplication.
 */
using UnityEngine;


[AddComponentMenu( "Daikon Forge/Tweens/Rotation" )]
public class dfTweenRotation : dfTweenComponent<Quaternion>
{

	#region Overridden methods
	
	public override Quaternion offset( Quaternion lhs, Quaternion rhs )
	{
		// Quaternion products are not commutative, so the argument order matters.
		return lhs * rhs;
	}

	public override Quaternion evaluate( Quaternion startValue, Quaternion endValue, float time )
	{

		var start = startValue.eulerAngles;
		var end = endValue.eulerAngles;

		return Quaternion.Euler( LerpEuler( start, end, time ) );

	}

	private static Vector3 LerpEuler( Vector3 startValue, Vector3 endValue, float time )
	{
		return new Vector3(
			LerpAngle( startValue.x, endValue.x, time ),
			LerpAngle( startValue.y, endValue.y, time ),
			LerpAngle( startValue.z, endValue.z, time )
		);
	}

	private static float LerpAngle( float startValue, float endValue, float time )
	{
		// Repeat wraps the difference into [0, 360), and values over 180 are shifted negative,
		// leaving delta in (-180, 180]. For a start of 350 and an end of 10, -340 wraps to 20, so
		// the angle goes 350 to 370, which equals 10, instead of turning back 340 degrees.
		float delta = Mathf.Repeat( endValue - startValue, 360f );
		if ( delta > 180f )
		{
			delta -= 360f;
		}
		return startValue + delta * time;
	}

	#endregion

}
