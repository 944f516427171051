// Stand-in for UnityEngine.Events.UnityEvent: persistent listeners (target + method name, as the inspector
// serializes them; Instantiate copies and remaps them) and runtime listeners; Invoke calls them all.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		class PersistentCall
		{
			public Object target;
			public string methodName;
		}

		readonly List<PersistentCall> persistent = new List<PersistentCall>();
		readonly List<UnityAction> runtime = new List<UnityAction>();

		// host side: the wiring a prefab's inspector holds
		public void AddPersistentListener(Object target, string methodName)
		{
			persistent.Add(new PersistentCall { target = target, methodName = methodName });
		}

		public void Invoke()
		{
			foreach (PersistentCall c in persistent.ToArray())
			{
				if (c.target != null)
				{
					if (EngineHost.HasMethod(c.target, c.methodName))
					{
						EngineHost.CallByName(c.target, c.methodName, null);
					}
					else
					{
						Debug.LogError("UnityEvent: " + c.target.GetType().Name + " has no method " + c.methodName);
					}
				}
			}
			foreach (UnityAction a in runtime.ToArray())
			{
				a();
			}
		}
	}
}
