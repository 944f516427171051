// Stand-in for NGUI's UIButton: the scene's onClick handlers (target component + method name) run when
// the button is clicked (UICamera: press and release on it) while it is enabled. isEnabled switches the
// button's collider too, so a disabled button can't be hit, as in NGUI.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] bool mIsEnabled = true;
	[SerializeField] string mNormalSprite;
	[SerializeField] string mPressedSprite;

	public bool isEnabled
	{
		get { return enabled && mIsEnabled; }
		set
		{
			mIsEnabled = value;
			Collider c = GetComponent<Collider>();
			if (c != null)
			{
				c.enabled = value;
			}
		}
	}

	/// <summary>The sprite shown in the normal state: setting it shows it on the button's UISprite.</summary>
	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			UISprite s = GetComponent<UISprite>();
			if (s != null)
			{
				s.spriteName = value;
			}
		}
	}

	/// <summary>The sprite shown while pressed (kept only: nothing is drawn).</summary>
	public string pressedSprite
	{
		get { return mPressedSprite; }
		set { mPressedSprite = value; }
	}

	/// <summary>Runs the onClick handlers if the button is enabled and active. True if any ran.</summary>
	public bool Click()
	{
		if (!isEnabled || !gameObject.activeInHierarchy)
		{
			return false;
		}
		return EventDelegate.Execute(onClick);
	}
}
