// Stand-in for Unity's Instantiate: deep clone of a GameObject hierarchy with every component's fields;
// references into the source hierarchy are remapped to the copies (also inside lists, arrays and plain objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (!Object.Alive(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject src = original as GameObject ?? (original as Component)?.go;
			if (src == null)
			{
				Object copy = (Object)CopyPlain(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
				copy.instanceId = Object.NewId();
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			List<GameObject> made = new List<GameObject>();
			Transform root = Shell(src.tr, map, pairs, made);
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				foreach (FieldInfo f in Fields(p.Key.GetType()))
				{
					// Every instance field below the engine base types is copied, including
					// private fields without SerializeField, dictionaries and sets, with delegates
					// shared, and the copies are made without running constructors or field
					// initializers. Unity's Instantiate copies only serialized fields, and the
					// other fields keep the values the script's initializers give them.
					f.SetValue(p.Value, Remap(f.GetValue(p.Key), map));
				}
				if (p.Key is Behaviour b)
				{
					((Behaviour)p.Value).isEnabled = b.isEnabled;
				}
			}

			root.go.name = src.name + "(Clone)";
			if (parent != null)
			{
				root.parentTr = parent;
				parent.children.Add(root);
			}
			if (placed)
			{
				root.position = position;
				root.rotation = rotation;
			}

			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (GameObject g in made)
			{
				EngineHost.Register(g);
				// Copies made inside EngineHost.AssetScope are flagged as assets by Register, so
				// their behaviours are never registered or woken. In Unity, the behaviours of
				// every active copy get Awake.
				if (g.isAsset)
				{
					continue;
				}
				foreach (Component c in g.components)
				{
					if (c is MonoBehaviour mb)
					{
						EngineHost.RegisterBehaviour(mb);
						behaviours.Add(mb);
					}
				}
			}
			EngineHost.WakeAll(behaviours);
			return original is GameObject ? root.go : (Object)map[original];
		}

		static Transform Shell(Transform st, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs, List<GameObject> made)
		{
			GameObject s = st.go;
			GameObject g = new GameObject(true);
			g.name = s.name;
			g.layer = s.layer;
			g.tag = s.tag;
			g.active = s.active;
			made.Add(g);
			Transform t = new Transform();
			t.go = g;
			t.localPos = st.localPos;
			t.localRot = st.localRot;
			t.localScl = st.localScl;
			g.tr = t;
			g.components.Add(t);
			map[s] = g;
			map[st] = t;
			foreach (Component c in s.components)
			{
				if (c is Transform || c.destroyed)
				{
					continue;
				}
				Component nc = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
				nc.instanceId = Object.NewId();
				nc.go = g;
				g.components.Add(nc);
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			foreach (Transform ch in st.children)
			{
				if (ch.destroyed)
				{
					continue;
				}
				Transform ct = Shell(ch, map, pairs, made);
				ct.parentTr = t;
				t.children.Add(ct);
			}
			return t;
		}

		// instance fields of the type and its bases, above the engine's own Object/Component/Behaviour/MonoBehaviour
		static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] fs;
			if (!fieldCache.TryGetValue(type, out fs))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
					&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
				{
					list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
				}
				fs = list.ToArray();
				fieldCache[type] = fs;
			}
			return fs;
		}

		static object Remap(object v, Dictionary<object, object> map)
		{
			if (v == null)
			{
				return null;
			}
			Type t = v.GetType();
			if (t.IsValueType || v is string || v is Delegate || v is MemberInfo)
			{
				return v;
			}
			object done;
			if (map.TryGetValue(v, out done))
			{
				return done;
			}
			if (v is Object)
			{
				return v;
			}
			if (v is Array arr)
			{
				Array na = (Array)arr.Clone();
				map[v] = na;
				if (!t.GetElementType().IsValueType)
				{
					for (int i = 0; i < na.Length; i++)
					{
						na.SetValue(Remap(arr.GetValue(i), map), i);
					}
				}
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v;
				IList nl = (IList)Activator.CreateInstance(t, src.Count);
				map[v] = nl;
				foreach (object e in src)
				{
					nl.Add(Remap(e, map));
				}
				return nl;
			}
			if (v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
			{
				IDictionary nd = (IDictionary)Activator.CreateInstance(t);
				map[v] = nd;
				foreach (DictionaryEntry e in dict)
				{
					nd[Remap(e.Key, map)] = Remap(e.Value, map);
				}
				return nd;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(HashSet<>))
			{
				object ns = Activator.CreateInstance(t);
				map[v] = ns;
				MethodInfo add = t.GetMethod("Add");
				foreach (object e in (IEnumerable)v)
				{
					add.Invoke(ns, new object[] { Remap(e, map) });
				}
				return ns;
			}
			if (t.Namespace != null && t.Namespace.StartsWith("System"))
			{
				return v;
			}
			return CopyPlain(v, map);
		}

		static object CopyPlain(object v, Dictionary<object, object> map)
		{
			Type t = v.GetType();
			object n = RuntimeHelpers.GetUninitializedObject(t);
			map[v] = n;
			for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
			{
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					f.SetValue(n, Remap(f.GetValue(v), map));
				}
			}
			return n;
		}
	}
}
