// Stand-in for NGUI's UIGrid (horizontal arrangement only, the one the scenes use): Reposition lays the
// children out in child order, cell by cell from the top-left (x grows right, y grows down), maxPerLine
// cells to a line (0: one line).
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	public void Reposition()
	{
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			int along = maxPerLine > 0 ? i % maxPerLine : i;
			int across = maxPerLine > 0 ? i / maxPerLine : 0;
			child.localPosition = new Vector3(cellWidth * along, -cellHeight * across, child.localPosition.z);
		}
	}
}
