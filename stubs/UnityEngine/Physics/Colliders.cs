// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider, CapsuleCollider, Rigidbody and ForceMode:
// shapes placed and oriented by their transform, which Physics.Raycast hits and Physics.Simulate tests for
// trigger overlaps; a Rigidbody that is not kinematic falls under gravity (a derailed wagon).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		/// <summary>World-space axis-aligned bounds of the shape.</summary>
		public Bounds bounds
		{
			get
			{
				Physics.Shape s;
				Physics.Forget();
				if (!GetShape(out s))
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				return new Bounds((s.min + s.max) * 0.5f, s.max - s.min);
			}
		}

		/// <summary>The Rigidbody on this object or the nearest parent, as in Unity.</summary>
		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null)
					{
						return body;
					}
				}
				return null;
			}
		}

		internal virtual bool GetShape(out Physics.Shape s)
		{
			s = new Physics.Shape();
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool GetShape(out Physics.Shape s)
		{
			s = Physics.Shape.Box(transform, center, size);
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override bool GetShape(out Physics.Shape s)
		{
			s = Physics.Shape.Capsule(transform, center, radius, 0f, 1);
			return true;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;	// 0 = X, 1 = Y, 2 = Z axis of the transform

		internal override bool GetShape(out Physics.Shape s)
		{
			s = Physics.Shape.Capsule(transform, center, radius, height, direction);
			return true;
		}
	}

	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	/// <summary>Plain motion: a body that is not kinematic gets its pending forces, then gravity, each physics
	/// step (Physics.Simulate) and moves its transform by its velocity. It collides with nothing.</summary>
	public class Rigidbody : Component
	{
		public bool isKinematic;
		public bool useGravity = true;
		public Vector3 velocity = Vector3.zero;
		Vector3 pendingVelocity = Vector3.zero;
		Vector3 pendingAcceleration = Vector3.zero;

		void Add(Vector3 force, ForceMode mode)
		{
			if (isKinematic)
			{
				return;
			}
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
			{
				pendingAcceleration += force;	// the mass is 1
			}
			else
			{
				pendingVelocity += force;
			}
		}

		/// <summary>The force is given in the body's own axes.</summary>
		public void AddRelativeForce(Vector3 force, ForceMode mode)
		{
			Add(transform.rotation * force, mode);
		}

		internal void Step(float dt)
		{
			if (isKinematic)
			{
				pendingVelocity = pendingAcceleration = Vector3.zero;
				return;
			}
			velocity += pendingVelocity + pendingAcceleration * dt;
			pendingVelocity = pendingAcceleration = Vector3.zero;
			if (useGravity)
			{
				velocity += Physics.gravity * dt;
			}
			transform.position += velocity * dt;
		}
	}
}
