using UnityEngine;

/// <summary>
/// Attaching this script to a camera will sync its rectangle to the specified
/// start and end transforms via the screen position.
/// With an orthographic camera, this essentially creates a viewport similar to NGUI's
/// camera manager, allowing you to precisely control the viewport rectangle.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	void Start ()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 topLeftPos = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 bottomRightPos = sourceCamera.WorldToScreenPoint(bottomRight.position);
			// Normalized viewport rect. Screen y grows upward, so bottomRight gives the bottom
			// edge: markers at y 600 and 200 on an 800-pixel screen give y 0.25, height 0.5.
			Rect rect = new Rect(topLeftPos.x / Screen.width, bottomRightPos.y / Screen.height,
				(bottomRightPos.x - topLeftPos.x) / Screen.width, (topLeftPos.y - bottomRightPos.y) / Screen.height);

			// The orthographic size follows the rect height: fullSize 1 with height 0.5 gives 0.5.
			float size = fullSize * rect.height;

			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
		}
	}
}
