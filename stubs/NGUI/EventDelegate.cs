// Stand-in for NGUI's EventDelegate: a (target component, method name) pair, as the inspector wires a
// button's onClick or a tween's onFinished. Written from the game's callers and the host's wiring only.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public MonoBehaviour target;
	public string methodName;

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		this.target = target;
		this.methodName = methodName;
	}

	/// <summary>
	/// Calls the parameterless method of that name on the target, private ones and those of base
	/// classes included. Returns false when the target is gone or has no such method.
	/// </summary>
	public bool Execute()
	{
		if (target == null || string.IsNullOrEmpty(methodName))
		{
			return false;
		}
		MethodInfo m = FindMethod(target.GetType(), methodName);
		if (m == null)
		{
			Debug.LogWarning("EventDelegate: " + target.GetType().Name + " has no method " + methodName + "()");
			return false;
		}
		try
		{
			m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
		catch (System.Exception e)
		{
			// As in Unity: a handler's exception is logged (an error) and the other handlers still run.
			Debug.LogException(e);
		}
		return true;
	}

	/// <summary>
	/// Runs every delegate of the list, in order (a copy, so a handler may change the list).
	/// Returns true when at least one ran.
	/// </summary>
	public static bool Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return false;
		}
		bool any = false;
		foreach (EventDelegate d in list.ToArray())
		{
			if (d != null && d.Execute())
			{
				any = true;
			}
		}
		return any;
	}

	public override string ToString()
	{
		return (target != null ? target.GetType().Name : "null") + "." + methodName;
	}

	static MethodInfo FindMethod(System.Type type, string name)
	{
		for (System.Type t = type; t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
			if (m != null)
			{
				return m;
			}
		}
		return null;
	}
}
