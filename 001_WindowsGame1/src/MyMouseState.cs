/*
 * Holds a mouse position as two integer coordinates. Both can be changed after construction.
 */
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1
{
    public class MyMouseState
    {
        public MyMouseState(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }
}
