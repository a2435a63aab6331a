namespace WindowsGame1.Stats
{
	/// <summary>
	/// Tag of a tree node under a statistic: picks the series of one sub-view of it.
	/// </summary>
	public class SubstatSelection
	{
		public Statistic Parent { get; set; }
		public string SubName { get; set; }
	}
}
