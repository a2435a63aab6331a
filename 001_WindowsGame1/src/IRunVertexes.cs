/*
 * Anything that can be run through a single parameterless Run call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1
{
    public interface IRunVertexes
    {
        void Run();
    }
}
