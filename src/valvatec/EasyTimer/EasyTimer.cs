/*
 * Runs named countdown timers on MEC coroutines. The static EasyTimer keeps one BaseTimer
 * component per key on a manager GameObject it creates when needed, plus a list of keys that are
 * running; StartTimer refuses a key still in that list. Run starts a coroutine tagged with the
 * timer's ID that measures elapsed time with a Stopwatch. At each repeat interval it updates the
 * progress fields and calls the update callback, and once the duration has passed it leaves the
 * running list and calls the completion callback. Pause and Continue only stop and restart the
 * Stopwatch while the coroutine keeps polling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using valvatec.EasyTimer;
using MEC;
using UnityEngine;

namespace valvatec.EasyTimer
{
	[Serializable]
	public class BaseTimer: MonoBehaviour
	{
		public TimeSpan CurTime		{ get; private set; }
		public TimeSpan TimeLeft	{ get; private set; }
		public float Process		{ get; private set; }
		public bool IsStart			{ get; private set; }
		public bool IsPause			{ get; private set; }

		private Action _onUpdate;
		private Action _onComplete;

		public Stopwatch MTimer		= new Stopwatch();
		public string ID			= string.Empty;

		private float _tempDuration;
		private TimeSpan _tempDurationTsp;
		private string _processing;

		/// <summary>
		/// Default polling interval in seconds; SetOnUpdate replaces it, and the loop reads it
		/// again on every pass.
		/// </summary>
		private float _updateRepeatRate = 0.2f;

		public void Run(string _id, float _duration)
		{
			ID					= _id;
			_tempDuration		= _duration;
			_processing			= ID;
			// Set before the coroutine starts, so CollectTimers sees the full duration before the
			// first tick.
			TimeLeft			= TimeSpan.FromSeconds(_tempDuration);

			// The coroutine is tagged with the ID so that Stop can kill it by the same tag.
			Timing.RunCoroutine(ProcessTimer(), _processing);
		}

		public void Stop()
		{
			// Stop does nothing unless the timer is paused or its Stopwatch is running.
			if (!IsPause && !MTimer.IsRunning)
				return;

			if(!IsStart)
				if(MTimer.Elapsed.TotalMilliseconds == 0)
					return;

			MTimer.Stop();
			MTimer.Reset();

			Timing.KillCoroutines(_processing);
			// Stop removes the key from the running list but never calls the completion callback.
			EasyTimer.TimerEnd(ID);
			IsStart					= false;
			IsPause					= false;
		}

		public void Pause()
		{
			if (IsPause)
				return;

			if (!MTimer.IsRunning || !IsStart)
				return;

			MTimer.Stop();
			IsPause				= true;
		}

		public void Continue()
		{
			if (!IsPause)
				return;

			if (MTimer.IsRunning || !IsStart)
				return;

			MTimer.Start();
			IsPause				= false;
		}

		/// <summary>
		/// In seconds
		/// </summary>
		/// <param name="_duration"></param>
		public void AddTime(float _duration)
		{
			// The loop reads the duration on each pass, so this extends a running timer: a 10 s
			// timer given AddTime(5) finishes at about 15 s elapsed. Calling it before Run has no
			// effect, because Run overwrites the duration.
			_tempDuration		+= _duration;
			_tempDurationTsp	= TimeSpan.FromSeconds(_tempDuration);
		}

		/// <summary>
		/// In seconds
		/// </summary>
		/// <param name="_duration"></param>
		public void SubtractTime(float _duration)
		{
			_tempDuration -= _duration;
			// Clamped at zero, so a running loop exits at its next check.
			_tempDuration = _tempDuration < 0 ? 0 : _tempDuration;
			_tempDurationTsp = TimeSpan.FromSeconds(_tempDuration);
		}

		private IEnumerator<float> ProcessTimer()
		{
			// Reset before Start, so a reused component counts again from zero.
			MTimer.Stop();
			MTimer.Reset();
			MTimer.Start();
			
			IsStart = true;
			IsPause = false;
			_tempDurationTsp = TimeSpan.FromSeconds(_tempDuration);

			// The check comes after each wait, so completion can lag by up to one interval: with a
			// 1 s duration and a 0.2 s interval, it ends at roughly 1.0 to 1.2 s.
			while (MTimer.Elapsed.TotalMilliseconds < _tempDuration*1000)
			{
				yield return Timing.WaitForSeconds(_updateRepeatRate); 

				CurTime					= MTimer.Elapsed;
				// This can go negative on the final tick: a 10 s timer checked at 10.1 s leaves
				// -0.1 s.
				TimeLeft				= _tempDurationTsp - MTimer.Elapsed;
				// Fraction elapsed: 3 s of 10 gives 0.3. It may pass 1 slightly on the final tick;
				// a zero duration never enters the loop, so no division happens.
				Process					= (float)CurTime.Ticks/_tempDurationTsp.Ticks;

				if (_onUpdate != null)
					_onUpdate();
			}

			// Zeroed so that a finished timer holds no leftover duration for AddTime to extend.
			_tempDuration = 0;
			EasyTimer.TimerEnd(ID);
				
			if (_onComplete != null)
				_onComplete();

			IsStart					= false;
		}

		public void SetOnUpdate(Action _method, float _repeatRate)
		{
			_onUpdate				= _method;
			_updateRepeatRate		= _repeatRate;
		}

		public void SetOnComplete(Action _method)
		{
			_onComplete				= _method;
		}
	}

	[Serializable]
	public static class EasyTimer
	{
		[Serializable]
		public class StringComparer : IEqualityComparer<string>
		{
			public bool Equals(string x, string y)
			{
				return x == y;
			}

			public int GetHashCode(string f)
			{
				return f.GetHashCode();
			}
		}

		/// <summary>
		/// When this is null or destroyed, the next StartTimer creates a new manager and clears
		/// both collections, dropping the components on the old object.
		/// </summary>
		public static GameObject EasyTimerManager			= null;
		private static Dictionary<string, BaseTimer> _timers= new Dictionary<string, BaseTimer>(100, new StringComparer());
		private static List<string> _runningTimers			= new List<string>();

		private static void InitManager()
		{
			EasyTimerManager				= new GameObject("::EasyTimerManager::");
			_timers.Clear();
			_runningTimers.Clear();
		}

		public static BaseTimer StartTimer(string _key, float _seconds, bool _killOnFinished  = false)
		{
			if (EasyTimerManager == null)
				InitManager();

			var timer = GetTimer(_key);
			if (timer == null)
				return null;

			// The key is marked as running before Run, so a second StartTimer with the same key
			// returns null.
			_runningTimers.Add(_key);
			timer.Run(_key, _seconds);
			return timer;
		}


		public static void StopAllTimers()
		{
			foreach (var timer in _timers)
				timer.Value.Stop();
		}

		public static void StopTimer(string _key)
		{
			var timer = GetExistTimer(_key);
			if (timer == null)
				return;

			// Stops a timer only when it has started or its key is still in the running list.
			if(!timer.IsStart && !_runningTimers.Contains(_key))
				return;

			timer.Stop();
		}

		public static void PauseAllTimers()
		{
			foreach (var timer in _timers)
				timer.Value.Pause();
		}

		public static void PauseTimer(string _key)
		{
			var timer = GetExistTimer(_key);
			if (timer == null)
				return;

			if (!timer.IsStart)
				return;

			timer.Pause();
		}

		public static void ContinueAllTimers()
		{
			foreach (var timer in _timers)
				timer.Value.Continue();
		}

		public static void ContinueTimer(string _key)
		{
			var timer = GetExistTimer(_key);
			if (timer == null)
				return;

			if (!timer.IsStart)
				return;

			timer.Continue();
		}

		private static BaseTimer GetTimer(string _key)
		{
			BaseTimer timer;

			var result = _timers.TryGetValue(_key, out timer);
			if (!result)
				_timers.Add(_key, timer = EasyTimerManager.AddComponent<BaseTimer>());
			else if(_runningTimers.Contains(_key))
				return null; //is running
			return timer;
		}

		public static BaseTimer GetExistTimer(string _key)
		{
			BaseTimer timer;
			if (!_timers.TryGetValue(_key, out timer))
				return null;
			return timer;
		}

		public static void TimerEnd(string _key)
		{
			if (!_runningTimers.Contains(_key))
				return;

			_runningTimers.Remove(_key);
		}
	   
		public static Dictionary<string, TimeSpan> CollectTimers(Dictionary<string, TimeSpan> _keys)
		{
			// Without an initialised BattleManager the input is returned as is. Otherwise the new
			// dictionary keeps only keys that have a timer with positive TimeLeft, with their
			// values replaced by that TimeLeft. Stop does not clear TimeLeft, so a stopped timer
			// keeps its last remaining time here.
			if (BattleManager.Instance == null  || !BattleManager.Instance.InitEnd)
				return _keys;

			var tempResult = new Dictionary<string, TimeSpan>();
			foreach (var key in _keys)
			{
				BaseTimer timer;
				var result = _timers.TryGetValue(key.Key, out timer);
				if (!result)
					continue;

				if (timer.TimeLeft.Ticks <= 0)
					continue;
				tempResult.Add(key.Key, timer.TimeLeft);
			}
			return tempResult;
		}
	}

	public static class EasyTimerExtension
	{
		/// <summary>
		/// The default rate here is 0.02 s, not the 0.2 s field default, so leaving the rate out
		/// makes the timer poll ten times as often.
		/// </summary>
		public static BaseTimer OnTimerUpdate(this BaseTimer _timer, Action _method, float _repeatRate = 0.02f)
		{
			BaseTimer timer = _timer;
			if (timer != null)
				timer.SetOnUpdate(_method, _repeatRate);
			return timer;
		}

		public static BaseTimer OnTimerComplete(this BaseTimer _timer, Action _method)
		{
			BaseTimer timer = _timer;
			if (timer != null)
				timer.SetOnComplete(_method);
			return timer;
		}
	}
}
