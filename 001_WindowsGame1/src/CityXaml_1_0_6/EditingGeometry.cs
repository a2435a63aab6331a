using Microsoft.Xna.Framework;

namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// Base for the shape a road segment was edited as; the file names the concrete kind.
    /// </summary>
    public abstract class EditingGeometry
    {
    }

    /// <summary>
    /// An arc from Coord1 to Coord2 whose end tangents meet at CurvatureCtrlPt.
    /// </summary>
    public class CircularArc : EditingGeometry
    {
        public Vector2 Coord1 { get; set; }
        public Vector2 Coord2 { get; set; }
        public Vector2 CurvatureCtrlPt { get; set; }
    }
}
