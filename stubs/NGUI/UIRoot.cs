// Stand-in for NGUI's UIRoot: the scripts read manualHeight (the UI's height in its own units) to turn
// screen pixels into UI units; the scene builder sets it.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight;
}
