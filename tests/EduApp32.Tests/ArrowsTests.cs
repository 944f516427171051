using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// The arrows' rules at a selected pin that the template does not reach: a rail
	/// that would overlap another is not offered, a gap too short for a straight takes the short
	/// one. The Game scene is opened on a saved layout.
	/// </summary>
	public class ArrowsTests : TestHost
	{
		public ArrowsTests()
		{
			Start();
		}

		/// <summary>
		/// count straight rails eastwards from (40,0,0) with their pins.
		/// </summary>
		static WorldData Line(int count)
		{
			WorldData world = new WorldData();
			for (int i = 0; i < count; i++)
			{
				RailData rail = new RailData(i + 1, new Vector3(40f + 10f * i, 0f, 0f), DIRECTION.W, DESTINATION.STRAIGHT, "");
				rail.start_tip_pin_id = 100 + i;
				rail.end_tip_pin_id = 101 + i;
				world.rails.Add(rail);
			}
			for (int i = 0; i <= count; i++)
			{
				PinData pin = new PinData(100 + i, new Vector3(40f + 10f * i, 0f, 0f), 1);
				if (i > 0)
				{
					pin.tips.Add(new TipData(i, false));
				}
				if (i < count)
				{
					pin.tips.Add(new TipData(i + 1, true));
				}
				world.pins.Add(pin);
			}
			return world;
		}

		/// <summary>
		/// The arrow set at pos whose arrows point along heading (a through pin has two).
		/// </summary>
		static Arrows ArrowsAt(Vector3 pos, Vector3 heading)
		{
			foreach (Arrows a in PrefabHolder.Instance.hitTest.GetComponentsInChildren<Arrows>())
			{
				if (Vector3.Distance(a.transform.position, pos) < 0.01f
				 && Vector3.Distance(a.transform.TransformDirection(Vector3.right), heading) < 0.01f)
				{
					return a;
				}
			}
			return null;
		}

		static Arrows ArrowsAt(Vector3 pos)
		{
			return ArrowsAt(pos, Vector3.right);
		}

		/// <summary>
		/// A finger tap on the pin's ball, as the player selects a pin.
		/// </summary>
		string TapPin(Vector3 pos)
		{
			string said = Tap(PinAt(pos).transform.Find("Pin/Ball").gameObject);
			Assert.Contains("/Ball", said.Substring(said.IndexOf("first hit:")));
			return said;
		}

		static bool Shown(Arrows arrows, string holder)
		{
			return arrows.transform.Find(holder).gameObject.activeSelf;
		}

		/// <summary>
		/// A finger tap on one arrow of the set; the host says what the ray met first.
		/// </summary>
		string Tap(Arrows arrows, string holder)
		{
			string said = Tap(arrows.transform.Find(holder).GetComponentInChildren<Collider>().gameObject);
			Assert.Contains("first hit: HitTest/Arrows", said);
			return said;
		}

		[Fact]
		public void ArrowWhoseRailWouldOverlapAnotherIsNotOffered()
		{
			OpenLayout(Line(2));
			// A rail lying where a left curve eastwards from (50,0,0) would go, clear of the straights.
			RailBuilder.Instance.InstantiateRailObject(new Vector3(52f, 0f, 3f), DIRECTION.W, DESTINATION.STRAIGHT, true);
			host.Wait(1f);

			// (50,0,0) joins two rails: one arrow set each way, offering only branches beside them.
			TapPin(new Vector3(50f, 0f, 0f));
			Arrows east = ArrowsAt(new Vector3(50f, 0f, 0f), Vector3.right);
			Arrows west = ArrowsAt(new Vector3(50f, 0f, 0f), Vector3.left);
			Assert.False(Shown(east, "Forward"));		// along the rail already there
			Assert.False(Shown(east, "ForwardLeft"));	// across the rail at z 3
			Assert.True(Shown(east, "ForwardRight"));
			Assert.False(Shown(east, "ForwardUp"));
			Assert.False(Shown(west, "Forward"));
			Assert.True(Shown(west, "ForwardLeft"));
			Assert.True(Shown(west, "ForwardRight"));
			Assert.Equal(0, host.Errors);
		}

		[Fact]
		public void GapTooShortForAStraightIsClosedWithTheShortStraight()
		{
			WorldData world = Line(1);
			// A second straight from (55,0,0): a full straight from (50,0,0) would run into it.
			RailData far = new RailData(2, new Vector3(55f, 0f, 0f), DIRECTION.W, DESTINATION.STRAIGHT, "");
			far.start_tip_pin_id = 102;
			far.end_tip_pin_id = 103;
			world.rails.Add(far);
			PinData a = new PinData(102, new Vector3(55f, 0f, 0f), 1);
			a.tips.Add(new TipData(2, true));
			PinData b = new PinData(103, new Vector3(65f, 0f, 0f), 1);
			b.tips.Add(new TipData(2, false));
			world.pins.Add(a);
			world.pins.Add(b);
			OpenLayout(world);

			TapPin(new Vector3(50f, 0f, 0f));
			Arrows arrows = ArrowsAt(new Vector3(50f, 0f, 0f));
			Assert.True(Shown(arrows, "Forward"));
			Tap(arrows, "Forward");

			Assert.Contains(Rails(), r => r.railType == RAIL_TYPE.S2);
			Assert.Equal(3, Rails().Length);
			Assert.Equal(4, Pins().Length);
			Assert.Equal(2, PinAt(new Vector3(55f, 0f, 0f)).tips.Count);
			Assert.Equal(0, host.Errors);
		}
	}
}
