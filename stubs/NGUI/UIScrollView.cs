// Stand-in for NGUI's UIScrollView: nothing scrolls here (no clipping is drawn, every item can be hit
// where it lies), so the view stays where the scene put it; ResetPosition puts it back there.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	Vector3 mStartPosition;
	bool mHasStart;

	void Awake()
	{
		mStartPosition = transform.localPosition;
		mHasStart = true;
	}

	public void ResetPosition()
	{
		if (mHasStart)
		{
			transform.localPosition = mStartPosition;
		}
	}
}
