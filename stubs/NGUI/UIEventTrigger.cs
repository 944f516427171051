// Stand-in for NGUI's UIEventTrigger: handlers run when the widget is pressed and released. The scenes
// wire the hold-type controls with it (zoom buttons and the orbit joystick: press*/release* methods of
// UIScript and TutorialController). UICamera delivers OnPress to the widget.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();

	void OnPress(bool isDown)
	{
		if (!enabled)
		{
			return;
		}
		EventDelegate.Execute(isDown ? onPress : onRelease);
	}
}
