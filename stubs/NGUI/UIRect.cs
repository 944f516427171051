// Stand-in for NGUI's UIRect and its anchors: the scripts only set and shift the anchors' absolute
// offsets (title, game and tutorial bottom bars); no caller reads a widget's position afterwards,
// so the anchors keep their values and lay nothing out.
using UnityEngine;

public class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		/// <summary>Offset in UIRoot units from the anchor's target edge.</summary>
		public int absolute;
	}

	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();
}
