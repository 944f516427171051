// Stand-in for UnityEngine.Camera: the projection the scripts use to turn a finger's pixel position into a ray and
// to map points between the 3-D camera and the UI camera. Nothing is rendered.
// Conventions as in Unity: pixel coordinates start at the bottom-left of the screen (Screen.width x Screen.height);
// `rect` is the viewport in 0..1 of the screen; a screen point's z is the distance along the camera's forward axis;
// fieldOfView is vertical, in degrees; the camera's scale is ignored.
// Camera.main: the first enabled camera on an active object tagged "MainCamera" (as in Unity) or, failing a tag,
// named "Main Camera".
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		public static Camera main
		{
			get
			{
				Camera named = null;
				foreach (Camera cam in Object.FindObjectsOfType<Camera>())
				{
					if (cam != null && cam.enabled && cam.gameObject.activeInHierarchy)
					{
						if (cam.gameObject.tag == "MainCamera")
						{
							return cam;
						}
						if (named == null && cam.name == "Main Camera")
						{
							named = cam;
						}
					}
				}
				return named;
			}
		}

		// Width over height of the viewport in pixels.
		float aspect { get { float h = Screen.height * rect.height; return h > 0f ? Screen.width * rect.width / h : 1f; } }

		// Pixel point -> normalized device coordinates (-1..1 across the viewport).
		void ToNdc(Vector3 p, out float nx, out float ny)
		{
			float w = Screen.width * rect.width, h = Screen.height * rect.height;
			nx = w != 0f ? (p.x - Screen.width * rect.x) / w * 2f - 1f : 0f;
			ny = h != 0f ? (p.y - Screen.height * rect.y) / h * 2f - 1f : 0f;
		}

		Vector3 FromNdc(float nx, float ny, float z)
		{
			return new Vector3(Screen.width * rect.x + (nx + 1f) * 0.5f * Screen.width * rect.width,
				Screen.height * rect.y + (ny + 1f) * 0.5f * Screen.height * rect.height, z);
		}

		// Half the view's height at distance 1 (perspective) or in world units (orthographic).
		float HalfHeight()
		{
			return orthographic ? orthographicSize : (float)System.Math.Tan(fieldOfView * 0.5 * System.Math.PI / 180.0);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float nx, ny;
			ToNdc(position, out nx, out ny);
			Quaternion q = transform.rotation;
			Vector3 right = q * Vector3.right, up = q * Vector3.up, forward = q * Vector3.forward;
			float hh = HalfHeight();
			Vector3 side = right * (nx * hh * aspect) + up * (ny * hh);
			if (orthographic)
			{
				return new Ray(transform.position + side + forward * nearClipPlane, forward);
			}
			Vector3 dir = forward + side;
			return new Ray(transform.position + dir * nearClipPlane, dir);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Quaternion q = transform.rotation;
			Vector3 v = position - transform.position;
			float x = Vector3.Dot(v, q * Vector3.right), y = Vector3.Dot(v, q * Vector3.up), z = Vector3.Dot(v, q * Vector3.forward);
			float hh = HalfHeight();
			if (!orthographic)
			{
				float d = System.Math.Abs(z) < 1e-6f ? (z < 0f ? -1e-6f : 1e-6f) : z;
				hh *= d;
			}
			return FromNdc(x / (hh * aspect), y / hh, z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float nx, ny;
			ToNdc(position, out nx, out ny);
			Quaternion q = transform.rotation;
			float hh = orthographic ? HalfHeight() : HalfHeight() * position.z;
			return transform.position + q * new Vector3(nx * hh * aspect, ny * hh, position.z);
		}
	}
}
