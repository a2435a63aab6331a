/*
 * Describes a road's cross-section: lane width, inner and outer shoulders, speed limit, and a lane
 * list rebuilt from per-direction counts. Each Num setter replaces the lanes of its direction and
 * checks that the list matches the count. Width and edge properties lay the cross-section out from
 * 0 at the inner side. Equality compares geometry and lane counts only, and Clone rebuilds an
 * independent lane list through the setters.
 */
using Microsoft.Xna.Framework;
using System;
using System.ComponentModel;
using System.Linq;

namespace WindowsGame1.CityXaml_1_0_7
{
    public class RoadAttributes
    {
        public float LaneWidth { get; set; }
        public float ShoulderWidthInner { get; set; }
        public float ShoulderWidthOuter { get; set; }

        public class Constraints
        {
            public const float LaneWidthMin = 3;
        }

        int _numLeft, _numStraight, _numRight, _numWithinIntersection;

        public RoadAttributes()
        {
            // A new instance has no lanes until a Num setter runs, and its speed limit is 31.
            Lanes = new LaneList();
            SpeedLimit = 31;
        }

        public int NumLeft
        {
            get
            {
                return _numLeft;
            }
            set
            {
                // The count is stored before the lanes are rebuilt. If the lane list then holds a
                // different number of Left lanes, a plain Exception is thrown.
                _numLeft = value;
                refreshLanes(LaneDirection.Left, value);
                if (_numLeft != Lanes.Count(l => l.Direction == LaneDirection.Left)) throw new Exception();
            }
        }

        public int NumStraight
        {
            get
            {
                return _numStraight;
            }
            set
            {
                _numStraight = value;
                refreshLanes(LaneDirection.Straight, value);
                if (_numStraight != Lanes.Count(l => l.Direction == LaneDirection.Straight)) throw new Exception();
            }
        }

        public int NumRight
        {
            get
            {
                return _numRight;
            }
            set
            {
                _numRight = value;
                refreshLanes(LaneDirection.Right, value);
                if (_numRight != Lanes.Count(l => l.Direction == LaneDirection.Right)) throw new Exception();
            }
        }

        public int NumWithinIntersection
        {
            get
            {
                return _numWithinIntersection;
            }
            set
            {
                _numWithinIntersection = value;
                refreshLanes(LaneDirection.WithinIntersection, value);
                if (_numWithinIntersection != Lanes.Count(l => l.Direction == LaneDirection.WithinIntersection)) throw new Exception();
            }
        }

        /// <summary>
        /// Removes every lane of the given direction and adds newCount fresh ones, indexed 0 to
        /// newCount-1 within that direction. A count of 0 simply removes them.
        /// </summary>
        private void refreshLanes(LaneDirection roadDirection, int newCount)
        {
            Lanes.RemoveAll(l => l.Direction == roadDirection);
            for (int i = 0; i < newCount; i++)
                Lanes.Add(new LaneInfo(roadDirection, i));
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public LaneList Lanes { get; private set; }

        public string Name { get; set; }

        public float SpeedLimit { get; set; }

        public string DisplayMember
        {
            get
            {
                var str = "";
                str = str + Name;
                str = str + " (" + Lanes.Count.ToString() + " lanes, " + LaneWidth.ToString() + " wide, "
                + ShoulderWidthInner.ToString() + " inner, " + ShoulderWidthOuter.ToString() + " outer)";
                return str;
            }
        }

        // back-compatibility wrapper
        public float InnerMargin
        {
            get
            {
                return ShoulderWidthInner;
            }
        }

        /// <summary>
        /// Null when there are no within-intersection lanes. Otherwise it is their combined width:
        /// for example, 2 × 3.5 = 7.
        /// </summary>
        public float? SelectableWidthInIntersection
        {
            get
            {
                return NumWithinIntersection > 0 ? LaneWidth * NumWithinIntersection : (float?)null;
            }
        }

        /// <summary>
        /// Total width of the shoulders plus all lanes. Example: 4 lanes of 3.5 with shoulders 1
        /// and 2 gives 14 + 3 = 17.
        /// </summary>
        public float PavementWidth
        {
            get
            {
                return LaneWidth * Lanes.Count + ShoulderWidthInner + ShoulderWidthOuter;
            }
        }

        public float PavementLeftEdge
        {
            get
            {
                return 0;
            }
        }

        public float LanesLeftEdge
        {
            get
            {
                return ShoulderWidthInner;
            }
        }

        public float LanesWidth
        {
            get
            {
                return LaneWidth * Lanes.Count;
            }
        }

        /// <summary>
        /// With the same example, lanes span from 1 (the inner shoulder) to 1 + 14 = 15, and the
        /// pavement runs from 0 to 17.
        /// </summary>
        public float LanesRightEdge
        {
            get
            {
                return LanesLeftEdge + LanesWidth;
            }
        }

        public float PavementRightEdge
        {
            get
            {
                return PavementLeftEdge + PavementWidth;
            }
        }

        #region Equals and GetHashCode implementation
        /// <summary>
        /// Name and SpeedLimit are not compared, so attributes that differ only in those fields
        /// count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is RoadAttributes)
            {
                var other = (RoadAttributes)obj;
                return LaneWidth == other.LaneWidth
                    && ShoulderWidthInner == other.ShoulderWidthInner
                    && ShoulderWidthOuter == other.ShoulderWidthOuter
                    && NumLeft == other.NumLeft
                    && NumStraight == other.NumStraight
                    && NumRight == other.NumRight
                    && NumWithinIntersection == other.NumWithinIntersection;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Uses only fields that Equals compares, so equal instances get the same hash.
            return LaneWidth.GetHashCode() ^ NumStraight.GetHashCode();
        }

        public static bool operator ==(RoadAttributes a, RoadAttributes b)
        {
            // The casts to object compare references, so the null checks do not call this operator
            // again.
            if ((object)a == null && (object)b == null) return true;
            if ((object)a == null || (object)b == null) return false;
            return a.Equals(b);
        }

        public static bool operator !=(RoadAttributes a, RoadAttributes b)
        {
            return !(a == b);
        }
        #endregion
        #region Real-time editing for UISelect/UIGraph

        /// <summary>
        /// Setting the Num properties rebuilds a lane list of the clone's own, rather than sharing
        /// this instance's list.
        /// </summary>
        public RoadAttributes Clone()
        {
            return new RoadAttributes()
            {
                LaneWidth = LaneWidth,
                ShoulderWidthInner = ShoulderWidthInner,
                ShoulderWidthOuter = ShoulderWidthOuter,
                NumLeft = NumLeft,
                NumStraight = NumStraight,
                NumRight = NumRight,
                NumWithinIntersection = NumWithinIntersection,
                Name = Name,
                SpeedLimit = SpeedLimit
            };
        }
        #endregion
    }




}
