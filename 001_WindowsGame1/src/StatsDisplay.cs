/*
 * A Display for the statistics view that takes no part in the world view. It has no hoverable
 * objects, ignores the scroll wheel and keys, draws nothing, and returns empty cursor text and an
 * empty context menu. Its only content is a tree root titled "Statistics" that holds Statistic
 * items.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.Modes;

using WindowsGame1.MyUI;
using WindowsGame1.Stats;
using static WindowsGame1.EdVertexBuffer;

namespace WindowsGame1
{
    public class StatsDisplay : Display
    {
        public StatsDisplay()
        {
        }

        override internal Editable GetClosestHoveredObject(Ray ray, City city, Performance perf)
        {
            return null;   // Stats display has no objects to click
        }

        override protected Dictionary<Type, ITreeNode> getRootNodes()
        {
            // The node is null when no UI manager exists.
            return new Dictionary<Type, ITreeNode>()
            {{typeof(Statistic), MyUIManager.Instance?.NewTreeNode("Statistics")}};
        }

        override internal void HandleScrollWheel(int scrollDelta, Camera2d cam, Vector2 worldMousePos)
        {
            return;
        }

        override internal void HandleKeys_MoveZoomAndTime(Keys[] keys, City City, Camera2d cam, double elapsedMs, Vector2 worldMousePos)
        {
            return;
        }


        override internal void DrawStatic(City city, VertexManager staticVertices, NonNullHashSet<Editable> requiresUndraw, bool displayModeChanged, Performance perf)
        {
            return;
        }

        override internal Tuple<string, List<MyUI.IContextItem>> DrawHoveredAndAddContextMenus(City city, VertexManager userVertices, GameMode activeMode)
        {
            // Returns an empty string and an empty list rather than null, so callers can use the
            // result directly.
            return new Tuple<string, List<MyUI.IContextItem>>("", new List<MyUI.IContextItem>());
        }

        override internal void DrawChanging(City city, CarManager carMgr, VertexManager userVertices, Keys[] keys, bool drawAccelMarker, GameMode activeMode, Performance perf, Vector2 worldMousePos)
        {
            return;
        }


    }
}
