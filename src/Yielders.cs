/*
 * Caches Unity yield instructions so that coroutines can reuse instances instead of allocating one
 * for each wait. The end-of-frame and fixed-update waits are single shared objects. WaitForSeconds
 * objects are kept per exact duration in a dictionary that gains an entry for each new value.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Yielders 
{
	private static Dictionary<float, WaitForSeconds> _timeInterval	= new Dictionary<float, WaitForSeconds>(100, new FloadComparer());
	private static WaitForEndOfFrame	_endOfFrame					= new WaitForEndOfFrame();
	private static WaitForFixedUpdate	_fixedUpdate				= new WaitForFixedUpdate();

	public static WaitForEndOfFrame EndOfFrame
	{
		get { return _endOfFrame;   }
	}

	public static WaitForFixedUpdate FixedUpdate
	{
		get { return _fixedUpdate;  }
	}

	public static WaitForSeconds GetTime(float _seconds)
	{
		WaitForSeconds wfs;
		// Keys match by exact float equality, so 0.5f and 0.50001f get separate cached instances.
		if (!_timeInterval.TryGetValue(_seconds, out wfs))
			_timeInterval.Add(_seconds, wfs = new WaitForSeconds(_seconds));
		return wfs;
	}

	private class FloadComparer : IEqualityComparer<float>
	{
		public bool Equals(float x, float y)
		{
			return x == y;
		}

		public int GetHashCode(float f)
		{
			return f.GetHashCode();
		}
	}
}
