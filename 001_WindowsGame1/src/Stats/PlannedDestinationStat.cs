using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Stats
{
	/// <summary>
	/// Samples every 10 seconds how many vehicles are on their way from each entry to each exit,
	/// plus those with no planned destination. Each entry is a sub-view holding its own routes.
	/// </summary>
	public class PlannedDestinationStat : Statistic
	{
		static readonly string noPlan = new Destination(null).DisplayName;

		public PlannedDestinationStat(City city) : base("Planned Destinations", new TimeSpan(0, 0, 0, 10), city, lowPassFactor: 1) { }

		private static string entryName(Portal p)
		{
			return p.Name ?? $"Entry ID {p.ID}";
		}

		private static string routeName(Portal entry, Portal exit)
		{
			return $"{entryName(entry)} → {new Destination(exit).DisplayName}";
		}

		/// <summary>
		/// Every route from a portal that generates traffic to a portal that takes it.
		/// </summary>
		private IEnumerable<Tuple<Portal, Portal>> routes()
		{
			foreach (var entry in city.Portals.Where(p => p.GeneratorOutput != null))
				foreach (var exit in city.Portals.Where(p => p != entry && p.FinalizerInput2 != null))
					yield return new Tuple<Portal, Portal>(entry, exit);
		}

		public override string[] SeriesNames
		{
			get { return routes().Select(r => routeName(r.Item1, r.Item2)).Concat(new[] { noPlan }).ToArray(); }
		}

		protected override string GetSubName(string seriesName)
		{
			return city.Portals.Where(p => p.GeneratorOutput != null).Select(entryName)
				.FirstOrDefault(e => seriesName.StartsWith(e + " → "));
		}

		protected override double?[] GatherData()
		{
			string[] names = SeriesNames;
			var counts = names.ToDictionary(n => n, n => 0);

			foreach (Vehicle v in city.GetAllVehicles())
			{
				var plan = v.State.Plan;
				string name = plan?.Entry != null && plan.Exit != null ? routeName(plan.Entry, plan.Exit) : noPlan;
				// A plan to a route that no longer exists (its portal was deleted) is not counted.
				if (counts.ContainsKey(name))
					counts[name]++;
			}

			return names.Select(n => (double?)counts[n]).ToArray();
		}
	}
}
