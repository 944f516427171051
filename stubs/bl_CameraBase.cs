// Stand-in for the orbit-camera asset's base class (bl_CameraBase) and helper (bl_CameraUtils)
// that the game's bl_CameraOrbit1 derives from: the camera's own Transform and Camera, and the
// engine's input axes (mouse movement, arrow/WASD keys, scroll wheel).
using UnityEngine;

public class bl_CameraBase : MonoBehaviour
{
	public Transform Transform
	{
		get { return transform; }
	}

	/// <summary>
	/// The Camera on this object.
	/// </summary>
	public Camera GetCamera
	{
		get { return GetComponent<Camera>(); }
	}

	public float AxisX
	{
		get { return Input.GetAxis("Mouse X"); }
	}

	public float AxisY
	{
		get { return Input.GetAxis("Mouse Y"); }
	}

	public float KeyAxisX
	{
		get { return Input.GetAxis("Horizontal"); }
	}

	public float KeyAxisY
	{
		get { return Input.GetAxis("Vertical"); }
	}

	public float MouseScrollWheel
	{
		get { return Input.GetAxis("Mouse ScrollWheel"); }
	}
}

public static class bl_CameraUtils
{
	/// <summary>
	/// Brings the angle within one turn either way, then clamps it to [min, max].
	/// </summary>
	public static float ClampAngle(float angle, float min, float max)
	{
		if (angle < -360f)
		{
			angle += 360f;
		}
		if (angle > 360f)
		{
			angle -= 360f;
		}
		return Mathf.Clamp(angle, min, max);
	}
}
