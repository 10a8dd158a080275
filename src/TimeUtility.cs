using System.Collections.Generic;
using UnityEngine;
using MEC;

public static class TimeUtility
{
	/// <summary>
	/// The game's time scale (Time.timeScale); 1 is normal speed, lower values slow the game down.
	/// </summary>
	public static float TimeScale
	{
		get { return Time.timeScale; }
		set { Time.timeScale = value; }
	}

	/// <summary>
	/// A MEC coroutine that waits _seconds of real time, whatever TimeScale is.
	/// </summary>
	public static IEnumerator<float> WaitForRealSeconds(float _seconds)
	{
		float _end = Time.realtimeSinceStartup + _seconds;
		while (Time.realtimeSinceStartup < _end)
		{
			yield return Timing.WaitForOneFrame;
		}
	}
}
