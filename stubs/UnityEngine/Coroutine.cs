// Stand-in for Unity's coroutine types: Coroutine, YieldInstruction, WaitForSeconds(Realtime), WaitForEndOfFrame,
// CustomYieldInstruction, WaitUntil, WaitWhile. The Engine runs them each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Kind { Frame, Seconds, EndOfFrame, Wait }
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal string method;
		internal bool done;
		Kind kind;
		object waitOn;
		int frame;
		float until;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			this.owner = owner;
			this.method = method;
			stack.Push(routine);
		}

		internal void Finish()
		{
			done = true;
			stack.Clear();
		}

		internal void Wait(object y)
		{
			waitOn = y;
			frame = Time.frameCount;
			if (y is WaitForSeconds ws)
			{
				kind = Kind.Seconds;
				until = Time.time + ws.seconds;
			}
			else if (y is WaitForEndOfFrame)
			{
				kind = Kind.EndOfFrame;
				if (Engine.inEndOfFrame || !Engine.inFrame)
					frame++;
			}
			else if (y is Coroutine || y is CustomYieldInstruction)
				kind = Kind.Wait;
			else
				kind = Kind.Frame;
		}

		internal bool Ready(Kind phase)
		{
			switch (kind)
			{
				case Kind.EndOfFrame: return phase == Kind.EndOfFrame && Time.frameCount >= frame;
			}
			if (phase != Kind.Frame || Time.frameCount <= frame)
				return false;
			switch (kind)
			{
				case Kind.Seconds: return Time.time >= until;
				case Kind.Wait:
					return waitOn is Coroutine c ? c.done : !((CustomYieldInstruction)waitOn).keepWaiting;
			}
			return true;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}
}
