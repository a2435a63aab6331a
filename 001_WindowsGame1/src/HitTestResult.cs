/*
 * Holds a hit test's world-space point under the mouse and its distance, both set only in the
 * constructor.
 */
using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    public class HitTestResult
    {
        public Vector3 WorldMousePos { get; private set; }
        public float Distance { get; private set; }

        public HitTestResult(Vector3 worldMousePos, float distance)
        {
            WorldMousePos = worldMousePos;
            Distance = distance;
            
        }
    }
}
