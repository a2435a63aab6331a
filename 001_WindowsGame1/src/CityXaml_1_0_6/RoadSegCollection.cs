using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// A HashSet, so adding the same segment twice has no effect and order is not kept.
    /// </summary>
    public class RoadSegCollection : HashSet<RoadSeg>
    {
        /// <summary>
        /// Mono's System.Xaml fills a collection that is not an IList only through a public
        /// Add(object).
        /// </summary>
        public void Add(object item)
        {
            base.Add((RoadSeg)item);
        }
    }
}
