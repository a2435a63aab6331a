using System;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Stats
{
	/// <summary>
	/// Samples the number of vehicles in the city every 10 seconds.
	/// </summary>
	public class VehicleCountStat : Statistic
	{
		public VehicleCountStat(City city) : base("Vehicle Count", new TimeSpan(0, 0, 0, 10), city, lowPassFactor: 1) { }

		public override string[] SeriesNames { get { return new[] { "Vehicles" }; } }

		protected override double?[] GatherData()
		{
			return new double?[] { city.VehiclesCount };
		}
	}
}
