// DALTETEC finite state machine: per state enter / exec / fixed exec / exit callbacks, timed by a TimeSource.
using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.Core
{
	public struct FSMObject<T, S>
	{
		public delegate void Function(T target, float time);

		private class StateFunctions
		{
			public Function enter;
			public Function exec;
			public Function fixedExec;
			public Function exit;
		}

		public T target;
		public TimeSource timeSource;

		private Dictionary<S, StateFunctions> states;
		private S state;
		private bool hasState;

		private float Now
		{
			get { return timeSource != null ? timeSource.TotalTime : Time.time; }
		}

		public S State
		{
			get { return state; }
			set
			{
				StateFunctions functions;
				if (hasState && states != null && states.TryGetValue(state, out functions) && functions.exit != null)
					functions.exit(target, Now);
				state = value;
				hasState = true;
				if (states != null && states.TryGetValue(state, out functions) && functions.enter != null)
					functions.enter(target, Now);
			}
		}

		public void AddState(S state, Function enter, Function exec, Function fixedExec, Function exit)
		{
			if (states == null)
				states = new Dictionary<S, StateFunctions>();
			states[state] = new StateFunctions { enter = enter, exec = exec, fixedExec = fixedExec, exit = exit };
		}

		public void Update()
		{
			StateFunctions functions;
			if (hasState && states != null && states.TryGetValue(state, out functions) && functions.exec != null)
				functions.exec(target, Now);
		}

		public void FixedUpdate()
		{
			StateFunctions functions;
			if (hasState && states != null && states.TryGetValue(state, out functions) && functions.fixedExec != null)
				functions.fixedExec(target, Now);
		}
	}
}
