// Stand-in for NGUI's UICamera: routes the host's finger. A UICamera sits on the UI camera's object;
// a press is cast through every enabled UICamera's Camera against colliders on that object's layer.
// A hit widget gets OnPress(true), OnDrag(delta) per move, OnPress(false), and a click (its UIButton's
// onClick) if the finger is released still on it. A press that hits no widget goes to `fallThrough`
// the same way (the game and tutorial controllers set it to themselves).
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>Receives the presses and drags that hit no widget.</summary>
	public static GameObject fallThrough;

	static GameObject sPressed;     // what the current press went to (widget or fallThrough)
	static bool sPressedIsWidget;
	static bool sDown;
	static Vector2 sLastPos;

	/// <summary>Finger down at screenPos (pixels, origin bottom-left). True if a widget or fallThrough got it.</summary>
	public static bool HostPress(Vector2 screenPos)
	{
		if (sDown)
		{
			HostRelease();
		}
		SetMouse(screenPos);
		sLastPos = screenPos;
		GameObject widget = WidgetAt(screenPos);
		if (widget != null)
		{
			sPressed = widget;
			sPressedIsWidget = true;
		}
		else
		{
			sPressed = fallThrough;
			sPressedIsWidget = false;
		}
		sDown = true;
		if (sPressed == null)
		{
			return false;
		}
		Notify(sPressed, "OnPress", true);
		return true;
	}

	/// <summary>Finger moves to screenPos; while down, the pressed object gets OnDrag(delta).</summary>
	public static bool HostMove(Vector2 screenPos)
	{
		Vector2 delta = screenPos - sLastPos;
		SetMouse(screenPos);
		sLastPos = screenPos;
		if (!sDown || sPressed == null)
		{
			return false;
		}
		Notify(sPressed, "OnDrag", delta);
		return true;
	}

	/// <summary>Finger up: OnPress(false) to the pressed object; a widget still under the finger is clicked.</summary>
	public static bool HostRelease()
	{
		if (!sDown)
		{
			return false;
		}
		sDown = false;
		GameObject pressed = sPressed;
		sPressed = null;
		if (pressed == null)
		{
			return false;
		}
		Notify(pressed, "OnPress", false);
		if (sPressedIsWidget && WidgetAt(sLastPos) == pressed)
		{
			Click(pressed);
		}
		return true;
	}

	/// <summary>
	/// Press and release directly on a widget (the host's `click path`): an inactive widget, or one
	/// whose button is disabled or whose collider is off, can't be clicked. True if a handler ran.
	/// </summary>
	public static bool HostClick(GameObject widget)
	{
		if (widget == null || !widget.activeInHierarchy)
		{
			return false;
		}
		UIButton button = widget.GetComponent<UIButton>();
		if (button != null && !button.isEnabled)
		{
			return false;
		}
		Collider c = widget.GetComponent<Collider>();
		if (c != null && !c.enabled)
		{
			return false;
		}
		UIEventTrigger trigger = widget.GetComponent<UIEventTrigger>();
		bool handled = trigger != null && trigger.enabled && (trigger.onPress.Count > 0 || trigger.onRelease.Count > 0);
		Notify(widget, "OnPress", true);
		Notify(widget, "OnPress", false);
		if (Click(widget))
		{
			handled = true;
		}
		return handled;
	}

	static bool Click(GameObject widget)
	{
		if (widget == null)
		{
			return false;
		}
		bool any = false;
		foreach (UIButton b in widget.GetComponents<UIButton>())
		{
			if (b.Click())
			{
				any = true;
			}
		}
		return any;
	}

	static void Notify(GameObject go, string message, object arg)
	{
		if (go != null)
		{
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
	}

	static void SetMouse(Vector2 screenPos)
	{
		Input.mousePosition = new Vector3(screenPos.x, screenPos.y, 0f);
	}

	/// <summary>The nearest widget collider under the point, seen through each enabled UICamera.</summary>
	static GameObject WidgetAt(Vector2 screenPos)
	{
		GameObject best = null;
		float bestDistance = Mathf.Infinity;
		foreach (UICamera ui in Object.FindObjectsOfType<UICamera>())
		{
			if (ui == null || !ui.enabled)
			{
				continue;
			}
			Camera cam = ui.GetComponent<Camera>();
			if (cam == null || !cam.enabled)
			{
				continue;
			}
			Ray ray = cam.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f));
			RaycastHit hit;
			if (Physics.Raycast(ray.origin, ray.direction, out hit, Mathf.Infinity, 1 << ui.gameObject.layer) && hit.distance < bestDistance)
			{
				bestDistance = hit.distance;
				best = hit.transform.gameObject;
			}
		}
		return best;
	}
}
