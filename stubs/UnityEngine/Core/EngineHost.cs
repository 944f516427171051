// Stand-in for the Unity player loop (no Unity type of this name exists): the host's settings, the scene and
// resource registries, and the frame loop that drives Awake/OnEnable/Start/Update/LateUpdate/OnDisable,
// fixed physics steps, coroutines, Invoke, deferred Destroy and scene loads, all on simulated time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		// settings
		public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "eduapp32-data");
		public static string StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static int ScreenWidth = 1334, ScreenHeight = 750;
		public static SystemLanguage Language = SystemLanguage.English;
		public static NetworkReachability Reachability = NetworkReachability.NotReachable;
		public static RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;
		public static string Identifier = "com.example.eduapp32";
		public static Dictionary<string, string> HostMap = new Dictionary<string, string>();
		public static Action<string> LogSink = Console.WriteLine;
		public static bool QuitRequested;
		public static int ErrorCount;

		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();

		internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeItem> invokes = new List<InvokeItem>();
		static int deferDepth, assetDepth;
		static bool needSweep;
		static string pendingScene;

		internal static double time;
		internal static int frame;
		static double fixedAccumulator;

		public static string SceneName { get; private set; }
		// live scene roots, active or not, DontDestroyOnLoad ones included (a snapshot)
		public static IEnumerable<GameObject> SceneRoots
		{
			get { return sceneObjects.FindAll(g => !g.destroyed && g.tr.parentTr == null); }
		}
		// raised by Reset, for stand-ins that keep test state
		public static event Action ResetHooks;
		/// <summary>
		/// Every frame lasts exactly this much simulated time: 1/targetFrameRate, or 1/30 s when
		/// none is set (Reset sets -1). At the default, Run(1) is therefore 30 steps. In Unity,
		/// deltaTime is the measured real time of the last frame.
		/// </summary>
		public static float FrameTime { get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); } }

		class InvokeItem
		{
			public MonoBehaviour target;
			public string method;
			public double due;
		}

		class Scope : IDisposable
		{
			bool done;
			public void Dispose()
			{
				if (!done)
				{
					done = true;
					assetDepth--;
				}
			}
		}

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		public static void RegisterResource(string path, Object asset) { resources[path] = asset; }
		public static IDisposable AssetScope()
		{
			assetDepth++;
			return new Scope();
		}

		public static void Log(string line)
		{
			(LogSink ?? Console.WriteLine)(line);
		}

		// ---- scenes ----
		internal static void RequestScene(string name) { pendingScene = name; }

		public static void LoadScene(string name)
		{
			pendingScene = null;
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not registered");
				return;
			}
			foreach (GameObject go in sceneObjects.ToArray())
			{
				if (!go.destroyed && go.tr.parentTr == null && !go.keepOnLoad)
				{
					DestroyNow(go);
				}
			}
			Sweep();
			SceneName = name;
			deferDepth++;
			try
			{
				build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				deferDepth--;
			}
			FlushPending();
			// what the new scene's Awakes destroyed (duplicate singletons) is gone before any Start
			ProcessDestroys();
		}

		static void FlushPending()
		{
			if (deferDepth > 0)
			{
				return;
			}
			while (pending.Count > 0)
			{
				MonoBehaviour[] list = pending.ToArray();
				pending.Clear();
				foreach (MonoBehaviour mb in list)
				{
					if (!mb.destroyed && mb.go.activeInHierarchy)
					{
						Wake(mb);
					}
				}
			}
		}

		public static void Reset()
		{
			foreach (GameObject go in sceneObjects.ToArray())
			{
				if (!go.destroyed && go.tr.parentTr == null)
				{
					DestroyNow(go);
				}
			}
			sceneObjects.Clear();
			behaviours.Clear();
			pending.Clear();
			destroyQueue.Clear();
			coroutines.Clear();
			invokes.Clear();
			deferDepth = 0;
			pendingScene = null;
			SceneName = null;
			time = 0;
			frame = 0;
			fixedAccumulator = 0;
			Time.fixedDeltaTime = 0.02f;
			Time.timeScale = 1;
			Application.targetFrameRate = -1;
			QuitRequested = false;
			ErrorCount = 0;
			Input.Clear();
			// Each Reset seeds Random with the same value, so draws repeat from run to run, while
			// a Unity player starts from a different seed on each launch.
			Random.InitState(12345);
			PlayerPrefs.Unload();
			TouchScreenKeyboard.current = null;
			ResetHooks?.Invoke();
		}

		// ---- frame loop ----
		public static void Run(float seconds)
		{
			double end = time + seconds - 1e-6;
			while (time < end && !QuitRequested)
			{
				Step();
			}
		}

		public static void Step()
		{
			float dt = FrameTime * Time.timeScale;
			Time.deltaTime = dt;
			time += dt;
			frame++;

			fixedAccumulator += dt;
			// A fixed step only runs Physics.Simulate; unlike Unity, no behaviour gets FixedUpdate
			// before it. With timeScale 0, dt is 0 and no step runs. At 30 frames a second and the
			// default 0.02 s, three frames run five steps (1, 2, 2), and the 1e-7 slack is what
			// lets the third frame's accumulated 0.04 give its second step despite float rounding.
			while (fixedAccumulator >= Time.fixedDeltaTime - 1e-7)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				try
				{
					Physics.Simulate(Time.fixedDeltaTime);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			for (int i = 0; i < behaviours.Count; i++)
			{
				MonoBehaviour mb = behaviours[i];
				if (!mb.started && mb.onEnableCalled && !mb.destroyed)
				{
					mb.started = true;
					Call(mb, Info(mb).start, null);
				}
			}
			int count = behaviours.Count;
			RunUpdates(count, false);
			RunInvokes();
			RunCoroutines();
			RunUpdates(count, true);

			// end of frame
			ProcessDestroys();
			if (pendingScene != null)
			{
				LoadScene(pendingScene);
			}
			Input.EndFrame();
		}

		// Update (or LateUpdate) of the first `count` behaviours, those started and enabled
		static void RunUpdates(int count, bool late)
		{
			for (int i = 0; i < count; i++)
			{
				MonoBehaviour mb = behaviours[i];
				Action call = late ? mb.lateUpdateCall : mb.updateCall;
				if (call != null && mb.started && mb.onEnableCalled && !mb.destroyed)
				{
					try
					{
						call();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}

		static void ProcessDestroys()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] list = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in list)
				{
					DestroyNow(o);
				}
			}
			Sweep();
		}

		static void Sweep()
		{
			if (needSweep)
			{
				needSweep = false;
				sceneObjects.RemoveAll(g => g.destroyed);
				behaviours.RemoveAll(b => b.destroyed);
				coroutines.RemoveAll(c => c.done);
			}
		}

		// ---- object registration and life cycle ----
		internal static void Register(GameObject go)
		{
			if (assetDepth > 0)
			{
				go.isAsset = true;
			}
			else
			{
				sceneObjects.Add(go);
			}
		}

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || c.go.isAsset)
			{
				return;
			}
			RegisterBehaviour(mb);
			if (deferDepth > 0)
			{
				pending.Add(mb);
			}
			else if (c.go.activeInHierarchy)
			{
				Wake(mb);
			}
		}

		internal static void RegisterBehaviour(MonoBehaviour mb)
		{
			if (mb.registered)
			{
				return;
			}
			mb.registered = true;
			TypeInfo info = Info(mb);
			mb.updateCall = MakeCall(mb, info.update);
			mb.lateUpdateCall = MakeCall(mb, info.lateUpdate);
			behaviours.Add(mb);
		}

		// a batch of new behaviours (Instantiate): awake all of them now, or after the scene builder
		internal static void WakeAll(List<MonoBehaviour> list)
		{
			if (deferDepth > 0)
			{
				pending.AddRange(list);
				return;
			}
			foreach (MonoBehaviour mb in list)
			{
				if (!mb.destroyed && mb.go.activeInHierarchy)
				{
					Wake(mb);
				}
			}
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, Info(mb).awake, null);
			}
			if (mb.isEnabled && !mb.onEnableCalled && !mb.destroyed && mb.go.activeInHierarchy)
			{
				mb.onEnableCalled = true;
				Call(mb, Info(mb).onEnable, null);
			}
		}

		static void Sleep(MonoBehaviour mb)
		{
			if (mb.onEnableCalled)
			{
				mb.onEnableCalled = false;
				Call(mb, Info(mb).onDisable, null);
			}
		}

		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			if (go.isAsset)
			{
				return;
			}
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.destroyed && mb.registered)
				{
					if (nowActive)
					{
						if (deferDepth > 0 && !mb.awoken)
						{
							continue;
						}
						Wake(mb);
					}
					else
					{
						Sleep(mb);
						StopCoroutines(mb);
					}
				}
			}
			foreach (Transform ch in go.tr.children.ToArray())
			{
				if (ch.go.active && !ch.go.destroyed)
				{
					ActivationChanged(ch.go, nowActive);
				}
			}
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (!mb.registered || !mb.awoken || mb.destroyed || !mb.go.activeInHierarchy)
			{
				return;
			}
			if (mb.isEnabled)
			{
				Wake(mb);
			}
			else
			{
				Sleep(mb);
			}
		}

		// ---- destroy ----
		internal static void QueueDestroy(Object obj)
		{
			if (Object.Alive(obj))
			{
				destroyQueue.Add(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.Alive(obj))
			{
				return;
			}
			needSweep = true;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy)
				{
					ActivationChanged(go, false);
				}
				go.tr.parentTr?.children.Remove(go.tr);
				go.tr.parentTr = null;
				MarkDestroyed(go);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					Sleep(mb);
					StopCoroutines(mb);
					CallOnDestroy(mb);
				}
				c.destroyed = true;
				c.go?.components.Remove(c);
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components)
			{
				if (c is MonoBehaviour mb)
				{
					CallOnDestroy(mb);
				}
				c.destroyed = true;
			}
			foreach (Transform ch in go.tr.children)
			{
				MarkDestroyed(ch.go);
			}
		}

		static void CallOnDestroy(MonoBehaviour mb)
		{
			if (mb.awoken)
			{
				Call(mb, Info(mb).onDestroy, null);
			}
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				return null;
			}
			if (!Object.Alive(owner) || !owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + (owner != null ? owner.name : "") + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.routine = routine;
			Advance(co);
			if (!co.done)
			{
				coroutines.Add(co);
			}
			return co;
		}

		static void Advance(Coroutine co)
		{
			co.frame = frame;
			try
			{
				if (!co.routine.MoveNext())
				{
					co.done = true;
					return;
				}
			}
			catch (Exception e)
			{
				co.done = true;
				Debug.LogException(e);
				return;
			}
			object w = co.routine.Current;
			co.wait = w;
			if (w is WaitForSeconds ws)
			{
				co.resumeAt = time + ws.seconds;
			}
		}

		static bool Ready(Coroutine co)
		{
			object w = co.wait;
			if (w == null)
			{
				return co.frame < frame;
			}
			if (w is WaitForSeconds)
			{
				return co.frame < frame && time >= co.resumeAt - 1e-6;
			}
			if (w is Coroutine child)
			{
				return child.done;
			}
			if (w is WWW www)
			{
				www.Settle();
				return www.isDone;
			}
			if (w is AsyncOperation op)
			{
				op.Settle();
				return op.isDone;
			}
			if (w is IEnumerator e)
			{
				// a bare IEnumerator yielded: run it as a nested coroutine
				co.wait = StartCoroutine(co.owner, e);
				return co.wait == null;
			}
			return co.frame < frame;
		}

		static void RunCoroutines()
		{
			int count = coroutines.Count;
			bool any = false;
			for (int i = 0; i < count; i++)
			{
				Coroutine co = coroutines[i];
				if (co.done)
				{
					any = true;
					continue;
				}
				if (co.owner.destroyed)
				{
					co.done = true;
					any = true;
					continue;
				}
				if (Ready(co))
				{
					Advance(co);
					any |= co.done;
				}
			}
			if (any)
			{
				coroutines.RemoveAll(c => c.done);
			}
		}

		internal static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine co in coroutines)
			{
				if (ReferenceEquals(co.owner, mb))
				{
					co.done = true;
				}
			}
		}

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour mb, string method, float delay)
		{
			invokes.Add(new InvokeItem { target = mb, method = method, due = time + delay });
		}

		static void RunInvokes()
		{
			if (invokes.Count == 0)
			{
				return;
			}
			InvokeItem[] list = invokes.ToArray();
			foreach (InvokeItem it in list)
			{
				if (it.target.destroyed)
				{
					invokes.Remove(it);
					continue;
				}
				if (it.due > time + 1e-6 || !invokes.Contains(it))
				{
					continue;
				}
				invokes.Remove(it);
				MethodInfo m = FindMethod(it.target.GetType(), it.method, null);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + it.target.GetType().Name + "." + it.method + " couldn't be called.");
					continue;
				}
				Call(it.target, m, null);
			}
		}

		// ---- messages and reflection ----
		class TypeInfo
		{
			/// <summary>
			/// The loop looks up only these seven messages; unlike Unity, it never calls a
			/// behaviour's FixedUpdate or OnGUI.
			/// </summary>
			public MethodInfo awake, start, update, lateUpdate, onEnable, onDisable, onDestroy;
		}

		static readonly Dictionary<Type, TypeInfo> infos = new Dictionary<Type, TypeInfo>();
		static readonly Dictionary<(Type, string), MethodInfo[]> methodsByName = new Dictionary<(Type, string), MethodInfo[]>();

		static TypeInfo Info(MonoBehaviour mb)
		{
			Type t = mb.GetType();
			TypeInfo info;
			if (!infos.TryGetValue(t, out info))
			{
				info = new TypeInfo();
				info.awake = FindMethod(t, "Awake", null);
				info.start = FindMethod(t, "Start", null);
				info.update = FindMethod(t, "Update", null);
				info.lateUpdate = FindMethod(t, "LateUpdate", null);
				info.onEnable = FindMethod(t, "OnEnable", null);
				info.onDisable = FindMethod(t, "OnDisable", null);
				info.onDestroy = FindMethod(t, "OnDestroy", null);
				infos[t] = info;
			}
			return info;
		}

		static MethodInfo[] MethodsNamed(Type type, string name)
		{
			MethodInfo[] ms;
			if (!methodsByName.TryGetValue((type, name), out ms))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
							&& !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
						{
							list.Add(m);
						}
					}
				}
				ms = list.ToArray();
				methodsByName[(type, name)] = ms;
			}
			return ms;
		}

		// the method `name` that takes `arg` (or nothing); null when there is none
		static MethodInfo FindMethod(Type type, string name, object arg)
		{
			MethodInfo none = null;
			foreach (MethodInfo m in MethodsNamed(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0)
				{
					if (arg == null)
					{
						return m;
					}
					none = none ?? m;
				}
				else if (arg != null ? ps[0].ParameterType.IsInstanceOfType(arg) : !ps[0].ParameterType.IsValueType)
				{
					if (arg != null)
					{
						return m;
					}
					none = none ?? m;
				}
			}
			return none;
		}

		static Action MakeCall(MonoBehaviour mb, MethodInfo m)
		{
			if (m == null)
			{
				return null;
			}
			if (m.ReturnType == typeof(void))
			{
				return (Action)m.CreateDelegate(typeof(Action), mb);
			}
			return () => Call(mb, m, null);
		}

		static object Call(Object target, MethodInfo m, object[] args)
		{
			if (m == null)
			{
				return null;
			}
			try
			{
				object r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
				// A coroutine is started when Start, Awake or OnEnable returns an IEnumerator.
				// Unity runs only Start that way and does not treat Awake or OnEnable as
				// coroutines.
				if (r is IEnumerator e && target is MonoBehaviour owner && IsMessage(m.Name))
				{
					StartCoroutine(owner, e);
				}
				return r;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		static bool IsMessage(string n)
		{
			return n == "Start" || n == "Awake" || n == "OnEnable";
		}

		// calls target's method by name (public or private); `value` is passed when the method takes one
		internal static object CallByName(Object target, string methodName, object value)
		{
			MethodInfo m = FindMethod(target.GetType(), methodName, value);
			if (m == null)
			{
				return null;
			}
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
			try
			{
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		internal static bool HasMethod(Object target, string methodName)
		{
			return FindMethod(target.GetType(), methodName, null) != null;
		}

		// SendMessage to one behaviour: true if it has the method
		internal static bool SendTo(MonoBehaviour mb, string methodName, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), methodName, value);
			if (m == null)
			{
				return false;
			}
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
			object r = Call(mb, m, args);
			if (r is IEnumerator e)
			{
				StartCoroutine(mb, e);
			}
			return true;
		}
	}
}
