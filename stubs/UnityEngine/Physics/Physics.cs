// Stand-in for UnityEngine.Physics: Raycast against the box, sphere and capsule colliders of the scene, and the
// physics step (Simulate, called by the engine's frame loop each fixed step) that moves free rigidbodies and raises
// OnTriggerEnter/Stay/Exit.
//
// Trigger rule of this stand-in: a pair of colliders touches when both are enabled on active objects, at least one is
// a trigger, their shapes overlap by more than 0.1 mm (merely touching faces do not count), they are not on the same
// GameObject or the same Rigidbody, their layers are not set to ignore each other (IgnoreLayerCollision, the project
// settings' collision matrix; all layers collide by default) and at least one side has a script with a trigger
// callback. Unity also wants a Rigidbody on one side; here none is needed, so the prefabs need no Rigidbody to get
// their probes' contacts (only the wagon body has one, for the derailment). A pair gets OnTriggerEnter(other) on
// both objects on its first step, OnTriggerStay while it lasts and OnTriggerExit once it stops for any reason: moved
// apart, a side disabled, deactivated, destroyed or no longer a trigger. So a collider switched on, or made a
// trigger, where it already overlaps gets its Enter on the next step, and Enter/Exit stay balanced.
// Messages go to the collider's own GameObject (GameObject.SendMessage, private methods included).
// Raycast: the nearest hit among enabled colliders of active objects in the layer mask (by default every layer but
// 2, "Ignore Raycast"), triggers included, exact against oriented boxes, spheres and capsules; a collider the ray
// starts inside is not hit. Rigidbody: plain motion with gravity, no collisions.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		const int DefaultRaycastLayers = ~(1 << 2);	// every layer but "Ignore Raycast"
		const float Eps = 1e-4f;
		static readonly int[] ignoreMatrix = new int[32];

		/// <summary>The layer collision matrix of the project settings (host API): colliders on these two
		/// layers never raise trigger messages with each other. Raycasts are not affected.</summary>
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			layer1 &= 31;
			layer2 &= 31;
			if (ignore)
			{
				ignoreMatrix[layer1] |= 1 << layer2;
				ignoreMatrix[layer2] |= 1 << layer1;
			}
			else
			{
				ignoreMatrix[layer1] &= ~(1 << layer2);
				ignoreMatrix[layer2] &= ~(1 << layer1);
			}
		}

		//=============================
		// Raycast
		//=============================
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		/// <summary>The nearest enabled collider of an active object on a layer of the mask, triggers included.
		/// A collider the ray starts inside is not hit (as in Unity).</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 d = Normalize(direction);
			if (d.sqrMagnitude == 0f)
			{
				return false;
			}
			bool found = false;
			float best = maxDistance;
			Collect(false);
			foreach (Collider col in colliders)
			{
				if (((1 << (col.gameObject.layer & 31)) & layerMask) == 0)
				{
					continue;
				}
				Shape s;
				float t;
				if (col.GetShape(out s) && s.RayHit(origin, d, out t) && (t < best || (!found && t <= best)))
				{
					found = true;
					best = t;
					hitInfo.m_Collider = col;
					hitInfo.m_Distance = t;
					hitInfo.m_Point = origin + d * t;
				}
			}
			return found;
		}

		//=============================
		// Physics step
		//=============================
		struct Entry
		{
			public Collider col;
			public GameObject go;
			public Shape s;
			public int id, layer, recv;	// recv: bits 1 Enter, 2 Stay, 4 Exit; -1 not looked up yet
		}

		struct Pair
		{
			public long key;
			public Collider a, b;
			public int ra, rb;
		}

		static Entry[] entries = new Entry[256];
		static float[] minX = new float[256], maxX = new float[256];
		static int[] order = new int[256];
		static bool[] trig = new bool[256];
		static List<Pair> pairs = new List<Pair>(), nextPairs = new List<Pair>();
		static HashSet<long> pairKeys = new HashSet<long>(), nextKeys = new HashSet<long>();
		static readonly Dictionary<System.Type, int> receiverBits = new Dictionary<System.Type, int>();
		static readonly string[] messages = { "OnTriggerEnter", "OnTriggerStay", "OnTriggerExit" };

		/// <summary>One physics step: free rigidbodies move, then trigger messages for the overlaps of this step.
		/// Overlapping pairs are found by sorting the colliders' world bounds on x (sweep and prune).</summary>
		public static void Simulate(float step)
		{
			Collect(true);
			foreach (Rigidbody body in bodies)
			{
				body.Step(step);
			}
			world.Clear();

			// A collider that is not a trigger can only meet a trigger on a layer it collides with.
			int triggerLayers = 0;
			foreach (Collider col in colliders)
			{
				if (col.isTrigger)
				{
					triggerLayers |= 1 << (col.gameObject.layer & 31);
				}
			}
			int n = 0;
			foreach (Collider col in colliders)
			{
				Shape s;
				if ((!col.isTrigger && (triggerLayers & ~ignoreMatrix[col.gameObject.layer & 31]) == 0) || !col.GetShape(out s))
				{
					continue;
				}
				if (n == entries.Length)
				{
					System.Array.Resize(ref entries, n * 2);
					System.Array.Resize(ref minX, n * 2);
					System.Array.Resize(ref maxX, n * 2);
					System.Array.Resize(ref order, n * 2);
					System.Array.Resize(ref trig, n * 2);
				}
				entries[n] = new Entry { col = col, go = col.gameObject, s = s, id = col.GetInstanceID(), layer = col.gameObject.layer & 31, recv = -1 };
				minX[n] = s.min.x;
				order[n] = n;
				n++;
			}
			System.Array.Sort(minX, order, 0, n);
			for (int i = 0; i < n; i++)
			{
				maxX[i] = entries[order[i]].s.max.x;
				trig[i] = entries[order[i]].col.isTrigger;
			}

			nextPairs.Clear();
			nextKeys.Clear();
			for (int i = 0; i < n; i++)
			{
				for (int j = i + 1; j < n && minX[j] <= maxX[i]; j++)
				{
					if ((trig[i] || trig[j]) && Touch(ref entries[order[i]], ref entries[order[j]]))
					{
						Entry lo = entries[order[i]], hi = entries[order[j]];
						if (lo.id > hi.id)
						{
							Entry x = lo; lo = hi; hi = x;
						}
						long key = ((long)lo.id << 32) ^ (uint)hi.id;
						if (nextKeys.Add(key))
						{
							nextPairs.Add(new Pair { key = key, a = lo.col, b = hi.col, ra = lo.recv, rb = hi.recv });
						}
					}
				}
			}
			System.Array.Clear(entries, 0, n);

			List<Pair> old = pairs;
			HashSet<long> oldKeys = pairKeys;
			pairs = nextPairs;
			pairKeys = nextKeys;
			nextPairs = old;
			nextKeys = oldKeys;

			foreach (Pair p in old)
			{
				if (!pairKeys.Contains(p.key))
				{
					Send(p.a, p.ra, 2, p.b);
					Send(p.b, p.rb, 2, p.a);
				}
			}
			foreach (Pair p in pairs)
			{
				int m = oldKeys.Contains(p.key) ? 1 : 0;
				Send(p.a, p.ra, m, p.b);
				Send(p.b, p.rb, m, p.a);
			}
		}

		static readonly List<Collider> colliders = new List<Collider>();
		static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		static readonly Dictionary<Transform, Mat> world = new Dictionary<Transform, Mat>();

		static readonly List<Component> known = new List<Component>();
		static int knownCount = -1, knownLast, knownAge;

		// The enabled colliders and the rigidbodies of the active scene objects (assets are not scene objects).
		// The physics step reuses the list of the scene's colliders and rigidbodies while no object was added or
		// removed (and rescans every 16th step anyway, for a component added to an existing object); their
		// enabled and active state is read each time. World matrices are computed afresh after each Collect.
		static void Collect(bool reuse)
		{
			colliders.Clear();
			bodies.Clear();
			world.Clear();
			List<GameObject> all = EngineHost.sceneObjects;
			int last = all.Count > 0 ? all[all.Count - 1].GetInstanceID() : 0;
			if (!reuse || all.Count != knownCount || last != knownLast || ++knownAge >= 16)
			{
				known.Clear();
				knownCount = all.Count;
				knownLast = last;
				knownAge = 0;
				for (int i = 0; i < all.Count; i++)
				{
					GameObject go = all[i];
					for (int k = 0; !go.destroyed && k < go.components.Count; k++)
					{
						Component c = go.components[k];
						if (c is Collider || c is Rigidbody)
						{
							known.Add(c);
						}
					}
				}
			}
			for (int i = 0; i < known.Count; i++)
			{
				Component c = known[i];
				Collider col = c as Collider;
				if (c.destroyed || c.gameObject.destroyed || (col != null && !col.enabled) || !c.gameObject.activeInHierarchy)
				{
					continue;
				}
				if (col != null)
				{
					colliders.Add(col);
				}
				else
				{
					bodies.Add((Rigidbody)c);
				}
			}
		}

		/// <summary>The transform's local-to-world matrix, shared by the colliders under it within one query.</summary>
		internal static Mat World(Transform t)
		{
			Mat m;
			if (world.TryGetValue(t, out m))
			{
				return m;
			}
			Transform p = t.parent;
			m = Mat.Local(t);
			if (p != null)
			{
				m = World(p).Then(m);
			}
			world[t] = m;
			return m;
		}

		/// <summary>Fresh world matrices for a query outside the physics step (Collider.bounds).</summary>
		internal static void Forget()
		{
			world.Clear();
		}

		/// <summary>An affine transform: the three scaled and rotated axes as columns, then the translation.</summary>
		internal struct Mat
		{
			public Vector3 c0, c1, c2, t;

			public static Mat Local(Transform tr)
			{
				Quaternion q = tr.localRotation;
				Vector3 s = tr.localScale;
				float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z, xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
				float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
				Mat m;
				m.c0 = new Vector3(1f - 2f * (yy + zz), 2f * (xy + wz), 2f * (xz - wy)) * s.x;
				m.c1 = new Vector3(2f * (xy - wz), 1f - 2f * (xx + zz), 2f * (yz + wx)) * s.y;
				m.c2 = new Vector3(2f * (xz + wy), 2f * (yz - wx), 1f - 2f * (xx + yy)) * s.z;
				m.t = tr.localPosition;
				return m;
			}

			public Vector3 Dir(Vector3 v)
			{
				return new Vector3(c0.x * v.x + c1.x * v.y + c2.x * v.z, c0.y * v.x + c1.y * v.y + c2.y * v.z, c0.z * v.x + c1.z * v.y + c2.z * v.z);
			}

			public Vector3 Point(Vector3 v)
			{
				return Dir(v) + t;
			}

			public Mat Then(Mat local)
			{
				Mat m;
				m.c0 = Dir(local.c0);
				m.c1 = Dir(local.c1);
				m.c2 = Dir(local.c2);
				m.t = Point(local.t);
				return m;
			}
		}

		static bool Touch(ref Entry a, ref Entry b)
		{
			if (a.s.min.y > b.s.max.y || b.s.min.y > a.s.max.y || a.s.min.z > b.s.max.z || b.s.min.z > a.s.max.z)
			{
				return false;
			}
			if (a.go == b.go || (ignoreMatrix[a.layer] & (1 << b.layer)) != 0)
			{
				return false;
			}
			if (a.recv < 0)
			{
				a.recv = Receivers(a.go);
			}
			if (b.recv < 0)
			{
				b.recv = Receivers(b.go);
			}
			if ((a.recv | b.recv) == 0 || !Overlap(ref a.s, ref b.s))
			{
				return false;
			}
			Rigidbody body = a.col.attachedRigidbody;
			return body == null || body != b.col.attachedRigidbody;
		}

		static void Send(Collider self, int recv, int message, Collider other)
		{
			// a live collider's object is live; SendMessage reports the receivers' exceptions itself
			if ((recv & (1 << message)) != 0 && self != null)
			{
				self.gameObject.SendMessage(messages[message], other, SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>Which trigger callbacks the scripts on this object define (any visibility).</summary>
		static int Receivers(GameObject go)
		{
			int bits = 0;
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			{
				if (mb == null)
				{
					continue;
				}
				System.Type type = mb.GetType();
				int b;
				if (!receiverBits.TryGetValue(type, out b))
				{
					b = 0;
					for (System.Type k = type; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
					{
						for (int i = 0; i < 3; i++)
						{
							if (k.GetMethod(messages[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
								null, new[] { typeof(Collider) }, null) != null)
							{
								b |= 1 << i;
							}
						}
					}
					receiverBits[type] = b;
				}
				bits |= b;
			}
			return bits;
		}

		//=============================
		// Geometry
		//=============================
		internal static Vector3 Normalize(Vector3 a)
		{
			float l = a.magnitude;
			return l > 1e-12f ? a * (1f / l) : Vector3.zero;
		}

		/// <summary>A collider in world space: an oriented box, or a capsule (a sphere when p0 == p1).</summary>
		internal struct Shape
		{
			public bool box;
			public Vector3 c, a0, a1, a2;	// box centre and unit axes
			public float e0, e1, e2;		// box half extents
			public Vector3 p0, p1;			// capsule segment
			public float r;					// capsule radius
			public Vector3 min, max;		// world bounds

			static readonly Vector3[] scratchU = new Vector3[3];	// the engine runs on one thread
			static readonly float[] scratchL = new float[3];

			public Vector3 Axis(int i) { return i == 0 ? a0 : (i == 1 ? a1 : a2); }
			public float Ext(int i) { return i == 0 ? e0 : (i == 1 ? e1 : e2); }

			// The centre and the transform's three local unit vectors in world space (rotated and scaled).
			static void Frame(Transform t, Vector3 center, out Vector3 c, Vector3[] u, float[] l)
			{
				Mat m = World(t);
				c = m.Point(center);
				u[0] = m.c0;
				u[1] = m.c1;
				u[2] = m.c2;
				for (int i = 0; i < 3; i++)
				{
					l[i] = u[i].magnitude;
					u[i] = l[i] > 1e-12f ? u[i] * (1f / l[i]) : (i == 0 ? Vector3.right : (i == 1 ? Vector3.up : Vector3.forward));
				}
			}

			public static Shape Box(Transform t, Vector3 center, Vector3 size)
			{
				Vector3[] u = scratchU;
				float[] l = scratchL;
				Shape s = new Shape();
				s.box = true;
				Frame(t, center, out s.c, u, l);
				s.a0 = u[0];
				s.a1 = u[1];
				s.a2 = u[2];
				s.e0 = System.Math.Abs(size.x) * 0.5f * l[0];
				s.e1 = System.Math.Abs(size.y) * 0.5f * l[1];
				s.e2 = System.Math.Abs(size.z) * 0.5f * l[2];
				Vector3 ext = new Vector3(
					System.Math.Abs(s.a0.x) * s.e0 + System.Math.Abs(s.a1.x) * s.e1 + System.Math.Abs(s.a2.x) * s.e2,
					System.Math.Abs(s.a0.y) * s.e0 + System.Math.Abs(s.a1.y) * s.e1 + System.Math.Abs(s.a2.y) * s.e2,
					System.Math.Abs(s.a0.z) * s.e0 + System.Math.Abs(s.a1.z) * s.e1 + System.Math.Abs(s.a2.z) * s.e2);
				s.min = s.c - ext;
				s.max = s.c + ext;
				return s;
			}

			/// <summary>direction 0/1/2 = the local X/Y/Z axis of a capsule; -1 = a sphere (height ignored).</summary>
			public static Shape Capsule(Transform t, Vector3 center, float radius, float height, int direction)
			{
				Vector3[] u = scratchU;
				float[] l = scratchL;
				Shape s = new Shape();
				Frame(t, center, out s.c, u, l);
				int k = direction < 0 ? 1 : direction % 3;
				float scale = direction < 0 ? System.Math.Max(l[k], System.Math.Max(l[(k + 1) % 3], l[(k + 2) % 3])) : System.Math.Max(l[(k + 1) % 3], l[(k + 2) % 3]);
				s.r = System.Math.Abs(radius) * scale;
				float half = direction < 0 ? 0f : System.Math.Max(0f, System.Math.Abs(height) * 0.5f * l[k] - s.r);
				s.p0 = s.c - u[k] * half;
				s.p1 = s.c + u[k] * half;
				Vector3 rr = new Vector3(s.r, s.r, s.r);
				s.min = Vector3.Min(s.p0, s.p1) - rr;
				s.max = Vector3.Max(s.p0, s.p1) + rr;
				return s;
			}

			/// <summary>Distance from a point to this box (0 inside).</summary>
			public float BoxDistance(Vector3 p)
			{
				Vector3 d = p - c;
				float q0 = System.Math.Max(System.Math.Abs(Vector3.Dot(d, a0)) - e0, 0f);
				float q1 = System.Math.Max(System.Math.Abs(Vector3.Dot(d, a1)) - e1, 0f);
				float q2 = System.Math.Max(System.Math.Abs(Vector3.Dot(d, a2)) - e2, 0f);
				return (float)System.Math.Sqrt(q0 * q0 + q1 * q1 + q2 * q2);
			}

			/// <summary>Distance from a segment to this box: the distance is convex along the segment, so a
			/// golden-section search finds its minimum.</summary>
			public float BoxDistance(Vector3 q0, Vector3 q1)
			{
				Vector3 d = q1 - q0;
				if (Vector3.Dot(d, d) < 1e-12f)
				{
					return BoxDistance(q0);
				}
				const float g = 0.618034f;
				float lo = 0f, hi = 1f;
				float x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo);
				float f1 = BoxDistance(q0 + d * x1), f2 = BoxDistance(q0 + d * x2);
				for (int i = 0; i < 40 && f1 > 0f && f2 > 0f; i++)
				{
					if (f1 < f2)
					{
						hi = x2; x2 = x1; f2 = f1;
						x1 = hi - g * (hi - lo);
						f1 = BoxDistance(q0 + d * x1);
					}
					else
					{
						lo = x1; x1 = x2; f1 = f2;
						x2 = lo + g * (hi - lo);
						f2 = BoxDistance(q0 + d * x2);
					}
				}
				return System.Math.Min(System.Math.Min(f1, f2), System.Math.Min(BoxDistance(q0), BoxDistance(q1)));
			}

			/// <summary>First hit of a ray (unit direction) from outside: distance along the ray.</summary>
			public bool RayHit(Vector3 o, Vector3 d, out float t)
			{
				t = 0f;
				if (box)
				{
					float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
					Vector3 w = o - c;
					for (int i = 0; i < 3; i++)
					{
						float lo = Vector3.Dot(w, Axis(i)), ld = Vector3.Dot(d, Axis(i)), e = Ext(i);
						if (System.Math.Abs(ld) < 1e-12f)
						{
							if (System.Math.Abs(lo) > e)
							{
								return false;
							}
							continue;
						}
						float t1 = (-e - lo) / ld, t2 = (e - lo) / ld;
						if (t1 > t2)
						{
							float x = t1; t1 = t2; t2 = x;
						}
						tmin = System.Math.Max(tmin, t1);
						tmax = System.Math.Min(tmax, t2);
						if (tmin > tmax)
						{
							return false;
						}
					}
					t = tmin;
					return tmin >= 0f;
				}
				if (SegDistance(o, p0, p1) < r)
				{
					return false;
				}
				float best = float.PositiveInfinity, ts;
				if (RaySphere(o, d, p0, r, out ts)) best = ts;
				if (RaySphere(o, d, p1, r, out ts)) best = System.Math.Min(best, ts);
				Vector3 ba = p1 - p0, oa = o - p0;
				float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
				float qa = baba - bard * bard;
				if (baba > 1e-12f && qa > 1e-9f)
				{
					float qb = baba * Vector3.Dot(d, oa) - baoa * bard;
					float qc = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
					float h = qb * qb - qa * qc;
					if (h >= 0f)
					{
						ts = (-qb - (float)System.Math.Sqrt(h)) / qa;
						float y = baoa + ts * bard;
						if (ts >= 0f && y > 0f && y < baba) best = System.Math.Min(best, ts);
					}
				}
				t = best;
				return best < float.PositiveInfinity;
			}
		}

		static bool RaySphere(Vector3 o, Vector3 d, Vector3 p, float r, out float t)
		{
			Vector3 oc = o - p;
			float b = Vector3.Dot(oc, d), h = b * b - (Vector3.Dot(oc, oc) - r * r);
			t = h >= 0f ? -b - (float)System.Math.Sqrt(h) : -1f;
			return t >= 0f;
		}

		static float SegDistance(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			float den = Vector3.Dot(ab, ab);
			float t = den > 1e-12f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / den) : 0f;
			return (p - (a + ab * t)).magnitude;
		}

		// Closest distance between segments p1-q1 and p2-q2 (Ericson, Real-Time Collision Detection 5.1.9).
		static float SegSegDistance(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
		{
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
			float s, t;
			if (a <= 1e-12f && e <= 1e-12f)
			{
				return r.magnitude;
			}
			if (a <= 1e-12f)
			{
				s = 0f;
				t = Mathf.Clamp01(f / e);
			}
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e <= 1e-12f)
				{
					t = 0f;
					s = Mathf.Clamp01(-c / a);
				}
				else
				{
					float b = Vector3.Dot(d1, d2), den = a * e - b * b;
					s = den > 1e-12f ? Mathf.Clamp01((b * f - c * e) / den) : 0f;
					t = (b * s + f) / e;
					if (t < 0f)
					{
						t = 0f;
						s = Mathf.Clamp01(-c / a);
					}
					else if (t > 1f)
					{
						t = 1f;
						s = Mathf.Clamp01((b - c) / a);
					}
				}
			}
			return ((p1 + d1 * s) - (p2 + d2 * t)).magnitude;
		}

		/// <summary>True when the two shapes overlap by more than Eps.</summary>
		static bool Overlap(ref Shape a, ref Shape b)
		{
			if (a.box && b.box)
			{
				return BoxBox(ref a, ref b);
			}
			if (a.box)
			{
				return a.BoxDistance(b.p0, b.p1) < b.r - Eps;
			}
			if (b.box)
			{
				return b.BoxDistance(a.p0, a.p1) < a.r - Eps;
			}
			return SegSegDistance(a.p0, a.p1, b.p0, b.p1) < a.r + b.r - Eps;
		}

		static readonly float[] satR = new float[9], satAR = new float[9], satT = new float[3];

		// Separating axis test of two oriented boxes (Ericson 4.4.1): the 3 + 3 face axes, then the 9 edge products.
		static bool BoxBox(ref Shape a, ref Shape b)
		{
			float[] R = satR, AR = satAR, t = satT;
			Vector3 tv = b.c - a.c;
			for (int i = 0; i < 3; i++)
			{
				Vector3 ai = a.Axis(i);
				t[i] = Vector3.Dot(tv, ai);
				for (int j = 0; j < 3; j++)
				{
					R[i * 3 + j] = Vector3.Dot(ai, b.Axis(j));
					AR[i * 3 + j] = System.Math.Abs(R[i * 3 + j]) + 1e-6f;
				}
			}
			for (int i = 0; i < 3; i++)
			{
				float rb = b.e0 * AR[i * 3] + b.e1 * AR[i * 3 + 1] + b.e2 * AR[i * 3 + 2];
				if (System.Math.Abs(t[i]) >= a.Ext(i) + rb - Eps)
				{
					return false;
				}
			}
			for (int j = 0; j < 3; j++)
			{
				float ra = a.e0 * AR[j] + a.e1 * AR[3 + j] + a.e2 * AR[6 + j];
				if (System.Math.Abs(t[0] * R[j] + t[1] * R[3 + j] + t[2] * R[6 + j]) >= ra + b.Ext(j) - Eps)
				{
					return false;
				}
			}
			for (int i = 0; i < 3; i++)
			{
				int i1 = (i + 1) % 3, i2 = (i + 2) % 3;
				for (int j = 0; j < 3; j++)
				{
					int j1 = (j + 1) % 3, j2 = (j + 2) % 3;
					float ra = a.Ext(i1) * AR[i2 * 3 + j] + a.Ext(i2) * AR[i1 * 3 + j];
					float rb = b.Ext(j1) * AR[i * 3 + j2] + b.Ext(j2) * AR[i * 3 + j1];
					if (System.Math.Abs(t[i2] * R[i1 * 3 + j] - t[i1] * R[i2 * 3 + j]) > ra + rb)
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
