/*
 * Holds a vehicle's motion state: the lane segment and distance it is at, its speed and
 * acceleration, and optional merge, transfer, lane-change and travel-plan records.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WindowsGame1.CityXaml_1_0_6
{
    public class VehicleState : IOnLsAtDist
    {
        /// <summary>
        /// Back reference to the vehicle that owns this state; nothing here keeps it in step with
        /// Vehicle.State.
        /// </summary>
        public Vehicle vehicle { get; set; }

        #region IOnLsAtDist Members

        /// <summary>
        /// Only ControllingLs and DistOnControllingLs come from IOnLsAtDist; Speed and Acceleration
        /// sit in the same region but are plain members.
        /// </summary>
        public LaneSeg ControllingLs { get; set; }
        public double Speed { get; set; }
        public double DistOnControllingLs { get; set; }

        public double Acceleration { get; set; }

        #endregion

        /// <summary>
        /// Used ONLY by the editor.
        /// </summary>
        public LaneSeg MyNext { get; set; }

        /// <summary>
        /// Nullable == false
        /// </summary>
        [DefaultValue(null)]
        public MergeInfo MergeInfo { get; set; }

        /// <summary>
        /// Nullable == false
        /// </summary>
        [DefaultValue(null)]
        public SegTransfer Transfer { get; set; }

        /// <summary>
        /// Nullable == false
        /// </summary>
        [DefaultValue(null)]
        public LaneChange LaneChange { get; set; }

        /// <summary>
        /// Nullable == false
        /// </summary>
        [DefaultValue(null)]
        public TravelPlan Plan { get; set; }
    }
}
