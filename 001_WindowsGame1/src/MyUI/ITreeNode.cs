/*
 * A tree view node with text, a tag object, a background color and children.
 */
using System.Drawing;

namespace WindowsGame1.MyUI
{
    public interface ITreeNode
    {
        string Text { get; set; }
        object Tag { get; set; }

        Color BackColor { get; set; }

        ITreeNodeCollection Nodes { get; }
    }
}
