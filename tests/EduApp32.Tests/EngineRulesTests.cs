/*
 * Builds a four-rail layout from the template plus one Forward arrow tap, invokes the private
 * serializeWorld by reflection and parses its JSON with JsonUtility. Each saved rail is matched to
 * a scene rail by instance id and checked against the pins its tips name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EduApp32.Host;
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	/// <summary>
	/// The game's save format through the engine's JsonUtility: serializeWorld of a layout the player extended
	/// reads back into the same rails, pins and tips.
	/// </summary>
	public class EngineRulesTests : TestHost
	{
		[Fact]
		public void SerializedWorldReadsBackIntoTheSameRailsPinsAndTips()
		{
			Start();
			OpenTemplate();
			host.Do("tap HitTest/Arrows/Forward/Rotate/Offset/Model/forward");
			host.Wait(2f);
			Rail[] sceneRails = Rails();
			Pin[] scenePins = Pins();
			Assert.Equal(4, sceneRails.Length);

			MethodInfo serialize = typeof(GameController).GetMethod("serializeWorld", BindingFlags.Instance | BindingFlags.NonPublic);
			string json = (string)serialize.Invoke(GameController.Instance, null);
			WorldData world = JsonUtility.FromJson<WorldData>(json);
			// Re-serializing the parsed data must give the identical string, so no field is lost
			// on the round trip.
			Assert.Equal(json, JsonUtility.ToJson(world));
			Assert.Equal(sceneRails.Length, world.rails.Count);
			Assert.Equal(scenePins.Length, world.pins.Count);

			// Dictionary.Add throws on a repeated pin_id, so duplicate pins fail the test.
			Dictionary<int, PinData> pins = new Dictionary<int, PinData>();
			foreach (PinData p in world.pins)
			{
				pins.Add(p.pin_id, p);
			}
			foreach (RailData r in world.rails)
			{
				Rail rail = Array.Find(sceneRails, x => x.GetInstanceID() == r.rail_id);
				Assert.NotNull(rail);
				Assert.Equal("", r.rail_attachment_id);
				// The start pin must hold this rail's tip flagged as start, and the end pin the
				// unflagged one.
				Assert.Contains(pins[r.start_tip_pin_id].tips, t => t.rail_id == r.rail_id && t.is_start_tip);
				Assert.Contains(pins[r.end_tip_pin_id].tips, t => t.rail_id == r.rail_id && !t.is_start_tip);
				Assert.True(Vector3.Distance(r.start_pos, pins[r.start_tip_pin_id].position) < 0.01f);
			}
		}
	}
}
