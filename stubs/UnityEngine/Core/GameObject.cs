// Stand-in for UnityEngine.GameObject: components, activation (with OnEnable/OnDisable), layer, Find by name or path,
// GetComponent* (subclasses found; the InChildren forms include the object itself and skip inactive objects) and SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform tr;
		internal bool active = true;
		internal bool isAsset;
		internal bool keepOnLoad;

		/// <summary>
		/// Any int is stored here as it is; Unity accepts only layers 0 to 31 and reports an error
		/// for other values.
		/// </summary>
		public int layer;
		public string tag = "Untagged";

		public GameObject(string name)
		{
			this.name = name;
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
			EngineHost.Register(this);
		}
		// used by Instantiate: no registration yet, no transform
		internal GameObject(bool raw) { }

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = tr; t != null; t = t.parentTr)
				{
					if (!t.go.active)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (active == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			active = value;
			bool nowActive = activeInHierarchy;
			if (wasActive != nowActive)
			{
				EngineHost.ActivationChanged(this, nowActive);
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			EngineHost.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed)
				{
					return t;
				}
			}
			return default(T);
		}
		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed)
				{
					list.Add(t);
				}
			}
			return list.ToArray();
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(tr, list, includeInactive, true);
			return list.Count > 0 ? list[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(tr, list, includeInactive, false);
			return list.ToArray();
		}

		static bool Collect<T>(Transform t, List<T> list, bool includeInactive, bool firstOnly)
		{
			if (!includeInactive && !t.go.activeInHierarchy)
			{
				return false;
			}
			foreach (Component c in t.go.components)
			{
				if (c is T x && !c.destroyed)
				{
					list.Add(x);
					if (firstOnly)
					{
						return true;
					}
				}
			}
			foreach (Transform ch in t.children)
			{
				if (Collect(ch, list, includeInactive, firstOnly) && firstOnly)
				{
					return true;
				}
			}
			return false;
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool found = false;
			// as in Unity, an inactive object gets no messages (a disabled behaviour does)
			foreach (Component c in activeInHierarchy ? components.ToArray() : new Component[0])
			{
				if (c is MonoBehaviour mb && !c.destroyed)
				{
					found |= EngineHost.SendTo(mb, methodName, value);
				}
			}
			if (!found && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
			}
		}

		// Finds an active scene object by name, or by "a/b/c" path (a leading '/' anchors at a root).
		public static GameObject Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			bool rooted = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject go in EngineHost.sceneObjects)
			{
				if (go.destroyed || go.name != parts[0] || (rooted && go.tr.parentTr != null))
				{
					continue;
				}
				Transform t = go.tr;
				for (int i = 1; i < parts.Length && t != null; i++)
				{
					t = t.FindChild(parts[i], true);
				}
				if (t != null && t.go.activeInHierarchy)
				{
					return t.go;
				}
			}
			return null;
		}
	}
}
