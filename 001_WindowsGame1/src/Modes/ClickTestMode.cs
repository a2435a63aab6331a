using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Modes
{
    /// <summary>
    /// Debug view that marks where each click arrived: green for a single click, blue for a double
    /// click, red for a right click, and the path of a drag in yellow.
    /// </summary>
    public class ClickTestMode : GameMode
    {
        List<Tuple<Vector2, Color>> clicks = new List<Tuple<Vector2, Color>>();
        List<Tuple<Vector2, Vector2>> dragPath = new List<Tuple<Vector2, Vector2>>();

        public ClickTestMode() : base(null) { }
        public ClickTestMode(City c) : base(c) { }

        protected override void Start()
        {
            clicks.Clear();
            dragPath.Clear();
        }

        public override void Hover(Vector2 location, Keys[] keys)
        {
        }

        public override void SingleClick(Vector2 location, Keys[] keys)
        {
            clicks.Add(new Tuple<Vector2, Color>(location, Color.Green));
        }

        public override void DoubleClick(Vector2 location, Keys[] keys)
        {
            clicks.Add(new Tuple<Vector2, Color>(location, Color.Blue));
        }

        public override void RightClick(Vector2 location, Keys[] keys)
        {
            clicks.Add(new Tuple<Vector2, Color>(location, Color.Red));
        }

        /// <summary>
        /// The mode takes the drag, so its path is drawn instead of the world panning.
        /// </summary>
        public override bool StartDrag(Vector2 location, Keys[] keys)
        {
            dragPath.Clear();
            return true;
        }

        public override bool Drag(Vector2 prevLocation, Vector2 newLocation, Keys[] keys)
        {
            dragPath.Add(new Tuple<Vector2, Vector2>(prevLocation, newLocation));
            return true;
        }

        public override bool EndDrag(Vector2 newLocation, Keys[] keys)
        {
            return true;
        }

        public override void ModeSpecificDraw(VertexManager vertices, Keys[] keys)
        {
            foreach (var click in clicks)
                vertices.Add(ShapeHelper.Crosshair(click.Item1, 6f, 1f, click.Item2, 0.5f, 1f));

            foreach (var step in dragPath)
                if (step.Item1 != step.Item2)
                    vertices.Add(ShapeHelper.LineCentered(step.Item1, step.Item2, Color.Yellow, 0.5f, 1f));
        }
    }
}
