using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.MyUI;

namespace WindowsGame1.Stats
{
	/// <summary>
	/// A measurement of the city taken every interval of world time, one value per series. Each
	/// sample is kept as (seconds since the beginning of time, value); a series with no value in a
	/// sample gets double.MinValue, which the chart shows as a gap.
	/// </summary>
	public abstract class Statistic : IShowInTree
	{
		protected City city;

		private TimeSpan interval;
		private double lowPassFactor;
		private DateTime nextSampleTime;
		private Dictionary<string, double> filtered = new Dictionary<string, double>();
		private List<string> seriesOrder = new List<string>();
		private Dictionary<string, List<Tuple<double, double>>> results = new Dictionary<string, List<Tuple<double, double>>>();
		private ITreeNode treeNode;

		/// <param name="lowPassFactor">Share of a new value taken into the smoothed one: 1 keeps
		/// the raw values, 0.5 moves halfway from the previous value to the new one.</param>
		protected Statistic(string name, TimeSpan interval, City city, double lowPassFactor)
		{
			Name = name;
			this.interval = interval;
			this.city = city;
			this.lowPassFactor = lowPassFactor;
			nextSampleTime = city.BeginningOfTime;
		}

		public string Name { get; private set; }

		public abstract string[] SeriesNames { get; }

		/// <summary>
		/// One value per entry of SeriesNames, in the same order; null when there is none.
		/// </summary>
		protected abstract double?[] GatherData();

		/// <summary>
		/// The sub-view a series belongs to, or null when it belongs to none; the tree lists one
		/// child per sub-view.
		/// </summary>
		protected virtual string GetSubName(string seriesName)
		{
			return null;
		}

		/// <summary>
		/// Takes a sample once world time has reached the next sample time and reports whether it
		/// did. Samples fall on whole intervals after the beginning of time; a jump over several
		/// intervals gives one sample.
		/// </summary>
		public bool Run()
		{
			if (city.WorldTime < nextSampleTime)
				return false;

			while (nextSampleTime <= city.WorldTime)
				nextSampleTime += interval;

			double x = (city.WorldTime - city.BeginningOfTime).TotalSeconds;
			string[] names = SeriesNames;
			double?[] values = GatherData();

			for (int i = 0; i < names.Length; i++)
			{
				string name = names[i];
				if (!results.ContainsKey(name))
				{
					results.Add(name, new List<Tuple<double, double>>());
					seriesOrder.Add(name);
				}

				double y = double.MinValue;
				if (values[i] != null)
				{
					double raw = values[i].Value;
					double f;
					filtered[name] = filtered.TryGetValue(name, out f) ? f + lowPassFactor * (raw - f) : raw;
					y = filtered[name];
				}
				results[name].Add(new Tuple<double, double>(x, y));
			}
			return true;
		}

		/// <summary>
		/// All series when subName is null, else those of that sub-view; in the order of Results.
		/// </summary>
		public string[] MatchingSeriesNames(string subName)
		{
			return seriesOrder.Where(n => subName == null || GetSubName(n) == subName).ToArray();
		}

		public List<Tuple<double, double>>[] Results(string subName)
		{
			return MatchingSeriesNames(subName).Select(n => results[n]).ToArray();
		}

		public int AllSeriesResultsCount
		{
			get { return results.Values.Sum(r => r.Count); }
		}

		public override string ToString()
		{
			return Name;
		}

		public ITreeNode GetTreeNode()
		{
			if (treeNode == null)
			{
				treeNode = MyUIManager.Instance.NewTreeNode(Name);
				treeNode.Tag = this;
				foreach (var subName in SeriesNames.Select(GetSubName).Where(s => s != null).Distinct())
				{
					var child = MyUIManager.Instance.NewTreeNode(subName);
					child.Tag = new SubstatSelection { Parent = this, SubName = subName };
					treeNode.Nodes.Add(child);
				}
			}
			return treeNode;
		}
	}
}
