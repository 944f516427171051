using UnityEngine;

namespace Valrelio.EduApp32
{
	/// <summary>
	/// The LINE share menu on the title screen (a child of the title's UI). The title's back key
	/// closes its panel first.
	/// </summary>
	public class LineScript : MonoBehaviour
	{
		public GameObject LinePanel;

		public void actionLineMenuClose()
		{
			NGUITools.SetActive(LinePanel, false);
		}
	}
}
