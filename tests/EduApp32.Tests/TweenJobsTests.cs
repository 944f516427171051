/*
 * Tests three effects that iTween drives: a rail dropping into place, a point switch turning its
 * bar, and a hit area blinking. Each test resets the engine host, builds only the objects the game
 * script needs and calls that script. It then advances the host clock with Run to check values
 * both part way through and at the end. Child and Set are the only shared helpers, used to wire
 * components without a scene.
 */
using System.Reflection;
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// The game's moves and fades that run through iTween: a placed rail drops into place, a point's
	/// bar turns, a hit area blinks. Each builds only the objects the game's script needs.
	/// </summary>
	public class TweenJobsTests
	{
		[Fact]
		public void PlacedRailDropsFromTwoUnitsAboveIntoPlace()
		{
			EngineHost.Reset();
			new GameObject("SoundManager").AddComponent<SoundManager>();
			EngineHost.Step();
			GameObject rail = new GameObject("Rail");
			rail.transform.position = new Vector3(10f, 3f, 5f);
			GameObject model = new GameObject("Model");
			model.transform.parent = rail.transform;
			model.transform.localPosition = Vector3.zero;

			model.AddComponent<RailSetTween>().RailTween();

			// Right after RailTween and before any frame, the model sits 2 units above its rail in
			// local space.
			Assert.Equal(2f, model.transform.localPosition.y, 3);
			EngineHost.Run(0.3f);
			float y = model.transform.localPosition.y;
			Assert.True(y > 0f && y < 0.2f, "easeOutQuint: most of the drop is done at half time, y=" + y);
			EngineHost.Run(0.4f);
			// After 0.7 s in all the drop has ended at local zero, so the model's world position
			// equals the rail's.
			Assert.Equal(3f, model.transform.position.y, 4);
			Assert.Equal(new Vector3(10f, 3f, 5f), model.transform.position);
		}

		[Fact]
		public void PointSwitchTurnsItsBarAndTheLastTurnWins()
		{
			EngineHost.Reset();
			GameObject point = new GameObject("Point");
			PointSwitch sw = point.AddComponent<PointSwitch>();
			sw.PointTurnLeftCylinder = Child(point, "Left");
			sw.PointTurnRightCylinder = Child(point, "Right");
			sw.Bar = Child(point, "Bar");
			EngineHost.Step();

			sw.TurnLeft();
			EngineHost.Run(1f);
			Assert.Equal(35f, sw.Bar.transform.localRotation.eulerAngles.x, 1);
			Assert.True(sw.PointTurnLeftCylinder.activeSelf);
			Assert.False(sw.PointTurnRightCylinder.activeSelf);

			// Three toggles from left end on right, and the last tween decides the angle; 325 is
			// -35 wrapped into the 0–360 range of eulerAngles.
			sw.TurnToggle();
			EngineHost.Run(0.1f);
			sw.TurnToggle();
			EngineHost.Run(0.1f);
			sw.TurnToggle();
			EngineHost.Run(1f);
			Assert.Equal(325f, sw.Bar.transform.localRotation.eulerAngles.x, 1);
			Assert.True(sw.isRight);
		}

		[Fact]
		public void HitAreaBlinksUpAndDownThenHoldsAndTurnsOff()
		{
			EngineHost.Reset();
			GameObject prefab;
			using (EngineHost.AssetScope())
			{
				prefab = new GameObject("Rail");
				DispHitArea d = prefab.AddComponent<DispHitArea>();
				GameObject area = Child(prefab, "RailDispHitArea");
				Set(d, "DispHitAreaObj", area.AddComponent<MeshRenderer>());
				Set(d, "CautionWhite", new Material());
				Set(d, "CautionRed", new Material());
			}
			GameObject rail = Object.Instantiate(prefab);
			DispHitArea hit = rail.GetComponent<DispHitArea>();
			Renderer r = rail.transform.Find("RailDispHitArea").GetComponent<Renderer>();
			Assert.False(r.enabled);

			hit.Blink();
			Assert.True(r.enabled);
			Assert.Equal(0f, r.material.color.a, 3);
			EngineHost.Run(0.6f);
			// Alphas are out of 255: 80 is the blink's top, about 0.31, and half of it is about
			// 0.16; the check uses one decimal place.
			Assert.Equal(0.5f * 80f / 255f, r.material.color.a, 1);
			EngineHost.Run(0.5f);
			Assert.Equal(80f / 255f, r.material.color.a, 1);
			EngineHost.Run(1f);
			Assert.True(r.material.color.a < 0.05f, "ping-pong back down: " + r.material.color.a);

			hit.TurnOn();
			EngineHost.Run(1.5f);
			// TurnOn holds a steady alpha of 120/255, about 0.47, which is above the blink's top.
			Assert.Equal(120f / 255f, r.material.color.a, 3);
			hit.TurnOff();
			Assert.False(r.enabled);
		}

		static GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			// A child at local zero shares its parent's world position.
			go.transform.localPosition = Vector3.zero;
			return go;
		}

		static void Set(object target, string field, object value)
		{
			// Public and non-public instance fields are reached by name; a misspelt name makes
			// GetField return null and throws here.
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}
	}
}
