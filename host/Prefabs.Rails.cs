using System;
using System.Collections.Generic;
using UnityEngine;
using Valrelio.EduApp32;

namespace EduApp32.Host
{
	/// <summary>
	/// Builds the prefabs (called by Prefabs.Build inside EngineHost.AssetScope).
	/// Heights, chosen so the trigger probes of the scripts meet only what they look for:
	/// rail Collider y -0.1..0.5 along the path, 0.5 short of each end (tips are spheres of 0.3 at
	/// the ends, so a probe tip touches only other tips); pin bar from 0.5 up, ball at 2.8; girder
	/// from 0.35 above the ground up to 0.5 under its pin; wagon collider 0.9..2.3; point switch
	/// collider at 3.
	/// </summary>
	internal static partial class PrefabBuild
	{
		public const float TipRadius = 0.3f;
		public const float RailHalfWidth = 0.6f;
		public const float RailBottom = -0.1f;
		public const float RailTop = 0.5f;

		static readonly string[] RailNames = { "S0", "S1", "C0_L", "C0_R", "C1_L", "C1_R", "U0", "U1", "D0", "D1", "S2" };

		public static void Rails()
		{
			// The placed piece: Rail, AxisOfRotation (the model goes here), AxisOfRotation/RailPath.
			GameObject root = new GameObject("Rail");
			Kit.Add<Rail>(root);
			GameObject axis = Kit.Child(root, "AxisOfRotation");
			GameObject path = Kit.Child(axis, "RailPath");
			Kit.Add<RailPath>(path);
			Prefabs.Serialized(root);
			Prefabs.Rail = root;

			Prefabs.Rails = new GameObject[RailNames.Length];
			for (int k = 0; k < RailNames.Length; k++)
			{
				Prefabs.Rails[k] = RailModel(k);
			}
		}

		static GameObject RailModel(int k)
		{
			RAIL_TYPE type = (RAIL_TYPE)k;
			Vector3[] pts = RailPathDefine.PathVecs[k];
			Vector3 start = pts[0];
			Vector3 end = pts[pts.Length - 1];

			GameObject model = new GameObject(RailNames[k]);

			// Tips at the ends of the path. A tip's direction points from its pin into this rail
			// (relative to the rail's direction): Start E; End W for straights and slopes, SW for
			// left curves, NW for right ones (the heading at the end is turned 45 degrees). The
			// arrows at a pin pass it as the "from" of the next rail, which then runs the other way.
			GameObject tips = Kit.Child(model, "Tips");
			GameObject startTip = Kit.Child(tips, "Start", start);
			Tip st = Kit.Add<Tip>(startTip);
			st.localDirection = DIRECTION.E;
			Kit.Sphere(startTip, Vector3.zero, TipRadius);
			startTip.layer = Prefabs.TipLayer;

			DIRECTION endDir = DIRECTION.W;
			if (type == RAIL_TYPE.C0_L || type == RAIL_TYPE.C1_L)
			{
				endDir = DIRECTION.SW;
			}
			else if (type == RAIL_TYPE.C0_R || type == RAIL_TYPE.C1_R)
			{
				endDir = DIRECTION.NW;
			}
			GameObject endTip = Kit.Child(tips, "End", end);
			endTip.transform.localRotation = Quaternion.AngleAxis(RailHelper.getDegree(endDir), Vector3.down);
			Tip et = Kit.Add<Tip>(endTip);
			et.localDirection = endDir;
			Kit.Sphere(endTip, Vector3.zero, TipRadius);
			endTip.layer = Prefabs.TipLayer;

			// Boxes along the path (axis-aligned in the model's frame), kept clear of both tips.
			List<Bounds> boxes = PathBoxes(pts, start, end);

			GameObject col = Kit.Child(model, "Collider");
			foreach (Bounds b in boxes)
			{
				Kit.Box(col, b.center, b.size);
			}
			Kit.Add<RailCollider>(col);

			GameObject mesh = Kit.Child(model, "Mesh");
			Kit.Renderer(mesh, "Rail");
			Kit.Add<RailSetTween>(mesh);

			// ONE collider: Rail.setRailDispHitAreaColliderOnOFF switches only GetComponent<Collider>(),
			// and a probe rail's tap area must go off with it. A box along the chord, turned to it.
			GameObject hitArea = Kit.Child(model, "RailDispHitArea");
			Vector3 chord = end - start;
			Vector3 axisOfTurn = Vector3.Cross(Vector3.right, chord);
			Quaternion turn = axisOfTurn.sqrMagnitude < 1e-8f ? Quaternion.identity : Quaternion.AngleAxis(Vector3.Angle(Vector3.right, chord), axisOfTurn.normalized);
			Vector3 mid = (start + end) * 0.5f;
			Vector3 lo = Vector3.zero, hi = Vector3.zero;
			foreach (Vector3 p in pts)
			{
				Vector3 q = Quaternion.Inverse(turn) * (p - mid);
				lo = Vector3.Min(lo, q);
				hi = Vector3.Max(hi, q);
			}
			hitArea.transform.localPosition = mid;
			hitArea.transform.localRotation = turn;
			Kit.Box(hitArea, new Vector3(0f, (lo.y + hi.y + RailTop + RailBottom) * 0.5f + 0.05f, (lo.z + hi.z) * 0.5f),
				new Vector3(chord.magnitude - 1f, hi.y - lo.y + RailTop - RailBottom + 0.1f, hi.z - lo.z + RailHalfWidth * 2f + 0.1f));
			DispArea<DispHitArea>(hitArea);

			Kit.Child(model, "RailCenter", pts[pts.Length / 2]);

			Prefabs.Serialized(model);
			return model;
		}

		/// <summary>
		/// The tap-area highlight on go: a hidden CautionWhite renderer and T (DispHitArea or
		/// SightDispHitArea) with its two materials and that renderer.
		/// </summary>
		public static T DispArea<T>(GameObject go) where T : Component
		{
			MeshRenderer renderer = Kit.Renderer(go, "CautionWhite");
			renderer.enabled = false;
			T disp = Kit.Add<T>(go);
			Kit.Set(disp, "CautionWhite", Prefabs.Mat("CautionWhite"));
			Kit.Set(disp, "CautionRed", Prefabs.Mat("CautionRed"));
			Kit.Set(disp, "DispHitAreaObj", renderer);
			return disp;
		}

		/// <summary>
		/// Cuts the path into pieces of about one unit and makes a box around each, from a margin
		/// after the start to a margin before the end; the margin grows until no box comes within
		/// 0.45 of either end (the tips' spheres are 0.3).
		/// </summary>
		static List<Bounds> PathBoxes(Vector3[] pts, Vector3 start, Vector3 end)
		{
			float[] s = new float[pts.Length];
			for (int i = 1; i < pts.Length; i++)
			{
				s[i] = s[i - 1] + Vector3.Distance(pts[i - 1], pts[i]);
			}
			float length = s[pts.Length - 1];
			for (float margin = 0.5f; margin < length / 2f; margin += 0.1f)
			{
				List<Bounds> list = new List<Bounds>();
				float usable = length - 2f * margin;
				int pieces = Mathf.Max(1, Mathf.CeilToInt(usable / 1.0f));
				bool straight = IsStraight(pts);
				if (straight)
				{
					pieces = 1;
				}
				float step = usable / pieces;
				for (int p = 0; p < pieces; p++)
				{
					Vector3 a = At(pts, s, margin + step * p);
					Vector3 b = At(pts, s, margin + step * (p + 1));
					list.Add(Piece(a, b));
				}
				bool clear = true;
				foreach (Bounds box in list)
				{
					if (SqrDistance(box, start) < 0.45f * 0.45f || SqrDistance(box, end) < 0.45f * 0.45f)
					{
						clear = false;
						break;
					}
				}
				if (clear)
				{
					return list;
				}
			}
			return new List<Bounds> { Piece(At(pts, s, length * 0.45f), At(pts, s, length * 0.55f)) };
		}

		static float SqrDistance(Bounds b, Vector3 p)
		{
			Vector3 min = b.center - b.size * 0.5f;
			Vector3 max = b.center + b.size * 0.5f;
			float dx = Mathf.Max(0f, Mathf.Max(min.x - p.x, p.x - max.x));
			float dy = Mathf.Max(0f, Mathf.Max(min.y - p.y, p.y - max.y));
			float dz = Mathf.Max(0f, Mathf.Max(min.z - p.z, p.z - max.z));
			return dx * dx + dy * dy + dz * dz;
		}

		static bool IsStraight(Vector3[] pts)
		{
			Vector3 last = pts[pts.Length - 1];
			foreach (Vector3 p in pts)
			{
				if (Mathf.Abs(p.y) > 0.001f || Mathf.Abs(p.z) > 0.001f)
				{
					return false;
				}
			}
			return last.x > 0f;
		}

		static Bounds Piece(Vector3 a, Vector3 b)
		{
			Vector3 d = b - a;
			float len = Mathf.Max(0.0001f, new Vector2(d.x, d.z).magnitude);
			float w = RailHalfWidth * 2f;
			Vector3 size = new Vector3(
				Mathf.Abs(d.x) + w * Mathf.Abs(d.z) / len,
				(RailTop - RailBottom) + Mathf.Abs(d.y),
				Mathf.Abs(d.z) + w * Mathf.Abs(d.x) / len);
			Vector3 center = (a + b) * 0.5f + new Vector3(0f, (RailTop + RailBottom) * 0.5f, 0f);
			return new Bounds(center, size);
		}

		static Vector3 At(Vector3[] pts, float[] s, float dist)
		{
			for (int i = 1; i < pts.Length; i++)
			{
				if (s[i] >= dist)
				{
					float seg = s[i] - s[i - 1];
					float t = seg > 0f ? (dist - s[i - 1]) / seg : 0f;
					return Vector3.Lerp(pts[i - 1], pts[i], t);
				}
			}
			return pts[pts.Length - 1];
		}

		public static void Pins()
		{
			// Pin root (PinBuilder adds "Pin" and "Point" below it).
			GameObject root = new GameObject("Pin");
			Pin pin = Kit.Add<Pin>(root);
			pin.offMaterial = Prefabs.Mat("PinOff");
			pin.onMaterial = Prefabs.Mat("PinOn");
			pin.level = 1;
			Prefabs.Serialized(root);
			Prefabs.Pin = root;

			// Inner pin, must be named "Pin": Ball, Bar, RailEndCollider.
			GameObject inner = new GameObject("Pin");
			GameObject ball = Kit.Child(inner, "Ball", new Vector3(0f, 2.8f, 0f));
			Kit.Renderer(ball, "PinOff");
			Kit.Sphere(ball, Vector3.zero, 0.6f);
			GameObject bar = Kit.Child(inner, "Bar", new Vector3(0f, 1.5f, 0f));
			Kit.Renderer(bar, "PinBar");
			Kit.Capsule(bar, Vector3.zero, 0.15f, 2f);
			GameObject railEnd = Kit.Child(inner, "RailEndCollider", new Vector3(0f, 1.5f, 0f));
			SphereCollider endCol = Kit.Sphere(railEnd, Vector3.zero, 0.6f, true);
			endCol.enabled = false;
			railEnd.layer = Prefabs.WagonLayer;
			Prefabs.InnerPin = inner;

			// Point, must be named "Point" (instantiated inactive by PinBuilder).
			GameObject point = new GameObject("Point");
			GameObject pointCollider = Kit.Child(point, "PointCollider", new Vector3(0f, 3f, 0f));
			Kit.Box(pointCollider, Vector3.zero, new Vector3(1.4f, 0.6f, 1.4f));
			PointSwitch sw = Kit.Add<PointSwitch>(pointCollider);
			GameObject left = Kit.Child(point, "PointTurnLeftCylinder", new Vector3(1f, 0.2f, 0.5f));
			Kit.Renderer(left, "Point");
			GameObject right = Kit.Child(point, "PointTurnRightCylinder", new Vector3(1f, 0.2f, -0.5f));
			Kit.Renderer(right, "Point");
			GameObject pointBar = Kit.Child(point, "Bar", new Vector3(0f, 3f, 0f));
			Kit.Renderer(pointBar, "Point");
			sw.PointTurnLeftCylinder = left;
			sw.PointTurnRightCylinder = right;
			sw.Bar = pointBar;
			GameObject wagonCol = Kit.Child(point, "PointWagonCollider", new Vector3(0f, 1.6f, 0f));
			BoxCollider wc = Kit.Box(wagonCol, Vector3.zero, new Vector3(3f, 1.6f, 3f), true);
			wc.enabled = false;
			wagonCol.layer = Prefabs.WagonLayer;
			Kit.Add<PointWagonCollider>(wagonCol);
			Prefabs.Serialized(point);
			Prefabs.Point = point;

			// Girder: one pillar of 3.5 under the pin; its collider's parent.parent is the pin.
			GameObject girder = new GameObject("Girder");
			Kit.Renderer(girder, "Girder");
			GameObject girderCol = Kit.Child(girder, "GirderCollider");
			float top = -0.5f;
			float bottom = -3.5f + 0.35f;
			Kit.Box(girderCol, new Vector3(0f, (top + bottom) * 0.5f, 0f), new Vector3(0.8f, top - bottom, 0.8f), true);
			Prefabs.Girder = girder;
		}

		/// <summary>
		/// The arrow set shown at a selected pin (Arrows.cs): holders Forward, ForwardLeft,
		/// ForwardRight, ForwardUp, ForwardDown right below the root (Arrows switches them), each
		/// with its tap collider four levels below it (forward, forward_left, forward_right,
		/// forward_up, forward_down; five below the root), one unit above the ground, ahead along
		/// local +x (the new rail's heading).
		/// </summary>
		public static void ArrowsPrefab()
		{
			GameObject root = new GameObject("Arrows");
			Kit.Add<Arrows>(root);
			ArrowCollider(root, "Forward", "forward", new Vector3(3.5f, 1f, 0f));
			ArrowCollider(root, "ForwardLeft", "forward_left", new Vector3(2.5f, 1f, 2.5f));
			ArrowCollider(root, "ForwardRight", "forward_right", new Vector3(2.5f, 1f, -2.5f));
			ArrowCollider(root, "ForwardUp", "forward_up", new Vector3(6f, 1.2f, 1.3f));
			ArrowCollider(root, "ForwardDown", "forward_down", new Vector3(6f, 1.2f, -1.3f));
			Prefabs.Serialized(root);
			Prefabs.Arrows = root;

			// A single arrow (arrowPrefab): a visual with no collider.
			GameObject arrow = new GameObject("Arrow");
			Kit.Renderer(arrow, "Arrow");
			Prefabs.Arrow = arrow;
		}

		static void ArrowCollider(GameObject root, string kind, string name, Vector3 pos)
		{
			GameObject holder = Kit.Child(root, kind);
			GameObject rotate = Kit.Child(holder, "Rotate");
			GameObject offset = Kit.Child(rotate, "Offset");
			GameObject model = Kit.Child(offset, "Model");
			GameObject tap = Kit.Child(model, name, pos);
			Kit.Renderer(tap, "Arrow");
			Kit.Box(tap, Vector3.zero, new Vector3(1.4f, 0.4f, 1.4f));
		}
	}
}
