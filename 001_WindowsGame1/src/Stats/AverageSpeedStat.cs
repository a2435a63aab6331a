/*
 * Computes the mean speed of every vehicle queued on any lane segment of any road in the city, as
 * one series gathered every 10 seconds through the Statistic base.
 */
using System;
using System.Collections.Generic;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Stats
{
	public class AverageSpeedStat : Statistic
	{
		public AverageSpeedStat(City city) : base("Average Speed", new TimeSpan(0, 0, 0, 10), city, lowPassFactor: 1) { }

		public override string[] SeriesNames { get { return new[] { "Average speed" }; } }

		protected override double?[] GatherData()
		{
			double sum = 0;
			int count = 0;

			foreach (Road road in city.Roads)
			{
				foreach (RoadSeg seg in road.Segments)
				{
					foreach (LaneSeg laneSeg in seg.LaneSegments)
					{
						foreach (Vehicle vehicle in laneSeg.Queue)
						{
							count++;
							sum += vehicle.State.Speed;
						}
					}
				}
			}

			if (count == 0)
			{
				// With no vehicles, the single value stays null instead of dividing by zero.
				return new double?[1];
			}

			double mean = sum / count;

			return new[] { (double?)mean };
		}
	}
}
