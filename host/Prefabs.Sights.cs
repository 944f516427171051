using System.Collections.Generic;
using UnityEngine;
using Valrelio.EduApp32;

namespace EduApp32.Host
{
	internal static partial class PrefabBuild
	{
		/// <summary>
		/// The sight base (IndependentSight) and one visual Sight_&lt;id&gt; per scenery id plus
		/// Sight_TestRail2 (the ghost of a new straight rail, 10 long along x around its origin).
		/// Each visual holds IndependentSight_Collider (trigger box over the footprint, 0.05 above
		/// the origin; blocks end at 3.47 so a block stacked 3.5 higher does not touch them while
		/// a tap on the top (y >= 3.45) is seen as a tap on the top) and SightDispHitArea beside it.
		/// </summary>
		public static void Sights()
		{
			GameObject root = new GameObject("Sight");
			Kit.Add<IndependentSight>(root);
			Prefabs.Serialized(root);
			Prefabs.Sight = root;

			Prefabs.Sights = new List<GameObject>();
			foreach (string id in Ids.Sights)
			{
				float footprint;
				float height;
				SightSize(id, out footprint, out height);
				GameObject visual = SightVisual("Sight_" + id, new Vector3(footprint - 0.2f, height, footprint - 0.2f));
				if (id == "FerrisWheel1" || id == "Windmill1" || id == "FarmWindmill")
				{
					// The moving part turns in play (IndependentSightObject), not the whole visual.
					GameObject part = Kit.Child(visual, id == "FerrisWheel1" ? "Wheel" : "Sails", new Vector3(0f, 3f, 0f));
					Kit.Renderer(part, id);
					Kit.Add<IndependentSightObject>(part);
				}
				Prefabs.Serialized(visual);
				Prefabs.Sights.Add(visual);
			}
			GameObject testRail = SightVisual("Sight_TestRail2", new Vector3(9f, 0.5f, 1.2f));
			Prefabs.Serialized(testRail);
			Prefabs.Sights.Add(testRail);
		}

		static GameObject SightVisual(string name, Vector3 size)
		{
			GameObject visual = new GameObject(name);
			Kit.Renderer(visual, name);
			GameObject col = Kit.Child(visual, "IndependentSight_Collider");
			Kit.Box(col, new Vector3(0f, 0.05f + size.y * 0.5f, 0f), size, true);
			Kit.Add<IndependentSight_Collider>(col);

			GameObject disp = Kit.Child(visual, "SightDispHitArea");
			SightDispHitArea area = DispArea<SightDispHitArea>(disp);
			GameObject arrows = Kit.Child(disp, "MoveArrows");
			Kit.Renderer(arrows, "Arrow");
			arrows.SetActive(false);
			area.ArrowsObj = arrows;
			return visual;
		}

		static void SightSize(string id, out float footprint, out float height)
		{
			footprint = 5f;
			height = 4f;
			if (id.Contains("20x20"))
			{
				footprint = 20f;
			}
			else if (id.Contains("10x10"))
			{
				footprint = 10f;
			}
			else if (id.Contains("2.5x2.5") || id.StartsWith("Tree"))
			{
				footprint = 2.5f;
			}
			else if (id == "Stadium1" || id == "BigSight" || id == "JapCastle" || id == "BigBuilding1")
			{
				footprint = 10f;
			}
			if (id.StartsWith("Block"))
			{
				height = 3.42f;
			}
			else if (id.StartsWith("Water"))
			{
				height = 0.2f;
			}
			else if (id.StartsWith("Building") || id.StartsWith("Apartment") || id.Contains("Tower"))
			{
				height = 10f;
			}
		}

		/// <summary>
		/// Rail attachments, named by id (parented to AxisOfRotation/&lt;model&gt; at (5,0,0));
		/// the level crossings carry Crossing.
		/// </summary>
		public static void Attachments()
		{
			Prefabs.RailAttachments = new List<GameObject>();
			foreach (string id in Ids.RailAttachments)
			{
				GameObject a = new GameObject(id);
				Kit.Renderer(a, id);
				if (id == "Crossing1" || id == "Crossing2")
				{
					Crossings.Build(a);
				}
				Prefabs.Serialized(a);
				Prefabs.RailAttachments.Add(a);
			}
		}
	}
}
