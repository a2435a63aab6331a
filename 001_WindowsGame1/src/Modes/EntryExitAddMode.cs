/*
 * Adds entry/exit portals at the cursor. Each hover looks for the nearest segment start with no
 * EndpointA and the nearest segment end with no EndpointB, each within LinkedThreshold, and keeps
 * them as generator and finalizer candidates that ModeSpecificDraw shows as yellow arrows. A click
 * turns the current candidates into one undoable Portal linked to the generator segment's start
 * and the finalizer segment's end. A double-click on a portal opens its window.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.MyUI;

namespace WindowsGame1.Modes
{
    public class EntryExitAddMode : GameMode
    {
        public EntryExitAddMode() : base()
        {

        }

        public EntryExitAddMode(City c) : base(c) { }

        /// <summary>
        /// Largest distance from the cursor to a dangling segment end for that end to be offered as
        /// a link.
        /// </summary>
        public static readonly float LinkedThreshold = 50f;
        public override void Hover(Vector2 location, Keys[] keys)
        {
            // Candidates are rebuilt on every hover, so none survives after the cursor moves away.
            generator = null;
            finalizer = null;
            
            foreach(var road in City.Roads)
            {
                foreach(var rs in road.Segments)
                {
                    var dToFirst = Vector2.Distance(location, rs.Coord1);
                    if(rs.EndpointA == null)
                    {
                        // we have a dangling RS
                        // if it's close, we can link it.
                        
                        if(dToFirst < LinkedThreshold)
                        {
                            // The generator arrow points from the cursor to the segment start, and
                            // the closest dangling start wins.
                            var candidate = new PortalCandidateInfo();
                            candidate.Location = location;
                            candidate.ArrowStart = location;
                            candidate.ArrowEnd = rs.Coord1;
                            candidate.Distance = dToFirst;
                            candidate.GeneratorConnection = rs;

                            if (generator == null || candidate.Distance < generator.Distance)
                            {
                                generator = candidate;
                            }
                        }
                    }

                    var dToLast = Vector2.Distance(rs.Coord2, location);
                    if(rs.EndpointB == null)
                    {
                        // we have a dangling RS
                        // if it's close, we can link it.

                        if (dToLast < LinkedThreshold)
                        {
                            // The finalizer arrow runs from the segment end to the cursor, the
                            // reverse of the generator's direction.
                            var candidate = new PortalCandidateInfo();
                            candidate.Location = location;
                            candidate.ArrowStart = rs.Coord2;
                            candidate.ArrowEnd = location;
                            candidate.Distance = dToLast;
                            candidate.FinalizerConnection = rs;

                            if (finalizer == null || candidate.Distance < finalizer.Distance)
                            {
                                finalizer = candidate;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Current candidates from the last hover; either may be null.
        /// </summary>
        PortalCandidateInfo generator;
        PortalCandidateInfo finalizer;

        public override void SingleClick(Vector2 location, Keys[] keys)
        {
            if (generator == null && finalizer == null)
                return;

            // Both candidates store the hover location, so either one gives the same point.
            var placementLoc = generator == null ? finalizer.Location : generator.Location;

            var ha = new HistoryAction();
            ha.Description = "Creating entry/exit";
            // Copies fixed at click time, because later hovers replace the fields the closures
            // would otherwise read.
            var tempGenerator = generator;
            var tempFinalizer = finalizer;
            ha.Redo = () =>
            {

                // A new Portal is made on each redo, so undo finds it through the segments'
                // endpoints instead of holding a reference.
                var entry = new Portal(City, placementLoc);
                entry.GeneratorOutput = tempGenerator?.GeneratorConnection;
                entry.FinalizerInput2 = tempFinalizer?.FinalizerConnection;

                entry.Attributes.VehiclesPerSecond = 0.2777777777777778;

                if (tempGenerator != null)
                {
                    tempGenerator.GeneratorConnection.EndpointA = entry;
                }

                if (tempFinalizer != null)
                {
                    tempFinalizer.FinalizerConnection.EndpointB = entry;
                }

                City.Portals.Add(entry);
            };

            ha.Undo = () =>
            {
                // Takes the portal from the generator segment's EndpointA, or else from the
                // finalizer's EndpointB, then unlinks both sides and removes it from the city.
                Portal entry = null;
                if (tempGenerator != null)
                {
                    if (tempGenerator.GeneratorConnection.EndpointA != null)
                    {
                        entry = tempGenerator.GeneratorConnection.EndpointA as Portal;
                    }
                    tempGenerator.GeneratorConnection.EndpointA = null;
                }

                if (tempFinalizer != null)
                {
                    if (entry == null && tempFinalizer.FinalizerConnection.EndpointB != null)
                    {
                        entry = tempFinalizer.FinalizerConnection.EndpointB as Portal;
                    }

                    tempFinalizer.FinalizerConnection.EndpointB = null;
                }


                entry.GeneratorOutput = null;
                entry.FinalizerInput2 = null;

                City.Portals.Remove(entry);
            };

            City.History.TakeAction(ha);
        }

        /// <summary>
        /// Snapshot of one possible link: the arrow to draw, the cursor location, the segment to
        /// attach and its distance, used to pick the nearest.
        /// </summary>
        private class PortalCandidateInfo
        {
            public Vector2 ArrowStart;
            public Vector2 ArrowEnd;
            public Vector2 Location;

            public RoadSeg GeneratorConnection;
            public RoadSeg FinalizerConnection;

            public float Distance;
        }

        public override void DoubleClick(Vector2 location, Keys[] keys)
        {
            if (City.ClosestHoveredObject == null)
                return;

            var o = City.ClosestHoveredObject;

            if(o is Portal)
            {
                ShowWindowHelper.ShowPortalWindow(o as Portal, game);
            }
        }

        /// <summary>
        /// Yields the non-null candidates, generator first.
        /// </summary>
        private IEnumerable<PortalCandidateInfo> getArrows()
        {
            if(generator != null)
                yield return generator;

            if (finalizer != null)
                yield return finalizer;
        }

        public override void ModeSpecificDraw(VertexManager vertices, Keys[] keys)
        {
            foreach(var c in getArrows())
            {
                vertices.Add(ShapeHelper.Arrow(c.ArrowStart, c.ArrowEnd, 2f, Color.Yellow, 1.5f, 1.5f));
            }
        }
    }
}
