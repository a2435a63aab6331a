/*
 * The children of a tree node, which can be added, cleared and counted.
 */
namespace WindowsGame1.MyUI
{
    public interface ITreeNodeCollection
    {
        void Add(ITreeNode child);
        void Clear();
        int Count { get; }
    }
}
