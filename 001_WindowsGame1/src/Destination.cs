/*
 * Describes one share of a portal's outgoing traffic. Each entry holds a target portal (null means
 * no planned destination), a fractional Portion and an integer BarValue from which portions can be
 * recomputed. GetDefaultFor splits traffic evenly among the other portals that have
 * FinalizerInput2. CloneAllAndAddOthers copies a portal's list and appends any such portals that
 * are missing. RecalculatePortions turns BarValues into portions that sum to 1. Equality compares
 * portal, portion and display name, while the hash uses BarValue alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WindowsGame1
{
    public class Destination
    {
        public Destination()
        {
            
        }
        public Destination(WindowsGame1.CityXaml_1_0_7.Portal p)
        {
            DestPortal = p;
        }
        public WindowsGame1.CityXaml_1_0_7.Portal DestPortal { get; set; }
        public double Portion { get; set; }
        public int? BarValue { get; set; }

        /// <summary>
        /// The percentage is truncated, so a Portion of 0.336 gives 33.
        /// </summary>
        public int Percent => (int)(100 * Portion);
        public string DisplayName
        {
            get 
            {
                if (DestPortal == null)
                    return "No planned destination";
                if (DestPortal.Name == null)
                    return $"Exit ID {DestPortal.ID}";
                return DestPortal.Name;
            }
        }
        public override bool Equals(object obj)
        {
            if (obj is Destination d2)
            {
                return this.DestPortal == d2.DestPortal && this.Portion == d2.Portion && this.DisplayName == d2.DisplayName;
            }
            // For an object that is not a Destination, this falls back to object equality.
            return base.Equals(obj);
        }

        /// <summary>
        /// A null BarValue hashes as 0.
        /// </summary>
        public override int GetHashCode()
        {
            return BarValue.GetValueOrDefault();
        }

        /// <summary>
        /// For example, if the city has three other portals with FinalizerInput2, each gets 1/3 and
        /// the trailing unplanned entry gets 0. If none qualify, the list holds only the unplanned
        /// entry, with Portion 1.
        /// </summary>
        public static List<Destination> GetDefaultFor(WindowsGame1.CityXaml_1_0_7.Portal source)
        {
            List<Destination> ret = new List<Destination>();
            int count = 0;
            foreach (var item in source.City.Portals)
            {
                if (item != source && item.FinalizerInput2 != null)
                {
                    ret.Add(new Destination(item));
                    count++;
                }
            }
            var unplanned = new Destination(null);
            ret.Add(unplanned);
            if (count == 0)
            {
                unplanned.Portion = 1;
            }
            else
            {
                unplanned.Portion = 0;
                double amt = 1.0 / count;
                foreach (var item in ret)
                {
                    if (item != unplanned)
                    {
                        item.Portion = amt;
                    }
                }
            }
            return ret;
        }
        internal static List<Destination> CloneAllAndAddOthers(WindowsGame1.CityXaml_1_0_7.Portal source)
        {
            List<Destination> ret = new List<Destination>();
            foreach (var item in source.Destinations)
            {
                // MemberwiseClone copies fields shallowly, so each clone shares the same
                // DestPortal object as the entry it came from.
                ret.Add((Destination)item.MemberwiseClone());
            }
            foreach (var other in source.City.Portals)
            {
                // Portals are matched by ID. Newly added entries start with Portion 0 and a null
                // BarValue, and entries with a null DestPortal never count as a match.
                if (other != source && other.FinalizerInput2 != null && ret.FirstOrDefault(d => d.DestPortal != null && d.DestPortal.ID == other.ID) == null)
                {
                    ret.Add(new Destination(other));
                }
            }
            return ret;
        }

        internal static void RecalculatePortions(List<Destination> list)
        {
            if (list == null)
                return;

            // Keys hash by BarValue, and Add throws on two equal entries.
            Dictionary<Destination, int> dict = new Dictionary<Destination, int>();
            foreach (var item in list)
            {
                dict.Add(item, item.BarValue.GetValueOrDefault());
            }
            // For example, BarValues 2, 1 and 1 give portions 0.5, 0.25 and 0.25.
            var res = GetPortionsFromBarValues(dict);
            foreach (var item in res)
            {
                item.Key.Portion = item.Value;
            }
            // Renormalising rescales the portions so they total 1. If every BarValue is 0, all
            // portions are 0 and the early return leaves them at 0, which avoids dividing by zero.
            double dBefore = 0, want = 1.0;
            foreach (var item in list)
            {
                dBefore += item.Portion;
            }
            if (dBefore == 0)
            {
                return;
            }
            double mod = want / dBefore;
            foreach (var item in list)
            {
                item.Portion *= mod;
            }
        }

        /// <summary>
        /// With a zero total every portion is 0.
        /// </summary>
        public static Dictionary<Destination, double> GetPortionsFromBarValues(Dictionary<Destination, int> dictBarValues)
        {
            Dictionary<Destination, double> ret = new Dictionary<Destination, double>();
            int denom = 0;
            foreach (var item in dictBarValues)
            {
                denom += item.Value;
            }
            foreach (var item in dictBarValues)
            {
                // Each portion is the item's BarValue divided by the integer sum of all BarValues.
                double portion = denom == 0 ? 0 : 1.0 * item.Value / denom;
                ret.Add(item.Key, portion);
            }
            return ret;
        }

    }
}
