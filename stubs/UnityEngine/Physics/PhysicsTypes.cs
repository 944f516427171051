// Stand-in for UnityEngine's Bounds, Ray, RaycastHit and LayerMask: the value types the scripts read after a
// raycast or a collider query (Collider.bounds, Camera.ScreenPointToRay, Physics.Raycast), and the layer names.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>An axis-aligned box in world space (Collider.bounds).</summary>
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			extents = size * 0.5f;
		}

		public Vector3 size { get { return extents * 2f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		public override string ToString()
		{
			return "Center: " + center + ", Extents: " + extents;
		}
	}

	/// <summary>A half-line; the direction is kept normalized as in Unity.</summary>
	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			m_Origin = origin;
			m_Direction = Physics.Normalize(direction);
		}

		public Vector3 origin { get { return m_Origin; } }
		public Vector3 direction { get { return m_Direction; } }

		public Vector3 GetPoint(float distance)
		{
			return m_Origin + m_Direction * distance;
		}

		public override string ToString()
		{
			return "Origin: " + m_Origin + ", Dir: " + m_Direction;
		}
	}

	/// <summary>What Physics.Raycast found.</summary>
	public struct RaycastHit
	{
		internal Collider m_Collider;
		internal Vector3 m_Point;
		internal float m_Distance;

		public Collider collider { get { return m_Collider; } }
		public Vector3 point { get { return m_Point; } }
		public float distance { get { return m_Distance; } }

		/// <summary>As in Unity: the transform of the Rigidbody the collider belongs to, else the collider's own
		/// (a tap on a wagon's trigger child "WagonCollider" reports its Rigidbody object "Body").</summary>
		public Transform transform
		{
			get
			{
				if (m_Collider == null)
				{
					return null;
				}
				Rigidbody body = m_Collider.attachedRigidbody;
				return body != null ? body.transform : m_Collider.transform;
			}
		}
	}

	/// <summary>Layer numbers 0..31 and their names. The host registers the project's names (e.g. "TestRail").</summary>
	public struct LayerMask
	{
		static readonly Dictionary<int, string> names = new Dictionary<int, string>
		{
			{ 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" }
		};

		/// <summary>Host API: names a layer as the project settings would.</summary>
		public static void SetLayerName(int layer, string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				names.Remove(layer);
			}
			else
			{
				names[layer] = name;
			}
		}

		/// <summary>The layer with this name, -1 when none has it.</summary>
		public static int NameToLayer(string layerName)
		{
			foreach (KeyValuePair<int, string> p in names)
			{
				if (p.Value == layerName)
				{
					return p.Key;
				}
			}
			return -1;
		}
	}
}
