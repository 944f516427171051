/*
 * Checks the static rail geometry in RailHelper: how an entry heading plus a piece choice gives an
 * exit heading, the inverses of headings and choices, and which rail model a piece gets for its
 * heading and start point. Headings are read as eight steps around a circle, so expected exits are
 * built with modulo 8 arithmetic. The tests only call RailHelper and share no state.
 */
using UnityEngine;
using Valrelio.EduApp32;
using Xunit;

namespace EduApp32.Tests
{
	public class RailHelperTests
	{
		[Fact]
		public void StraightAndSlopesExitOppositeAndTurnsExit135Degrees()
		{
			// Every heading is covered, so the wrap-around cases such as d = 7 are checked too.
			for (int d = 0; d < 8; d++)
			{
				var from = (DIRECTION)d;
				Assert.Equal((DIRECTION)((d + 4) % 8), RailHelper.getFromTo(from, DESTINATION.STRAIGHT).to);
				Assert.Equal((DIRECTION)((d + 4) % 8), RailHelper.getFromTo(from, DESTINATION.UP).to);
				Assert.Equal((DIRECTION)((d + 4) % 8), RailHelper.getFromTo(from, DESTINATION.DOWN).to);
				// A left turn exits one step past the opposite heading: for d = 6, (6 + 5) % 8 =
				// 3, which wraps past the end of the circle.
				Assert.Equal((DIRECTION)((d + 5) % 8), RailHelper.getFromTo(from, DESTINATION.TURNLEFT).to);
				Assert.Equal((DIRECTION)((d + 3) % 8), RailHelper.getFromTo(from, DESTINATION.TURNRIGHT).to);
				Assert.Equal(from, RailHelper.getFromTo(from, DESTINATION.TURNLEFT).from);
				Assert.Equal(RailHelper.getFromTo(from, DESTINATION.STRAIGHT).to, RailHelper.getInverseDirection(from));
				Assert.True(RailHelper.isOppositeDirection(from, RailHelper.getInverseDirection(from)));
				// d + 3 is the right-turn exit, one step off the opposite heading, so it must not
				// count as opposite.
				Assert.False(RailHelper.isOppositeDirection(from, (DIRECTION)((d + 3) % 8)));
			}
			Assert.Equal(DESTINATION.DOWN, RailHelper.getInverseDestination(DESTINATION.UP));
			Assert.Equal(DESTINATION.UP, RailHelper.getInverseDestination(DESTINATION.DOWN));
			Assert.Equal(DESTINATION.TURNRIGHT, RailHelper.getInverseDestination(DESTINATION.TURNLEFT));
			Assert.Equal(DESTINATION.TURNLEFT, RailHelper.getInverseDestination(DESTINATION.TURNRIGHT));
			// STRAIGHT is its own inverse, while the slopes and the turns swap in pairs.
			Assert.Equal(DESTINATION.STRAIGHT, RailHelper.getInverseDestination(DESTINATION.STRAIGHT));
		}

		[Fact]
		public void StraightAndSlopeModelsFollowTheHeading()
		{
			Assert.Equal(RAIL_TYPE.S0, RailHelper.getRailType(DIRECTION.N, DESTINATION.STRAIGHT, Vector3.zero));
			Assert.Equal(RAIL_TYPE.S2, RailHelper.getRailType(DIRECTION.W, DESTINATION.STRAIGHT, Vector3.zero, true));
			Assert.Equal(RAIL_TYPE.S1, RailHelper.getRailType(DIRECTION.NE, DESTINATION.STRAIGHT, Vector3.zero, true));
			Assert.Equal(RAIL_TYPE.U0, RailHelper.getRailType(DIRECTION.S, DESTINATION.UP, Vector3.zero));
			Assert.Equal(RAIL_TYPE.U1, RailHelper.getRailType(DIRECTION.SE, DESTINATION.UP, Vector3.zero));
			Assert.Equal(RAIL_TYPE.D0, RailHelper.getRailType(DIRECTION.E, DESTINATION.DOWN, Vector3.zero));
			Assert.Equal(RAIL_TYPE.D1, RailHelper.getRailType(DIRECTION.NW, DESTINATION.DOWN, Vector3.zero));
		}

		[Fact]
		public void CurveModelIsC1OnlyWhenItsEndLandsOnTheGrid()
		{
			// From a grid point the curve ends off the grid (C0); from a C0 end it lands on one (C1).
			Assert.Equal(RAIL_TYPE.C0_L, RailHelper.getRailType(DIRECTION.N, DESTINATION.TURNLEFT, Vector3.zero));
			Assert.Equal(RAIL_TYPE.C1_L, RailHelper.getRailType(DIRECTION.N, DESTINATION.TURNLEFT, new Vector3(-4.1415f, 0, 7.0717f)));
			// (5, 0, 5) is a grid point, so a right turn from it gives the C0 model, as a left
			// turn from the origin does.
			Assert.Equal(RAIL_TYPE.C0_R, RailHelper.getRailType(DIRECTION.E, DESTINATION.TURNRIGHT, new Vector3(5, 0, 5)));
			Assert.Equal(RAIL_TYPE.C1_R, RailHelper.getRailType(DIRECTION.E, DESTINATION.TURNRIGHT, new Vector3(7.0717f, 0, -4.1415f)));
		}
	}
}
