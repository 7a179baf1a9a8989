/*
 * Tests of travel on a small route built in code and stored in TravelRoute's static tables,
 * replacing any route of that name. Between continueJourney and updateJourney the journey test
 * moves GameData.now on by an hour, so progress on the route comes from the host clock.
 */
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;
using Xunit;

namespace Tests.PRIVIVAN
{
	public class JourneyTests
	{
		static RouteEvent Event(int id, string type, string route, float pos, string rType = "")
		{
			return new RouteEvent(type) { id = id, type = type, route = route, posperc = pos, rType = rType };
		}

		static TravelRoute Route()
		{
			// A route 10 long: road from the start, forest from 80 percent.
			TravelRoute r = new TravelRoute { name = "thorwal_serske", fromTown = "thorwal", toTown = "serske", distance = 10, type = RouteType.land };
			r.roadq.Add(new TravelRoute.LandRouteQuality());
			r.roadq.Add(new TravelRoute.LandRouteQuality { from = 80, type = LandRouteType.forest });
			TravelRoute.repo[r.name] = r;
			// Event 1 is fixed to this route at half way. Event 2 is random but only on forest,
			// event 3 is random anywhere, and event 4 is random of type afterrest.
			TravelRoute.events[r.name] = new List<RouteEvent> {
				Event(1, "hostel", r.name, 0.5f), Event(2, "event", "random", 0.5f, "forest"),
				Event(3, "event", "random", 0f), Event(4, "afterrest", "random", 0f) };
			return r;
		}

		[Fact]
		public void PartyTravelsBetweenTwoTownsAndMeetsTheHostel()
		{
			PlayerCharacter pc = GameData.Hero();
			// Day 103 at 8 o'clock host time.
			GameData.now = 103 * DSATime.oneDay + 8 * DSATime.oneHourLong;

			Journey j = new Journey(true, Route(), "thorwal");
			j.continueJourney();
			GameData.now += DSATime.oneHourLong;
			Assert.True(j.updateJourney());
			Assert.Equal("event", j.breakReason);
			Assert.Equal(1, j.currentevent.id);
			Assert.Equal(0.5f, j.percOnRoute);

			j.continueJourney();
			GameData.now += DSATime.oneHourLong;
			Assert.True(j.updateJourney());
			Assert.Equal("arrival", j.breakReason);
			Assert.Equal("serske", j.breakDetail);
			// Arriving leaves current endurance one below the maximum.
			Assert.Equal(pc.attr("AU") - 1, pc.attr("cAU"));
		}

		[Fact]
		public void RouteFindsPassedAndPossibleEvents()
		{
			TravelRoute r = Route();
			// The hostel at 50 percent lies in the window (60, 50) but not in (50, 40). A position
			// equal to the second argument counts; one equal to the first does not.
			Assert.Single(r.getEventsByPos(60, 50));
			Assert.Empty(r.getEventsByPos(50, 40));
			Assert.Equal(LandRouteType.road, r.getRoadQ(50).type);
			// At 50 the road stretch allows only event 3. At 90 the forest stretch also allows
			// event 2.
			Assert.Equal(new[] { 3 }, r.getRandomEvents(50).ConvertAll(e => e.id).ToArray());
			Assert.Equal(new[] { 2, 3 }, r.getRandomEvents(90).ConvertAll(e => e.id).ToArray());
			Assert.Equal(4, r.getRandomEventsByType("afterrest")[0].id);
		}
	}
}
