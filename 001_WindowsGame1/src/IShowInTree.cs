/*
 * Lets an object supply the tree node that stands for it in a tree view.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.MyUI;

namespace WindowsGame1
{
    public interface IShowInTree
    {
        ITreeNode GetTreeNode();
    }
}
