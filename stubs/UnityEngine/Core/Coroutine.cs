// Stand-in for Unity's yield instructions: Coroutine (the handle StartCoroutine returns), YieldInstruction,
// WaitForSeconds and AsyncOperation; EngineHost's frame loop resumes the coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal double resumeAt;
		internal int frame;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// done when the work it stands for is done (a web request here)
	public class AsyncOperation : YieldInstruction
	{
		internal Func<bool> check;
		internal Action settle;

		public bool isDone { get { return check == null || check(); } }

		internal void Settle() { settle?.Invoke(); }
	}
}
